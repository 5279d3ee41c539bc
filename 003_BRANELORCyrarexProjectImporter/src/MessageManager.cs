using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace BRANELOR.Cyrarex.ProjectImporter
{
    /// <summary>
    /// Possible message levels for ProjectImporter messages
    /// </summary>
    public enum MessageLevel { Error, Warning, Info }

    /// <summary>
    /// Encapsulation of a single ProjectImporter message
    /// </summary>
    [DebuggerDisplay("{{Level}: {Message}}")]
    public class MessageInfo
    {
        /// <summary>
        /// The message level associated with the message
        /// </summary>
        public MessageLevel Level { get; set; }

        /// <summary>
        /// A relative path based on the Cyrarex instace location to the most appropriate image for the message level
        /// </summary>
        public string Image
        {
            // The paths are relative to the install location. Info and any unknown level share the
            // info icon.
            get
            {
                switch (Level)
                {
                    case MessageLevel.Error:
                        return "icons/Error.png";
                    case MessageLevel.Warning:
                        return "icons/Warning.png";
                    case MessageLevel.Info:
                    default:
                        return "icons/Info.png";
                }
            }
        }

        /// <summary>
        /// The message text
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Create a MessageInfo
        /// </summary>
        /// <param name="Lvl">message level</param>
        /// <param name="Msg">message text</param>
        public MessageInfo(MessageLevel Lvl, string Msg)
        {
            Level = Lvl;
            Message = Msg;
        }

        /// <summary>
        /// A string that represents this message
        /// </summary>
        /// <returns>A string that represents this message</returns>
        public override string ToString()
        {
            return Level.ToString() + ": " + Message;
        }

    }

    /// <summary>
    /// MessageManager will be a static class that holds a collection of messages added durring the import process.
    /// </summary>
    public static class MessageManager
    {
        #region Private Members

        /// <summary>
        /// Collection of MessageInfo objects
        /// </summary>
        private static ObservableCollection<MessageInfo> _messages = new ObservableCollection<MessageInfo>();

        #endregion

        #region Public Members

        /// <summary>
        /// This collection is bound by the user interface, so it must only be changed on the
        /// Dispatcher's thread.
        /// </summary>
        public static ObservableCollection<MessageInfo> Messages
        {
            get
            {
                return _messages;
            }
        }

        /// <summary>
        /// Object used to synchronise messages added in a non UI thread
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Add a message to the Messages collection
        /// </summary>
        /// <param name="Lvl">level of message (MessageLevel)</param>
        /// <param name="Msg">message text</param>
        public static void Add(MessageLevel Lvl, string Msg)
        {
            // When no Dispatcher is set, the message is dropped rather than stored.
            if (Dispatcher != null)
            {
                // BeginInvoke queues the add asynchronously on the UI thread. A message may
                // therefore not yet be visible when Add returns. The priority is given, as Mono's
                // Dispatcher has only that form of BeginInvoke.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    _messages.Add(new MessageInfo(Lvl, Msg));
                }));
            }
        }

        /// <summary>
        /// Clear the Messages
        /// </summary>
        public static void Clear()
        {
            // This runs on the caller's thread, unlike Add.
            _messages.Clear();
        }

        /// <summary>
        /// Write the messages to a file
        /// </summary>
        /// <param name="FileName">File to write the messages to</param>
        /// <returns>True if the messages could be written to the file</returns>
        public static bool Write(string FileName)
        {
            // Create a list of messages to write to file
            bool bRes = true;
            // Each line is written as "Level: Message" using MessageInfo.ToString.
            List<string> temp = new List<string>();
            foreach (MessageInfo m in _messages)
            {
                temp.Add(m.ToString());
            }

            // Tru and write the file
            try
            {
                // An existing file is overwritten. Any I/O failure results in false instead of an
                // exception.
                System.IO.File.WriteAllLines(FileName, temp.ToArray());
            }
            catch
            {
                bRes = false;
            }

            // Return the result
            return bRes;
        }

        #endregion
    }
}

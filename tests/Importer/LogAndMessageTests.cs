/*
 * Checks the importer's two static outputs. LogManager writes a log file of undated and dated
 * lines and creates nothing when logging is off. MessageManager receives messages through a WPF
 * Dispatcher, writes them to a file in order and can be cleared.
 */
using System;
using System.IO;
using System.Windows.Threading;
using BRANELOR.Cyrarex.ProjectImporter;
using Xunit;

namespace BRANELOR.Cyrarex.Tests.Importer
{
    // LogManager and the conversions' shared state are static: the classes that use them run one at a time.
    [Collection("Importer")]
    public class LogAndMessageTests
    {
        [Fact]
        public void LogWritesLinesWithAndWithoutDateAndNothingWhenDisabled()
        {
            string dir = Path.Combine(V7Files.NewFolder(), "Logs");
            Assert.True(LogManager.CreateLog(dir));
            LogManager.Add("plain");
            LogManager.Add("dated", true);
            LogManager.AddFormat("{0} files", false, 3);
            LogManager.CloseLog();
            // The log file name begins with "log " inside the given folder, joined with a
            // backslash.
            Assert.StartsWith(dir + @"\log ", LogManager.LastLog);
            string log = File.ReadAllText(LogManager.LastLog);
            // Undated lines are indented by 21 spaces, the width of "yyyy-MM-dd HH:mm:ss: " (10 +
            // 1 + 8 + 2). A newline is put before the text so that the first line is matched as
            // well.
            Assert.Contains(Environment.NewLine + new string(' ', 21) + "3 files", Environment.NewLine + log);
            Assert.Contains(new string(' ', 21) + "plain", log);
            Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d: dated", log);

            LogManager.LogEnabled = false;
            try
            {
                // With logging off, CreateLog still reports success but creates no folder.
                Assert.True(LogManager.CreateLog(dir + "2"));
                Assert.False(Directory.Exists(dir + "2"));
            }
            finally
            {
                // Restored in finally because LogEnabled is static and the next test expects
                // logging on.
                LogManager.LogEnabled = true;
            }
        }

        [Fact]
        public void MessagesArriveThroughTheDispatcherAndAreWrittenAndCleared()
        {
            MessageManager.Dispatcher = Dispatcher.CurrentDispatcher;
            MessageManager.Add(MessageLevel.Warning, "missing file");
            MessageManager.Add(MessageLevel.Error, "not imported");
            DispatcherFrame frame = new DispatcherFrame();
            // The frame ends when this Background item runs, by which point work queued at a
            // higher priority has already run.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);

            string file = Path.Combine(V7Files.NewFolder(), "messages.txt");
            Assert.True(MessageManager.Write(file));
            // Each message is written as "Level: text", in the order it was added.
            Assert.Equal(new[] { "Warning: missing file", "Error: not imported" }, File.ReadAllLines(file));
            MessageManager.Clear();
            Assert.Empty(MessageManager.Messages);
        }
    }
}

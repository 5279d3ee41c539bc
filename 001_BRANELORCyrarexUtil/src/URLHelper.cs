/*
 * Opens web addresses with the shell's default handler and reports failures to the user. The
 * string overload parses the text, accepts only the schemes in the allowed set, and then calls the
 * Uri overload. That overload falls back to Internet Explorer when the shell fails on http or
 * https. Every failure shows an error box owned by Application.Current.MainWindow and returns
 * false, so both overloads need a running WPF application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>  
    /// The URL Helper class
    /// </summary>
    public static class URLHelper
    {
        /// <summary>
        /// Scheme allow-list, compared case-insensitively. Only the string overload checks it, so
        /// calling OpenUrl(Uri) directly skips it.
        /// </summary>
        private static readonly HashSet<string> _validSchemes = new HashSet<string>(new[] { "http", "https", "ftp" }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Open the specified URI using the default web browser.
        /// </summary>
        /// <param name="uri">The URI to open.</param>
        public static bool OpenUrl(Uri uri)
        {
            if (null == uri)
            {
                throw new ArgumentNullException("uri");
            }

            try
            {
                // Starting the URI lets the shell choose the default handler. No process comes back
                // when a running browser takes the page, so only an exception counts as failure.
                Process.Start(uri.AbsoluteUri);
                return true;
            }
            catch (Win32Exception ex)
            {
                // The browser fallback applies only to web schemes, so a failed ftp address goes
                // straight to the error box.
                if (uri.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase) ||
                    uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase))
                {
                    // On a 64-bit OS this picks the 32-bit Program Files folder for the Internet
                    // Explorer path.
                    var programFilesDir = Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles);
                    var browserPath = Path.Combine(programFilesDir, @"Internet Explorer", "iexplore.exe");
                    try
                    {
                        // The file check avoids a throwing start. Any exception from the fallback
                        // is swallowed so the box reports the original shell error.
                        if (File.Exists(browserPath) && Process.Start(browserPath, uri.AbsoluteUri) != null)
                        {
                            return true;
                        }
                    }
                    catch { }
                }
                MessageBox.Show(
                    Application.Current.MainWindow,
                    string.Format("Unable to open uri = {0} because :{2} {1}", uri.AbsoluteUri, ex.Message, System.Environment.NewLine),
                    "URL",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    Application.Current.MainWindow,
                    string.Format("Unable to open uri = {0} because :{2} {1}", uri.AbsoluteUri, ex.Message, System.Environment.NewLine),
                    "URL",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }

            return false;
        }

        /// <summary>
        /// Open the specified URL using the default web browser.
        /// </summary>
        /// <param name="url">The URL to open. E.g. http://www.google.com</param>
        public static bool OpenUrl(string url)
        {
            Uri uri;

            try
            {
                uri = new Uri(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    Application.Current.MainWindow,
                    string.Format("Unable to open url = {0} because :{2} {1}", url, ex.Message, System.Environment.NewLine),
                    "URL",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return false;
            }

            if (!_validSchemes.Contains(uri.Scheme))
            {
                MessageBox.Show(
                    Application.Current.MainWindow,
                    string.Format("Unsupported URI scheme '{0}'", uri.Scheme),
                    "URL",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return false;
            }

            return OpenUrl(uri);
        }
    }
}

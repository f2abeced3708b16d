// Stand-in for the AutoUpdater.NET library, whose package is not served here: a small working replacement with
// only the members the tool calls. Start fetches the update XML (<item><version/><url/><mandatory/></item>) on a
// background thread and hands the result to CheckForUpdateEvent on the caller's thread; with no handler attached
// it shows a plain prompt when a newer version is there and stays silent on errors. DownloadUpdate downloads the
// file into the temp folder; it installs nothing.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public enum RemindLaterFormat { Minutes }

    public class Mandatory
    {
        public bool Value { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public Version CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public Mandatory Mandatory { get; set; }
        public string DownloadURL { get; set; }
    }

    public static class AutoUpdater
    {
        public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        // Settings of the library's own dialog, which this stand-in does not show.
        public static bool ShowSkipButton;
        public static bool LetUserSelectRemindLater;
        public static RemindLaterFormat RemindLaterTimeSpan;
        public static int RemindLaterAt;

        public static void Start(string appCast)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            new Thread(() =>
            {
                UpdateInfoEventArgs args = Check(appCast);
                if (context != null)
                {
                    context.Post(state => Report(args), null);
                }
                else
                {
                    Report(args);
                }
            }) { IsBackground = true }.Start();
        }

        private static UpdateInfoEventArgs Check(string appCast)
        {
            var args = new UpdateInfoEventArgs { Mandatory = new Mandatory(), InstalledVersion = Assembly.GetEntryAssembly().GetName().Version };
            try
            {
                using (var client = new WebClient())
                {
                    XElement item = XDocument.Parse(client.DownloadString(appCast)).Root;
                    args.CurrentVersion = new Version(item.Element("version").Value.Trim());
                    args.DownloadURL = new Uri(new Uri(appCast), item.Element("url").Value.Trim()).ToString();
                    args.Mandatory.Value = item.Element("mandatory") != null && Boolean.Parse(item.Element("mandatory").Value.Trim());
                    args.IsUpdateAvailable = args.CurrentVersion > args.InstalledVersion;
                }
            }
            catch (Exception exception)
            {
                args.Error = exception;
            }
            return args;
        }

        private static void Report(UpdateInfoEventArgs args)
        {
            if (CheckForUpdateEvent != null)
            {
                CheckForUpdateEvent(args);
            }
            else if (args.Error == null && args.IsUpdateAvailable &&
                     MessageBox.Show("Version " + args.CurrentVersion + " is available; you have version " + args.InstalledVersion + ".\r\n\r\nDownload it now?",
                                     "Update available", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes &&
                     DownloadUpdate(args))
            {
                Application.Exit();
            }
        }

        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            string fileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(args.DownloadURL).LocalPath));
            using (var client = new WebClient())
            {
                client.DownloadFile(args.DownloadURL, fileName);
            }
            return true;
        }
    }
}

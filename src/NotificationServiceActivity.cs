using System;
using System.IO;
using Android.App;
using Android.OS;
using Android.Widget;

namespace AndroidNotification
{
    /// <summary>
    /// Shows the service's log; the service's foreground notification opens it.
    /// </summary>
    [Activity(Label = "NotificationServiceActivity")]
    public class NotificationServiceActivity : MyBaseActivity
    {
        private static readonly object logLock = new object();

        private static string LogFileName => Path.Combine(SettingManager.PersonalFolder, SettingManager.ConfigName);

        /// <summary>
        /// Appends the line to the log file.
        /// </summary>
        public static void Log2File(string line)
        {
            lock (logLock)
            {
                File.AppendAllText(LogFileName, line + Environment.NewLine);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            lock (logLock)
            {
                _rootView = new TextView(this) { Text = File.ReadAllText(LogFileName) };
            }

            SetContentView(_rootView);
        }
    }
}

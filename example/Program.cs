using System;
using Android.App;
using Android.Content;

namespace AndroidNotification
{
    /// <summary>
    /// Does what Android's launcher and the user's taps do: starts MainActivity with the NAME=VALUE
    /// extras given, then taps the notification whose id is typed, until an empty line or the end
    /// of input.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            StartMainActivity(args);

            var notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

            string line;

            while (!string.IsNullOrWhiteSpace(line = Console.ReadLine()))
            {
                if (int.TryParse(line.Trim(), out int id))
                {
                    notificationManager.Tap(id);
                }
            }
        }

        /// <summary>
        /// Starts MainActivity with NAME=VALUE extras.
        /// </summary>
        public static void StartMainActivity(params string[] extras)
        {
            var intent = new Intent(Application.Context, typeof(MainActivity));

            foreach (string arg in extras)
            {
                string[] extra = arg.Split(new[] { '=' }, 2);
                intent.PutExtra(extra[0], extra.Length > 1 ? extra[1] : string.Empty);
            }

            Application.Context.StartActivity(intent);
        }
    }
}

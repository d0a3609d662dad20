using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace AndroidNotification
{
    /// <summary>
    /// The app's start: stores the settings it is started with, loads them and starts the
    /// notification service.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true)]
    public class MainActivity : MyBaseActivity
    {
        public const string CHANNEL_ID_1 = "AndroidNotification.Channel1";

        public const string CHANNEL_ID_2 = "AndroidNotification.Channel2";

        public static MainActivity CurrentInstance;

        /// <summary>
        /// The first server error reported in a dialog; empty until then.
        /// </summary>
        public static string FirstConnectionError = string.Empty;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CurrentInstance = this;

            _rootViewName = "main_root";
            _rootViewResourceId = Resource.Id.main_root;
            _linearLayoutGroup = new LinearLayout(this) { Id = _rootViewResourceId };
            _rootView = _linearLayoutGroup;
            SetContentView(_rootView);

            // Extras that were not given are empty and leave the stored setting as it is.
            string[] names = { "MyName", "MyPhoneNumber", "ServerAddress" };
            string[] values = names.Select(name => Intent.GetStringExtra(name)).ToArray();
            SqliteManager.UpdateSetting(names, values);

            SqliteManager.SelectSetting(names, ref values);
            SettingManager.MyName = values[0];
            SettingManager.MyPhoneNumber = values[1];

            StartForegroundService(new Intent(this, typeof(BackgroundService)));
        }
    }
}

/*
 * Holds the app's settings as fields: file names, folder paths, server endpoints, speech levels,
 * the user's identity and polling timing. Most are static and shared across the app, and some are
 * assigned at run time by other code; the instance fields and the two URL properties need a
 * SettingManager object. PollingInterval is derived once, at type initialization, from fields
 * declared above it.
 */
using Android.OS;

namespace AndroidNotification
{
    public class SettingManager
    {
        // General information for log file and database:
        public const string AppName = "SimpleGroupMessaging";

        /// <summary>
        /// Gives the SQLite file name that SqliteManager places in PersonalFolder.
        /// </summary>
        public const string DatabaseName = AppName + ".db3";

        public const string ConfigName = AppName + ".txt";

        public static string AppRootFolder = "";

        public static string MediaFolder = "/data/media";

        public static string SdCardFolder = "/storage/sdcard0";

        /// <summary>
        /// Resolved once, when the type initializes, from the runtime's special folder.
        /// </summary>
        public static string PersonalFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        public static string ApplicationData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

        public static bool IsRelaunched = false;

        public static string FounderEmail = "founder@mail.example";

        public static string FounderPhone = "555-555-0100";

        /// <summary>
        /// Joins two device build strings with a pipe, read once at type initialization.
        /// </summary>
        public static string DeviceSerialNumber = Build.Display + "|" + Build.Serial;

        public static string DefaultServerAddress1 = "203.0.113.10";

        /// <summary>
        /// Copies the default at type initialization; changing DefaultServerAddress1 later does not
        /// change this field.
        /// </summary>
        public static string ServerAddress1 = DefaultServerAddress1;
        // For DORNEVEL WebService
        public static string WebAppName1 = "WSJHB";

        public static string WebServiceName1 = "WebServiceDORNEVEL.asmx";

        public static string FileServer1 = "DORNEVEL_PROD";

        public static string DefaultServerAddress2 = "203.0.113.10";

        public static string ServerAddress2 = DefaultServerAddress2;

        public static string WebAppName2 = "WSJHB";

        public static string WebServiceName2 = "WebServiceDORNEVEL.asmx";

        public static string FileServer2 = "DORNEVEL_PROD";

        // Last timestamped GUID for database
        public static string DatabaseVersionGuid = "6A1CD2AF-1059-48F3-AD1A-4EC73C77B6BF";

        public static string AndroidVersion = "Android version 1.01";

        public static string Copyright = "Copyright © 2019 | Norbera Evrofen, Montréal, Québec, Canada. All rights reserved.";

        public static string IconAttribution = "All icones used are made by several designers from www.flaticon.com";

        // Play Store version:
        public static string DatePublishingToGooglePlay = string.Empty;

        // External text speech pitch:
        public static float TextSpeechPitch = 1.0f;

        // External text speech speed:
        public static float TextSpeechSpeed = 1.0f;

        // External text speech volume:
        public int TextSpeechVolume = 10;

        /// <summary>
        /// Unlike the static fields, this and the other non-static fields belong to each
        /// SettingManager object, so a value set on one instance is not seen by another.
        /// </summary>
        public int FilePostedChunkSize = 2048000;

        public int LocalFilePostedSize = 5120000;

        public int WebServiceTimeout = 1000;

        public string PersonalDeviceAndroidVersion = string.Empty;

        // 2021-06-20:
        public static string MyName = string.Empty;

        /// <summary>
        /// Empty until assigned elsewhere; BackgroundService uses it to fetch the user's groups and
        /// to fill the sender fields of its starting message.
        /// </summary>
        public static string MyPhoneNumber = string.Empty;

        public static int MyOS = 1;

        public static string ServerAddress = string.Empty;

        public static string NotificationService = string.Empty;

        // 2021-07-01:

        // Assumption: Pixel5:
        public static double CharactersPerWidth = 32.25;

        // https://stackoverflow.com/questions/3072173/how-do-i-call-a-function-after-a-pause-in-execution/27897235#27897235
        public static double TimerPeriodInSeconds = 0;

        /// <summary>
        /// Static initializers run in textual order. MillisecondsPerSecond must stay above
        /// PollingInterval, or it would still be 0 when PollingInterval is computed.
        /// </summary>
        private static int MillisecondsPerSecond = 1000;

        public static int PollingIntervalInSeconds = 5;

        /// <summary>
        /// Milliseconds between alarm-driven polls: 5 * 1000 = 5000 by default. Computed once, so
        /// changing PollingIntervalInSeconds later leaves it at its first value.
        /// </summary>
        public static int PollingInterval = PollingIntervalInSeconds * MillisecondsPerSecond;

        public SettingManager()
        {
            Initialize();
        }

        private void Initialize()
        {

        }

        public string UrlServer1 => $"http://{ServerAddress1}/{WebAppName1}/{WebServiceName1}";

        public string UrlServer2 => $"http://{ServerAddress2}/{WebAppName2}/{WebServiceName2}";
    }
}

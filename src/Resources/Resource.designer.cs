namespace AndroidNotification
{
    /// <summary>
    /// The app's resource ids, as aapt numbers them from Resources/ and Properties/AndroidManifest.xml.
    /// </summary>
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int progressBarStyle = 0x7f010000;
        }

        public partial class Drawable
        {
            public const int ic_stat_name = 0x7f020000;
        }

        public partial class Id
        {
            public const int main_root = 0x7f030000;
        }

        public partial class String
        {
            public const int app_name = 0x7f040000;

            public const int service_starting = 0x7f040001;
        }
    }
}

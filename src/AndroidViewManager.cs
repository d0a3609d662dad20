using Android.App;
using Android.Views;

namespace AndroidNotification
{
    public class AndroidViewManager
    {
        /// <summary>
        /// The activity's root view when it is one of the app's screens, else null.
        /// </summary>
        public static View GetRootView(Activity activity)
        {
            return (activity as MyBaseActivity)?.RootView;
        }
    }
}

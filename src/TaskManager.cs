/*
 * Shows a short-lived indeterminate progress bar inside an activity's views and shows the message
 * as a short toast only when adding the bar throws. Each overload adds a 300 by 80 pixel bar to a
 * ViewGroup and hides it after the given delay; the first finds the root view and hands it to the
 * third.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace AndroidNotification
{
    public class TaskManager
    {
        /// <summary>
        /// Nothing is shown when AndroidViewManager finds no root view.
        /// </summary>
        public static void ShowSplashMessage(Activity activity, string message, int delayInMilliSeconds = 0)
        {
            View rootView = AndroidViewManager.GetRootView(activity);

            if (rootView != null)
            {
                ShowSplashMessage(rootView, message, delayInMilliSeconds);
            }
        }

        /// <summary>
        /// If the id is not found or names a view that is not a ViewGroup, neither bar nor toast
        /// appears.
        /// </summary>
        public static void ShowSplashMessage(Activity activity, int layoutId, string message, int delayInMilliSeconds = 0)
        {
            try
            {
                var progressBar = new ProgressBar(activity, null, Resource.Attribute.progressBarStyle);

                var layoutParams = new ViewGroup.LayoutParams(300, 80);

                ViewGroup viewGroup = activity.FindViewById(layoutId) as ViewGroup;

                if (viewGroup != null)
                {
                    viewGroup.AddView(progressBar, layoutParams);

                    progressBar.Visibility = ViewStates.Visible;

                    // A positive delay hides the bar after that many milliseconds through the
                    // view's message queue; 0 or less hides it in the same call, so it is never
                    // drawn.
                    if (delayInMilliSeconds > 0)
                    {
                        progressBar.PostDelayed(() => progressBar.Visibility = ViewStates.Gone, delayInMilliSeconds);
                    }
                    else
                    {
                        progressBar.Visibility = ViewStates.Gone;
                    }
                }
            }
            catch
            {
                Toast.MakeText(activity, message, ToastLength.Short).Show();
            }
        }

        public static void ShowSplashMessage(View rootView, string message, int delayInMilliSeconds = 0)
        {
            try
            {
                if (rootView is ViewGroup)
                {
                    var progressBar = new ProgressBar(rootView.Context, null, Resource.Attribute.progressBarStyle);

                    var layoutParams = new ViewGroup.LayoutParams(300, 80);

                    ViewGroup viewGroup = rootView as ViewGroup;

                    // The bar is only hidden later, not removed, so each call leaves one more
                    // child in the group.
                    viewGroup.AddView(progressBar, layoutParams);

                    progressBar.Visibility = ViewStates.Visible;

                    if (delayInMilliSeconds > 0)
                    {
                        progressBar.PostDelayed(() => progressBar.Visibility = ViewStates.Gone, delayInMilliSeconds);
                    }
                    else
                    {
                        progressBar.Visibility = ViewStates.Gone;
                    }
                }
            }
            catch
            {
                // The message text is shown only on this failure path.
                Toast.MakeText(rootView.Context, message, ToastLength.Short).Show();
            }
        }
    }
}

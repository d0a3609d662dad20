// Stand-in for the Android support libraries that the app uses.
using Android.App;
using Android.Content;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class AppBarLayout : Android.Widget.LinearLayout
    {
        public AppBarLayout(Context context) : base(context)
        {
        }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder
        {
            private readonly Notification.Builder builder;

            public Builder(Context context, string channelId)
            {
                builder = new Notification.Builder(context, channelId);
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                builder.SetAutoCancel(autoCancel);
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                builder.SetContentIntent(intent);
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                builder.SetContentTitle(title);
                return this;
            }

            public Builder SetContentText(string text)
            {
                builder.SetContentText(text);
                return this;
            }

            public Builder SetNumber(int number)
            {
                builder.SetNumber(number);
                return this;
            }

            /// <summary>
            /// The icon is ignored in this stub, unlike the support library, whose builder sets it
            /// as the notification's small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Notification Build() => builder.Build();
        }
    }

    public class NotificationManagerCompat
    {
        private readonly NotificationManager notificationManager;

        private NotificationManagerCompat(NotificationManager notificationManager)
        {
            this.notificationManager = notificationManager;
        }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public void Notify(int id, Notification notification) => notificationManager.Notify(id, notification);
    }
}

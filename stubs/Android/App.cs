// Stand-in for the Android host: activities, services, notifications, pending intents, alarms
// and dialogs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    /// <summary>
    /// The host's own context, which starts the app as the launcher does.
    /// </summary>
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        private View contentView;

        public Intent Intent { get; set; }

        public WindowManager WindowManager { get; } = new WindowManager();

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnBackPressed()
        {
        }

        /// <summary>
        /// Shows the screen: its texts are printed under the activity's name.
        /// </summary>
        public void SetContentView(View view)
        {
            contentView = view;
            Console.WriteLine($"[{GetType().Name}]{Environment.NewLine}{string.Join(Environment.NewLine, view.Texts)}");
        }

        public View FindViewById(int id) => contentView?.FindViewById(id);
    }

    public enum StartCommandResult
    {
        Sticky = 1,
    }

    public enum StartCommandFlags
    {
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public void StartForeground(int id, Notification notification) => ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Keeps what its builder set.
    /// </summary>
    public class Notification
    {
        public string ChannelId { get; private set; }

        public string ContentTitle { get; private set; }

        public string ContentText { get; private set; }

        public int Number { get; private set; }

        public PendingIntent ContentIntent { get; private set; }

        internal bool AutoCancel { get; private set; }

        internal bool Ongoing { get; private set; }

        public class Builder
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.ContentText = text;
                return this;
            }

            public Builder SetNumber(int number)
            {
                notification.Number = number;
                return this;
            }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetOngoing(bool ongoing)
            {
                notification.Ongoing = ongoing;
                return this;
            }

            public Notification Build() => notification;
        }
    }

    /// <summary>
    /// The status bar: shown notifications by id, each printed as one line when it is posted.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        private readonly ConcurrentDictionary<string, NotificationChannel> channels = new ConcurrentDictionary<string, NotificationChannel>();

        public ConcurrentDictionary<int, Notification> Shown { get; } = new ConcurrentDictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel) => channels[channel.Id] = channel;

        /// <summary>
        /// The same id replaces the earlier notification; one for a channel that was not created
        /// is not shown.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            if (notification.ChannelId != null && channels.ContainsKey(notification.ChannelId))
            {
                Shown[id] = notification;
                Console.WriteLine($"Notification {id}: {notification.ContentTitle} | {notification.ContentText} | {notification.Number}");
            }
        }

        /// <summary>
        /// The user taps a shown notification: an auto-cancel one that is not ongoing goes away, and
        /// its content intent is sent.
        /// </summary>
        public void Tap(int id)
        {
            if (Shown.TryGetValue(id, out Notification notification))
            {
                if (notification.AutoCancel && !notification.Ongoing)
                {
                    Shown.TryRemove(id, out _);
                }

                notification.ContentIntent?.Send();
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
        NoCreate = 536870912,
    }

    /// <summary>
    /// The same kind, request code and target class give the same PendingIntent.
    /// </summary>
    public class PendingIntent : Java.Lang.Object
    {
        private static readonly Dictionary<string, PendingIntent> created = new Dictionary<string, PendingIntent>();

        private readonly Context context;

        private readonly bool broadcast;

        private Intent intent;

        private PendingIntent(Context context, bool broadcast, Intent intent)
        {
            this.context = context;
            this.broadcast = broadcast;
            this.intent = intent;
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(context, true, requestCode, intent, flags);

        /// <summary>
        /// UpdateCurrent replaces the extras of an existing one; NoCreate gives null while none exists.
        /// </summary>
        internal static PendingIntent Get(Context context, bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            string key = $"{broadcast}|{requestCode}|{intent.Type.FullName}";

            lock (created)
            {
                if (created.TryGetValue(key, out PendingIntent existing))
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                    {
                        existing.intent = intent;
                    }

                    return existing;
                }

                if ((flags & PendingIntentFlags.NoCreate) != 0)
                {
                    return null;
                }

                return created[key] = new PendingIntent(context, broadcast, intent);
            }
        }

        /// <summary>
        /// A broadcast goes to a new receiver of the intent's class; an activity's intent starts it.
        /// </summary>
        public void Send()
        {
            if (broadcast)
            {
                ((BroadcastReceiver)Activator.CreateInstance(intent.Type)).OnReceive(context, intent);
            }
            else
            {
                context.StartActivity(intent);
            }
        }
    }

    /// <summary>
    /// No parent activities are declared, so the stack is the last intent added.
    /// </summary>
    public class TaskStackBuilder
    {
        private readonly Context context;

        private Intent intent;

        private TaskStackBuilder(Context context)
        {
            this.context = context;
        }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);

        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass) => this;

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intent = nextIntent;
            return this;
        }

        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags) => PendingIntent.Get(context, false, requestCode, intent, flags);
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
    }

    public class AlarmManager : Java.Lang.Object
    {
        private readonly Dictionary<PendingIntent, Timer> alarms = new Dictionary<PendingIntent, Timer>();

        /// <summary>
        /// Sends the PendingIntent every interval. An inexact alarm may come one interval late, so
        /// the first comes one interval after the trigger time or now, whichever is later. An
        /// alarm set with the same PendingIntent replaces the earlier one.
        /// </summary>
        public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            long dueTime = Math.Max(triggerAtMillis - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), 0) + intervalMillis;

            lock (alarms)
            {
                if (alarms.TryGetValue(operation, out Timer earlier))
                {
                    earlier.Dispose();
                }

                alarms[operation] = new Timer(state => operation.Send(), null, dueTime, intervalMillis);
            }
        }
    }

    public class AlertDialog
    {
        public class Builder
        {
            private string title;

            private string message;

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler handler) => this;

            public Builder SetCancelable(bool cancelable) => this;

            public AlertDialog Show()
            {
                Console.WriteLine($"Dialog {title}: {message}");
                return new AlertDialog();
            }
        }
    }
}

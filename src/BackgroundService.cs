/*
 * Runs a started Android service that stays in the foreground and turns new group messages fetched
 * from the server into local notifications. Each start command goes through StartForeground, which
 * posts the ongoing service notification plus a one-off "started" message, and then a thread-pool
 * task runs one NotificationPolling pass. A pass fetches the user's groups, raises a notification
 * for each message newer than that group's stored last-read id, and schedules a repeating alarm
 * for AlarmReceiver every SettingManager.PollingInterval milliseconds. Channel 1 carries the
 * service notification and channel 2 the message notifications, and each channel is created before
 * it is used.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Java.Util;
using TaskStackBuilder = Android.App.TaskStackBuilder;

namespace AndroidNotification
{
    /// <summary>
    /// Exported, so components outside the app can start it by intent.
    /// </summary>
    [Service(Exported = true)]
    public class BackgroundService : Service
    {
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 10000;

        /// <summary>
        /// Cached service notification: while it is set, later start commands skip building and
        /// posting it again, and it is reset to null on failure so the next start retries.
        /// </summary>
        private Android.App.Notification serviceNotification;

        public override void OnCreate()
        {
            base.OnCreate();

            // Runs once per service instance, before the first OnStartCommand, so the log gets one
            // start entry each time the system creates the service.
            NotificationServiceActivity.Log2File($"Start Log File at {DataUtil.FormatDateTime(DateTime.Now)}");
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            this.ProcessServiceRequest();

            // Sticky asks Android to recreate the service after it is killed, which calls
            // OnStartCommand again and so restarts polling.
            return StartCommandResult.Sticky;
        }

        private void ProcessServiceRequest()
        {
            // The foreground notification is posted before polling begins, so the service is
            // already in the foreground while the network work runs.
            this.StartForeground();

            CancellationTokenSource cts = new CancellationTokenSource();

            // Polling runs on the thread pool so OnStartCommand returns at once on the main
            // thread; every start command gets its own token source and task.
            Task.Run(async () =>
            {

                try
                {
                    await this.NotificationPolling(cts.Token);
                }
                catch (Android.Accounts.OperationCanceledException)
                {
                }

            }, cts.Token);

        }

        public void StartForeground()
        {
            // On Android 8.0 and later a notification for CHANNEL_ID_1 needs that channel
            // registered first; registering it again on later calls is harmless.
            this.CreateNotificationChannel1();

            try
            {
                if (serviceNotification == null)
                {
                    // The back stack built from the activity's declared parent means Back, after a
                    // tap on the notification, goes to that parent rather than leaving the app.
                    var notificationIntent = new Intent(this, typeof(NotificationServiceActivity));

                    var stackBuilder = TaskStackBuilder.Create(this);
                    stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(NotificationServiceActivity)));
                    stackBuilder.AddNextIntent(notificationIntent);

                    var pendingIntent = stackBuilder.GetPendingIntent(0, PendingIntentFlags.UpdateCurrent);

                    Android.App.Notification notification = new Android.App.Notification.Builder(this, MainActivity.CHANNEL_ID_1)
                        .SetAutoCancel(true)
                        .SetContentTitle(this.Resources.GetString(Resource.String.app_name))
                        .SetContentText(this.Resources.GetString(Resource.String.service_starting))
                        .SetSmallIcon(Resource.Drawable.ic_stat_name)
                        .SetContentIntent(pendingIntent)
                        .SetOngoing(true)
                        .Build();

                    // 2021-07-01:
                    StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);

                    this.SendStartingNotification();

                    serviceNotification = notification;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the starting message, leaves nothing cached, so
                // the whole block runs again on the next start command.
                System.Console.WriteLine(ex.Message);

                serviceNotification = null;
            }
        }

        /// <summary>
        /// Builds a local message that never came from the server and raises it through the same
        /// path as fetched ones; MessageId 0, copied into ParentMessageId, makes 0 its notification
        /// id and request code.
        /// </summary>
        private void SendStartingNotification()
        {
            this.CreateNotificationChannel2();

            MyMessage message = new MyMessage();

            message.Content = "You just STARTED the notification service on your Android phone.";

            message.CreationTime = DataUtil.FormatDateTime(DateTime.Now);

            message.GroupId = string.Empty;

            message.GroupName = "Notification Service";

            message.MemberId = DataUtil.TrimPhoneNo(SettingManager.MyPhoneNumber);

            message.MemberName = SettingManager.MyName;

            message.MessageId = 0;

            message.OwnerName = SettingManager.MyName;

            message.OwnerPhoneNo = DataUtil.TrimPhoneNo(SettingManager.MyPhoneNumber);

            message.ParentMessageId = message.MessageId;

            this.RaiseNotification(message);
        }

        public override IBinder OnBind(Intent intent) => null;

        /// <summary>
        /// One polling pass, not a loop: later passes come from the repeating alarm it schedules.
        /// The token is checked once before any work, so cancelling after that point does not stop
        /// the pass.
        /// </summary>
        public async Task NotificationPolling(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                this.CreateNotificationChannel2();

                token.ThrowIfCancellationRequested();

                NotificationServiceActivity.Log2File($"Notification Polling at {DataUtil.FormatDateTime(DateTime.Now)}");

                await this.CheckMessages();

                Intent notificationIntent = new Intent(this, typeof(AlarmReceiver));
                bool isRunning = PendingIntent.GetBroadcast(this, 0, notificationIntent, PendingIntentFlags.NoCreate) != null;

                // Flags 0 with the same intent and request code 0 return the existing
                // PendingIntent when there is one, and an alarm set with an equal PendingIntent
                // replaces the earlier one, so repeated passes keep a single schedule.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(this, 0, notificationIntent, 0);
                // RtcWakeup with trigger time 0, a moment already past, makes the first alarm due
                // at once and wakes the device; later ones come about every PollingInterval
                // milliseconds (5000 by default), which the system may batch.
                AlarmManager alarmManager = (AlarmManager)this.GetSystemService(Context.AlarmService);

                // https://developer.android.com/reference/android/app/AlarmManager
                alarmManager.SetInexactRepeating(AlarmType.RtcWakeup, 0, SettingManager.PollingInterval, pendingIntent);

            }, token);
        }

        internal static readonly string COUNT_KEY = "count";

        public static int count = 1;

        /// <summary>
        /// Registers channel 1 on API 26 and later and returns true; returns false on older
        /// versions, which have no channels, or when registration throws. Callers ignore the
        /// result.
        /// </summary>
        private bool CreateNotificationChannel1()
        {
            bool result;

            try
            {
                if ((int)Build.VERSION.SdkInt >= Build.VERSION_CODES.O)
                {
                    string channelName = "Local notification 1";

                    string channelDescription = "Channel 1";

                    NotificationChannel channel = new NotificationChannel(MainActivity.CHANNEL_ID_1, channelName, NotificationImportance.Default)
                    {
                        Description = channelDescription,
                    };

                    var notificationManager = (NotificationManager)this.GetSystemService(Context.NotificationService);

                    notificationManager.CreateNotificationChannel(channel);

                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Same as CreateNotificationChannel1 but for CHANNEL_ID_2, the channel of every message
        /// notification.
        /// </summary>
        private bool CreateNotificationChannel2()
        {
            bool result;

            try
            {
                if ((int)Build.VERSION.SdkInt >= Build.VERSION_CODES.O)
                {
                    string channelName = "Local notification 2";

                    string channelDescription = "Channel 2";

                    NotificationChannel channel = new NotificationChannel(MainActivity.CHANNEL_ID_2, channelName, NotificationImportance.Default)
                    {
                        Description = channelDescription,
                    };

                    var notificationManager = (NotificationManager)this.GetSystemService(Context.NotificationService);

                    notificationManager.CreateNotificationChannel(channel);

                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Groups are checked one after another; the first exception, from the group list or any
        /// group's messages, ends the checks for the remaining groups and is swallowed, so the
        /// alarm is still scheduled afterwards.
        /// </summary>
        private async Task CheckMessages()
        {
            try
            {
                var groups = OnlineDataManager.GetGroupList(SettingManager.MyPhoneNumber);

                foreach (MyGroup group in groups)
                {
                    await this.CheckGroupNotifications(group.GroupId);
                }
            }
            catch
            {

            }
        }

        private async Task CheckGroupNotifications(string groupId)
        {
            var messages = OnlineDataManager.GetMessagesNotification(groupId);

            await this.RaiseNotification(messages);
        }

        /// <summary>
        /// The last-read value is read once per batch and looked up per message by group. The loop
        /// stops at the first message whose id is at or below that group's stored id, so messages
        /// after it are not checked. Example: stored 40 and messages 43, 42, 40, 39 raise 43 and 42
        /// only.
        /// </summary>
        private async Task RaiseNotification(System.Collections.Generic.List<MyBaseEntity> messages)
        {
            if (messages != null && messages.Count > 0)
            {
                string lastReadMessageValue = DataUtil.GetLastReadMessageValue();

                foreach (MyMessage message in messages)
                {
                    long lastReadMessageId = DataUtil.GetLastReadMessageId(lastReadMessageValue, message.GroupId);

                    if (message.MessageId <= lastReadMessageId)
                    {
                        break;
                    }

                    // Each notification is built on the thread pool and awaited before the next,
                    // so they are posted in list order.
                    await Task.Run(() =>
                    {
                        this.RaiseNotification(message);
                    });
                }
            }
        }

        /// <summary>
        /// Posts under the message id, so raising the same message again replaces its notification
        /// instead of adding one; every field goes into the extras of the intent opened on tap.
        /// </summary>
        private void RaiseNotification(MyMessage message)
        {
            // 2021-07-01:
            Bundle extras = new Bundle();
            extras.PutLong("MessageId", message.MessageId);
            extras.PutLong("ParentMessageId", message.ParentMessageId);
            extras.PutString("GroupId", message.GroupId);
            extras.PutString("GroupName", message.GroupName);
            extras.PutString("OwnerName", message.OwnerName);
            extras.PutString("OwnerPhoneNo", message.OwnerPhoneNo);
            extras.PutString("Content", message.Content);
            extras.PutString("CreationTime", message.CreationTime);
            extras.PutString("MemberId", message.MemberId);
            extras.PutString("MemberName", message.MemberName);

            var notificationIntent = new Intent(this, typeof(Notification));
            notificationIntent.PutExtras(extras);

            var stackBuilder = TaskStackBuilder.Create(this);
            stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(Notification)));
            stackBuilder.AddNextIntent(notificationIntent);

            // The request code is the message id, as the notification id is, so each message
            // notification has its own PendingIntent and a tap opens that message.
            var pendingIntent = stackBuilder.GetPendingIntent((int)message.MessageId, PendingIntentFlags.UpdateCurrent);

            string title = $"SGM: {message.GroupName}";

            // The title shows the message content, the text comes from DataUtil.FormatMessage, and
            // AutoCancel dismisses it when tapped.
            NotificationCompat.Builder builder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID_2)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .SetContentTitle(message.Content)
                .SetNumber(count)
                .SetSmallIcon(Resource.Drawable.ic_stat_name)
                .SetContentText(DataUtil.FormatMessage(message));

            NotificationManagerCompat notificationManager = NotificationManagerCompat.From(this);

            notificationManager.Notify((int)message.MessageId, builder.Build());
        }
    }
}

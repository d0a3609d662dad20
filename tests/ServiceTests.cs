/*
 * Checks the app's start, its background service and the polling alarm that repeats the service's
 * check for new messages. Raised notifications are read from the notification manager's Shown map,
 * keyed by notification id, which for a message is its id as an int. Checks are counted from the
 * "Notification Polling at " lines in the log file. The log and the server keep what earlier tests
 * left behind, so each test compares counts before and after, or uses groups of its own.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Xunit;

namespace AndroidNotification
{
    public class ServiceTests
    {
        private const string Bob = "5145550101";

        private readonly MainActivity app = Host.App;

        /// <summary>
        /// The log keeps every earlier test's lines, so callers compare this count against a value
        /// taken before they act.
        /// </summary>
        private static int Polls => Regex.Matches(Host.Log, "Notification Polling at ").Count;

        /// <summary>
        /// The service uses its own constant id and the greeting uses 0, while a message uses its
        /// message id cast to int.
        /// </summary>
        private static bool Shown(long messageId) => Host.Notifications.Shown.ContainsKey((int)messageId);

        /// <summary>
        /// Adds a group with Bob as its member and gives its id.
        /// </summary>
        private static string AddGroup(string ownerPhoneNo) => Host.AddGroup(ownerPhoneNo, "Bob", Bob);

        /// <summary>
        /// Posts Bob's messages to the group and gives their ids, oldest first.
        /// </summary>
        private static long[] Post(string groupId, params string[] contents)
        {
            return contents.Select(content =>
            {
                Assert.Equal("OK", OnlineDataManager.AddNewMessage(groupId, Bob, content));
                return OnlineDataManager.GetMaxMessageId();
            }).ToArray();
        }

        /// <summary>
        /// Starts the service again, as AlarmReceiver does, which checks once.
        /// </summary>
        private static void Check() => new AlarmReceiver().OnReceive(Application.Context, null);

        [Fact]
        public void StartStoresAndLoadsTheSettingsAndStartsTheService()
        {
            int polls = Polls;

            // The phone number is passed formatted, and the asserts expect it stored and loaded as
            // digits only.
            Program.StartMainActivity("MyName=Ann", "MyPhoneNumber=(514) 555-0100", "ServerAddress=" + Host.ServerAddress);

            Assert.Equal("5145550100", SqliteManager.SelectSetting("MyPhoneNumber"));
            Assert.Equal(Host.ServerAddress, SqliteManager.SelectSetting("ServerAddress"));
            Assert.Equal("5145550100", SettingManager.MyPhoneNumber);
            // The service starts without blocking, so its first check is waited for rather than
            // expected at once.
            Host.WaitFor(() => Polls > polls);

            // A start without extras keeps and loads what is stored.
            SettingManager.MyName = string.Empty;
            Program.StartMainActivity();
            Assert.Equal("Ann", SettingManager.MyName);
            Assert.Equal("5145550100", SettingManager.MyPhoneNumber);
        }

        [Fact]
        public void ServiceStartShowsItsNotificationsAndLogs()
        {
            // The service raises both notifications after the start returns, hence the wait.
            Host.WaitFor(() => Shown(BackgroundService.SERVICE_RUNNING_NOTIFICATION_ID) && Shown(0));

            Android.App.Notification service = Host.Notifications.Shown[BackgroundService.SERVICE_RUNNING_NOTIFICATION_ID];
            Assert.Equal(MainActivity.CHANNEL_ID_1, service.ChannelId);
            Assert.Equal("SGM Notification Service", service.ContentTitle);
            Assert.Equal("The notification service is starting.", service.ContentText);

            Android.App.Notification greeting = Host.Notifications.Shown[0];
            Assert.Equal("You just STARTED the notification service on your Android phone.", greeting.ContentTitle);
            // Only the beginning is checked, with the phone number written as 514-555-0100.
            Assert.StartsWith("Notification Service - Ann (514-555-0100), ", greeting.ContentText);

            Assert.Contains("Start Log File at ", Host.Log);
        }

        [Fact]
        public void CheckRaisesEachGroupsMessagesNewerThanItsLastReadOne()
        {
            string ownGroupId = AddGroup(Host.MyPhoneNumber);
            string bobsGroupId = AddGroup(Bob);
            // Ann joins the group Bob owns, so its messages must reach her too.
            Assert.Equal("OK", OnlineDataManager.AddMember(bobsGroupId, "Ann", Host.MyPhoneNumber, 1));
            long[] own = Post(ownGroupId, "Read", "Unread", "Newest");
            long[] bobs = Post(bobsGroupId, "Bob's");
            // Marking own[0] read leaves own[1] and own[2] newer; Bob's group has no last-read id
            // recorded, so its message is raised.
            SqliteManager.UpdateLastReadMessageId(ownGroupId, own[0].ToString());

            Check();

            Host.WaitFor(() => Shown(own[1]) && Shown(own[2]) && Shown(bobs[0]));
            // Gives a wrongly raised notification for own[0] time to appear before its absence is
            // asserted.
            Thread.Sleep(500);
            Assert.False(Shown(own[0]));

            Android.App.Notification unread = Host.Notifications.Shown[(int)own[1]];
            Assert.Equal(MainActivity.CHANNEL_ID_2, unread.ChannelId);
            Assert.Equal("Unread", unread.ContentTitle);
            Assert.StartsWith("Family - Bob (514-555-0101), ", unread.ContentText);
            Assert.Equal(1, unread.Number);
        }

        [Fact]
        public void AlarmChecksAgainAndRaisesAMessagePostedMeanwhile()
        {
            string groupId = AddGroup(Host.MyPhoneNumber);
            int polls = Polls;
            // 300 ms replaces the hour Host set, so alarms go off within the test.
            SettingManager.PollingInterval = 300;

            try
            {
                Check();

                // The start's own check, then two alarms.
                Host.WaitFor(() => Polls >= polls + 3);
                long[] posted = Post(groupId, "While you were away");
                Host.WaitFor(() => Shown(posted[0]));
            }
            finally
            {
                // The next alarm's check sets the alarm an hour off again.
                SettingManager.PollingInterval = 3600 * 1000;
                polls = Polls;
                // Waiting for that check makes sure no 300 ms alarm is still pending when the next
                // test starts.
                Host.WaitFor(() => Polls > polls);
                Thread.Sleep(500);
            }
        }

        [Fact]
        public void TapOpensThatMessageAndRecordsItRead()
        {
            string groupId = AddGroup(Host.MyPhoneNumber);
            long[] ids = Post(groupId, "First", "Second");
            Check();
            Host.WaitFor(() => Shown(ids[0]) && Shown(ids[1]));

            // Second is raised before First, so a tap on it must not open the one raised last.
            string output = Host.Capture(() => Host.Notifications.Tap((int)ids[1]));
            // The tap opens the notification activity, which prints "[Notification]" and the
            // tapped message.
            Assert.Contains("[Notification]", output);
            Assert.Contains("Second", output);
            Assert.DoesNotContain("First", output);
            // The tapped message becomes the group's last-read message.
            Assert.Equal(ids[1], DataUtil.GetLastReadMessageId(DataUtil.GetLastReadMessageValue(), groupId));

            // Reading the older one afterwards leaves the last-read id where it is.
            Host.Notifications.Tap((int)ids[0]);
            Assert.Equal(ids[1], DataUtil.GetLastReadMessageId(DataUtil.GetLastReadMessageValue(), groupId));

            long[] later = Post(groupId, "Third");
            Check();
            Host.WaitFor(() => Shown(later[0]));
            Thread.Sleep(500);
            // Both were shown after the first check; the test expects neither to be shown after
            // the taps and the new check, as both are at or below the last-read id.
            Assert.False(Shown(ids[0]) || Shown(ids[1]));
        }

        [Fact]
        public void TapOnTheServiceNotificationShowsTheLog()
        {
            // This tap opens the service's activity, which prints the log.
            string output = Host.Capture(() => Host.Notifications.Tap(BackgroundService.SERVICE_RUNNING_NOTIFICATION_ID));

            Assert.Contains("[NotificationServiceActivity]", output);
            Assert.Contains("Start Log File at ", output);
        }
    }
}

using Xunit;

namespace AndroidNotification
{
    public class ServiceTests
    {
        private readonly MainActivity app = Host.App;

        [Fact]
        public void ServiceStartShowsItsNotificationsAndLogs()
        {
            Host.WaitFor(() => Host.Notifications.Shown.ContainsKey(BackgroundService.SERVICE_RUNNING_NOTIFICATION_ID) && Host.Notifications.Shown.ContainsKey(0));

            Android.App.Notification service = Host.Notifications.Shown[BackgroundService.SERVICE_RUNNING_NOTIFICATION_ID];
            Assert.Equal(MainActivity.CHANNEL_ID_1, service.ChannelId);
            Assert.Equal("SGM Notification Service", service.ContentTitle);
            Assert.Equal("The notification service is starting.", service.ContentText);

            Android.App.Notification greeting = Host.Notifications.Shown[0];
            Assert.Equal("You just STARTED the notification service on your Android phone.", greeting.ContentTitle);
            Assert.StartsWith("Notification Service - Ann (514-555-0100), ", greeting.ContentText);

            Assert.Contains("Start Log File at ", Host.Log);
        }

        [Fact]
        public void TapOnTheServiceNotificationShowsTheLog()
        {
            string output = Host.Capture(() => Host.Notifications.Tap(BackgroundService.SERVICE_RUNNING_NOTIFICATION_ID));

            Assert.Contains("[NotificationServiceActivity]", output);
            Assert.Contains("Start Log File at ", output);
            Assert.Contains("Notification Polling at ", output);
        }
    }
}

/*
 * Rebuilds a message from the extras of the intent that opened this screen, shows its formatted
 * header above its content, then stores its id as its group's last read one.
 */
using Android.App;
using Android.OS;
using Android.Widget;

namespace AndroidNotification
{
    /// <summary>
    /// Shows the message whose notification was tapped and records it as read, so the service
    /// raises it no more.
    /// </summary>
    [Activity(Label = "Notification")]
    public class Notification : MyBaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            MyMessage message = new MyMessage();
            // A missing MessageId extra gives 0, which is then stored as the group's last read id.
            message.MessageId = Intent.GetLongExtra("MessageId", 0);
            message.GroupId = Intent.GetStringExtra("GroupId");
            message.GroupName = Intent.GetStringExtra("GroupName");
            message.Content = Intent.GetStringExtra("Content");
            message.CreationTime = Intent.GetStringExtra("CreationTime");
            message.MemberId = Intent.GetStringExtra("MemberId");
            message.MemberName = Intent.GetStringExtra("MemberName");

            // A missing MemberId extra leaves FormatPhone returning null, which prints as nothing
            // in the header.
            _rootView = new TextView(this) { Text = DataUtil.FormatMessage(message) + "\n" + message.Content };
            SetContentView(_rootView);

            SqliteManager.UpdateLastReadMessageId(message.GroupId, message.MessageId.ToString());
        }
    }
}

using Android.Content;

namespace AndroidNotification
{
    /// <summary>
    /// The service's repeating alarm: each one starts the service again, which checks once and
    /// arms the alarm anew.
    /// </summary>
    [BroadcastReceiver]
    public class AlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            context.StartForegroundService(new Intent(context, typeof(BackgroundService)));
        }
    }
}

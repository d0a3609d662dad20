using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AndroidNotification
{
    /// <summary>
    /// Starts the app once for all tests, as the launcher does, with its files in a folder of its
    /// own and the server stand-in that tests/run.sh started as its server.
    /// </summary>
    internal static class Host
    {
        internal const string MyName = "Ann";

        internal const string MyPhoneNumber = "5145550100";

        internal static readonly string ServerAddress = Environment.GetEnvironmentVariable("SERVER_ADDRESS");

        static Host()
        {
            SettingManager.PersonalFolder = NewFolder();

            // Alarms wait an hour, so that only a test that shortens them sees them go off.
            SettingManager.PollingInterval = 3600 * 1000;

            Program.StartMainActivity("MyName=" + MyName, "MyPhoneNumber=" + MyPhoneNumber, "ServerAddress=" + ServerAddress);

            // A check still running while a test uses a database of its own must not take that
            // database's seeded address, so the address is kept in memory too.
            SettingManager.ServerAddress = ServerAddress;
        }

        internal static MainActivity App => MainActivity.CurrentInstance;

        internal static NotificationManager Notifications => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        internal static string Log => File.ReadAllText(Path.Combine(SettingManager.PersonalFolder, SettingManager.ConfigName));

        /// <summary>
        /// Adds a group owned by ownerPhoneNo, with one member, and gives its id.
        /// </summary>
        internal static string AddGroup(string ownerPhoneNo, string memberName, string memberPhoneNo)
        {
            Assert.Equal("OK", OnlineDataManager.AddGroup("Family", ownerPhoneNo));
            string groupId = OnlineDataManager.GetGroupList(ownerPhoneNo).Cast<MyGroup>().Last().GroupId;
            Assert.Equal("OK", OnlineDataManager.AddMember(groupId, memberName, memberPhoneNo, 1));
            return groupId;
        }

        internal static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// What the host prints while the action runs.
        /// </summary>
        internal static string Capture(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));

            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return output.ToString();
        }

        internal static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();

            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(100);
            }

            Assert.True(condition());
        }
    }
}

/*
 * Tests the SQLite settings store and the per-group last-read record, each on a fresh database.
 * OnNewDatabase swaps SettingManager.PersonalFolder for a new folder, runs the body, then restores
 * the old folder.
 */
using System.IO;
using Xunit;

namespace AndroidNotification
{
    public class SettingsTests
    {
        private readonly MainActivity app = Host.App;

        /// <summary>
        /// Runs the action on a database of its own, in a new folder.
        /// </summary>
        private static void OnNewDatabase(System.Action action)
        {
            string personalFolder = SettingManager.PersonalFolder;
            // A new folder means a new database file, which is seeded on first access.
            SettingManager.PersonalFolder = Host.NewFolder();

            try
            {
                action();
            }
            finally
            {
                // Restored in finally so that a failing assertion can't leave later tests on this
                // folder.
                SettingManager.PersonalFolder = personalFolder;
            }
        }

        [Fact]
        public void DatabaseIsMadeAndSeededOnFirstUse() => OnNewDatabase(() =>
        {
            Assert.Equal("5", SqliteManager.SelectSetting("PollingPeriod"));
            Assert.True(File.Exists(Path.Combine(SettingManager.PersonalFolder, SettingManager.DatabaseName)));

            // A null name leaves its slot untouched, and an unknown name yields an empty string.
            string[] names = { "MyName", "NoSuchSetting", null };
            string[] values = { "x", "x", "kept" };
            SqliteManager.SelectSetting(names, ref values);
            Assert.Equal(new[] { string.Empty, string.Empty, "kept" }, values);
        });

        [Fact]
        public void UpdatesStoreTrimmedPhonesAndUpsertOneSetting() => OnNewDatabase(() =>
        {
            // Returns 2 because only MyName and MyPhoneNumber pair a known name with a non-empty
            // value.
            Assert.Equal(2, SqliteManager.UpdateSetting(new[] { "MyName", "MyPhoneNumber", "ServerAddress", "Missing" }, new[] { "Ann", "(514) 555-0100", "", "x" }));
            Assert.Equal("Ann", SqliteManager.SelectSetting("MyName"));
            // Only the digits are stored, so "(514) 555-0100" reads back as "5145550100".
            Assert.Equal("5145550100", SqliteManager.SelectSetting("MyPhoneNumber"));
            // Empty values and unknown names change nothing.
            Assert.Equal(string.Empty, SqliteManager.SelectSetting("Missing"));
            Assert.NotEqual(string.Empty, SqliteManager.SelectSetting("ServerAddress"));

            // The single-name form inserts an unknown name and stores the value trimmed and
            // without its apostrophe. The next call overwrites that value.
            Assert.Equal(1, SqliteManager.UpdateSetting("Missing", " it's "));
            Assert.Equal("its", SqliteManager.SelectSetting("Missing"));
            Assert.Equal(1, SqliteManager.UpdateSetting("Missing", "again"));
            Assert.Equal("again", SqliteManager.SelectSetting("Missing"));
        });

        /// <summary>
        /// Group 1's id is part of group 12's entry, and must not take it over.
        /// </summary>
        [Fact]
        public void LastReadIdsAreKeptPerGroupAndNeverDecrease() => OnNewDatabase(() =>
        {
            SqliteManager.UpdateLastReadMessageId("12", "40");
            SqliteManager.UpdateLastReadMessageId("1", "5");
            // Lower ids, such as 35 after 40, and non-numeric ids are ignored.
            SqliteManager.UpdateLastReadMessageId("12", "35");
            SqliteManager.UpdateLastReadMessageId("1", "not a number");
            SqliteManager.UpdateLastReadMessageId("1", "7");

            string value = DataUtil.GetLastReadMessageValue();
            // Pairs are "group===id" joined by ";;; ", and an absent group reads as 0.
            Assert.Equal("12===40;;; 1===7", value);
            Assert.Equal(7, DataUtil.GetLastReadMessageId(value, "1"));
            Assert.Equal(40, DataUtil.GetLastReadMessageId(value, "12"));
            Assert.Equal(0, DataUtil.GetLastReadMessageId(value, "2"));
        });
    }
}

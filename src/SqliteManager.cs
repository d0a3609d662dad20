/*
 * Stores string settings as name and value rows in one SQLite table, TB_SETTING, in a database
 * file under the personal folder. Each public method opens its own pooled connection through
 * GetConnection, which first creates and seeds the database when the file is missing, runs private
 * helpers on it and closes it before returning. Reads give an empty string when a name is absent,
 * and single-name writes insert when an update matches no row. The LastReadMessageId setting packs
 * one last-read id per group into a single value that UpdateLastReadMessageId merges, keeping the
 * larger id.
 */
using Mono.Data.Sqlite;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace AndroidNotification
{
    public class SqliteManager
    {
        /// <summary>
        /// The caller owns the open connection and must dispose it. Only the file's existence is
        /// checked; an existing file is used as it is.
        /// </summary>
        private static SqliteConnection GetConnection()
        {
            string fileName = Path.Combine(SettingManager.PersonalFolder, SettingManager.DatabaseName);

            if (!File.Exists(fileName))
            {
                OpenDatabase();
            }

            // https://stackoverflow.com/questions/15292880/is-there-an-easy-way-to-increase-the-maximum-concurrent-writes-to-a-sqlite-datab
            // Pooling=True;Max Pool Size=100;"

            string connectionString = string.Format("Data Source={0}; Version=3; Read Only=False; Pooling=True; Max Pool Size=100;", fileName);

            var connection = new SqliteConnection(connectionString);

            connection.Open();

            return connection;
        }

        /// <summary>
        /// Does nothing when the file exists, so seeding happens only on first creation; otherwise
        /// it creates the file, the table and six settings, including PollingPeriod 5 and an empty
        /// LastReadMessageId for later merges.
        /// </summary>
        public static void OpenDatabase()
        {
            string fileName = Path.Combine(SettingManager.PersonalFolder, SettingManager.DatabaseName);

            if (File.Exists(fileName))
            {
                return;
            }

            // Create database file:
            SqliteConnection.CreateFile(fileName);

            // Open the DB
            string connectionString = string.Format("Data Source={0}; Version=3; Read Only=False; Pooling=True; Max Pool Size=100;", fileName);

            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();

                try
                {
                    // For setting:
                    CreateTableSetting(connection);

                    // Inserts rather than updates because the table was just created and is empty.
                    InsertSetting(connection, "MyName", "");

                    InsertSetting(connection, "MyPhoneNumber", "");

                    InsertSetting(connection, "ServerAddress", "messaging2.BrimeRix.example");

                    InsertSetting(connection, "PollingPeriod", "5");

                    InsertSetting(connection, "NotificationService", "");

                    InsertSetting(connection, "LastReadMessageId", "");
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the rowid of this connection's last insert, or 0 when no row comes back or the
        /// query or parse fails; a rowid beyond Int32 range fails the parse and also gives 0.
        /// </summary>
        private static int GetLastInsertRowId(SqliteConnection connection)
        {
            int result = 0;

            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT last_insert_rowid();";

                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result = Int32.Parse(reader[0].ToString());
                        }

                        reader.Close();
                    }
                }
                catch
                {
                    result = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Probes with a count query, and only a failing probe, taken to mean the table is missing,
        /// leads to the create. IF NOT EXISTS keeps the create harmless if the probe failed for
        /// another reason.
        /// </summary>
        private static void CreateTableSetting(SqliteConnection connection)
        {
            bool result;

            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM TB_SETTING;";

                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        result = true;

                        reader.Close();
                    }
                }
                catch
                {
                    result = false;
                }
            }

            if (!result )
            {
                using (var command = connection.CreateCommand())
                {
                    // NOCASE on SETTING_NAME makes every lookup by name ignore letter case.
                    command.CommandText =
                        @"CREATE TABLE IF NOT EXISTS TB_SETTING (
                        SETTING_NAME TEXT NULL COLLATE NOCASE, SETTING_VALUE TEXT NULL);";

                    _ = command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns rows affected, 1 on success, or 0 without touching the database when the name is
        /// null or empty. The value is trimmed and stripped of single quotes, so it must not be
        /// null. There is no uniqueness check: an existing name gets a second row.
        /// </summary>
        private static int InsertSetting(SqliteConnection connection, string name, string value)
        {
            int result = 0;

            if (!string.IsNullOrEmpty(name))
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        @"INSERT INTO TB_SETTING (SETTING_NAME, SETTING_VALUE) 
                        VALUES (@name, @value);";
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@value", value.Trim().Replace("'", ""));

                    result = command.ExecuteNonQuery();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first matching value, or an empty string when no row matches, the value is
        /// NULL or the query throws, so callers cannot tell a missing setting from an empty one.
        /// </summary>
        private static string SelectSetting(SqliteConnection connection, string name)
        {
            string result = string.Empty;

            using (var command = connection.CreateCommand())
            {
                command.CommandText =
                    @"SELECT SETTING_VALUE FROM TB_SETTING WHERE SETTING_NAME = @name;";
                command.Parameters.AddWithValue("@name", name);

                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result = reader[0].ToString();
                        }

                        reader.Close();
                    }
                }
                catch
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Returns rows changed, where 0 means no row has that name. MyPhoneNumber goes through
        /// TrimPhoneNo before the usual trim and quote removal.
        /// </summary>
        private static int UpdateSetting(SqliteConnection connection, string name, string value)
        {
            int result = 0;

            // 2021-06-30:
            if (name == "MyPhoneNumber")
            {
                value = DataUtil.TrimPhoneNo(value);
            }

            using (var command = connection.CreateCommand())
            {
                command.CommandText =
                    @"UPDATE TB_SETTING 
                        SET SETTING_VALUE = @value 
                        WHERE SETTING_NAME = @name;";
                command.Parameters.AddWithValue("@value", value.Trim().Replace("'", ""));
                command.Parameters.AddWithValue("@name", name);

                result = command.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Upsert on one connection: update, and if no row matched, insert. The finally block
        /// closes the connection before the using block disposes it.
        /// </summary>
        public static int UpdateSetting(string name, string value)
        {
            int result = 0;

            using (var connection = GetConnection())
            {
                try
                {
                    result = SqliteManager.UpdateSetting(connection, name, value);

                    if (result == 0)
                    {
                        result = InsertSetting(connection, name, value);
                    }
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The stored value lists entries groupId===id joined by ";;; ". A group not yet present is
        /// appended; otherwise the list is rebuilt in order, raising that group's id only when the
        /// new one is larger. With "A===5;;; B===9": group C, id 3 appends "C===3"; group B, id 7
        /// changes nothing; group B, id 12 makes B 12. A non-numeric id counts as 0.
        /// </summary>
        private static int UpdateLastReadMessageId(SqliteConnection connection, string groupId, string lastReadMessageId)
        {
            int result = 0;

            string existingResult = SelectSetting(connection, "LastReadMessageId");
            string value = string.Empty;
            string paramValue;
            long lastReadId = 0;

            try
            {
                lastReadId = long.Parse(lastReadMessageId);
            }
            catch
            {

            }

            // An entry is the group's when its part before "===" is the whole groupId, so group 1
            // never takes the entry of group 12.
            if (!existingResult.Split(new string[] { ";;;" }, StringSplitOptions.None).Any(line => line.Trim().StartsWith(groupId + "===")))
            {
                paramValue = string.Format("{0}==={1}", groupId, lastReadId);

                value = string.IsNullOrEmpty(existingResult) ? paramValue : existingResult + ";;; " + paramValue;

                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        @"UPDATE TB_SETTING 
                        SET SETTING_VALUE = @value 
                        WHERE SETTING_NAME = 'LastReadMessageId';";
                    command.Parameters.AddWithValue("@value", value.Trim().Replace("'", ""));

                    result = command.ExecuteNonQuery();
                }

                // No row matched because LastReadMessageId does not exist yet, so the row is
                // created with the new value.
                if (result == 0)
                {
                    result = InsertSetting(connection, "LastReadMessageId", value.Trim().Replace("'", ""));
                }

                return result;
            }

            // Empty pieces are dropped and each entry is trimmed, so the rebuilt value has a
            // single space after each separator.
            string[] lines = existingResult.Split(new string[] { ";;;" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string line in lines)
            {
                if (line.Trim().StartsWith(groupId + "==="))
                {
                    string[] items = line.Trim().Split(new string[] { "===" }, StringSplitOptions.RemoveEmptyEntries);

                    long currentId = 0;

                    try
                    {
                        // An entry without a valid number after === counts as 0, so any positive
                        // new id replaces it.
                        currentId = long.Parse(items[1]);
                    }
                    catch
                    {

                    }

                    if (lastReadId > currentId)
                    {
                        paramValue = string.Format("{0}==={1}", groupId, lastReadId);

                        value = string.IsNullOrEmpty(value) ? paramValue : value + ";;; " + paramValue;
                    }
                    else
                    {
                        paramValue = string.Format("{0}==={1}", groupId, currentId);

                        value = string.IsNullOrEmpty(value) ? paramValue : value + ";;; " + paramValue;
                    }
                }
                else
                {
                    value = string.IsNullOrEmpty(value) ? line.Trim() : value + ";;; " + line.Trim();
                }
            }

            // No insert fallback is needed: reaching this point means the stored value already
            // held this group's entry, so the row exists.
            using (var command = connection.CreateCommand())
            {
                command.CommandText =
                    @"UPDATE TB_SETTING 
                        SET SETTING_VALUE = @value 
                        WHERE SETTING_NAME = 'LastReadMessageId';";
                command.Parameters.AddWithValue("@value", value.Trim().Replace("'", ""));

                result = command.ExecuteNonQuery();
            }

            return result;

        }

        public static int UpdateLastReadMessageId(string groupId, string lastReadMessageId)
        {
            int result = 0;

            using (var connection = GetConnection())
            {
                try
                {
                    result = UpdateLastReadMessageId(connection, groupId, lastReadMessageId);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads each name into the matching slot of values over one connection; values must be at
        /// least as long as names, and slots whose name is null or empty keep their content.
        /// </summary>
        public static void SelectSetting(string[] names, ref string[] values)
        {
            using (var connection = GetConnection())
            {
                try
                {
                    for (int i = 0; i < names.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(names[i]))
                        {
                            values[i] = SelectSetting(connection, names[i]);
                        }
                    }
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }

        public static string SelectSetting(string name)
        {
            string result = string.Empty;

            using (var connection = GetConnection())
            {
                try
                {
                    result = SelectSetting(connection, name);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the total rows changed. Pairs with an empty name or value are skipped, so this
        /// overload cannot clear a setting, and unlike the single-name overload it inserts nothing
        /// for names that have no row.
        /// </summary>
        public static int UpdateSetting(string[] names, string[] values)
        {
            int result = 0;

            using (var connection = GetConnection())
            {
                try
                {
                    for (int i = 0; i < names.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(names[i]) && !string.IsNullOrEmpty(values[i]))
                        {
                            result += SqliteManager.UpdateSetting(connection, names[i], values[i]);
                        }
                    }
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
            }

            return result;
        }
    }
}

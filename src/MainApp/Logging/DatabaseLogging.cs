/*
 * Keeps one shared event log, created on first request under a lock so concurrent callers get the
 * same instance. Creating it makes the folder and the Events table if they are missing. Each
 * statement then opens its own connection and closes it when done, so no connection is held
 * between calls.
 */
using System.IO;

using Mono.Data.Sqlite;

namespace Honeywell.SPMFlex.MainApp.Logging
{
    // The device's event history, kept in an SQLite database beside the settings folder.
    public class DatabaseLogging
    {
        // SQLite opens the file itself, so the path takes this platform's separators.
        private static readonly string DatabasePath = Path.Combine(
            Path.DirectorySeparatorChar + "FlashDisk", "EventHistory.db");

        private static DatabaseLogging defaultLogging;
        private static object defaultLoggingLock = new object();

        private string connectionString;

        private DatabaseLogging(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            connectionString = "Data Source=" + path + ";Version=3";

            // IF NOT EXISTS leaves an existing table and its records as they are.
            Execute("CREATE TABLE IF NOT EXISTS Events (Id INTEGER PRIMARY KEY, Time TEXT NOT NULL, Message TEXT NOT NULL)");
        }

        public static DatabaseLogging GetDefaultLogging()
        {
            lock (defaultLoggingLock)
            {
                if (defaultLogging == null)
                {
                    defaultLogging = new DatabaseLogging(DatabasePath);
                }
                return defaultLogging;
            }
        }

        public void DeleteAllRecords()
        {
            // Removes every row but keeps the table, so it stays ready for new rows.
            Execute("DELETE FROM Events");
        }

        private void Execute(string sql)
        {
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}

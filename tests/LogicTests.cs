/*
 * Builds Logic over fresh SQLite files and queries them directly to check that constructing it
 * creates the tables and keeps the stored application version.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using time.track.logic;
using Xunit;

namespace time.track.logic.Tests
{
    public class LogicTests
    {
        internal static string NewDatabaseFile()
        {
            // A new GUID on each call gives every test its own database file, so no test sees
            // another's rows.
            return Path.Combine(Path.GetTempPath(), "timetrack-" + Guid.NewGuid() + ".db");
        }

        internal static Logic NewLogic(string file, bool useCloud, string clientID, string appVersion)
        {
            return new Logic("", clientID, "", true, "Data Source=" + file, useCloud, AppContext.BaseDirectory, "pt", appVersion);
        }

        /// <summary>
        /// Opens its own connection, apart from Logic, and returns the first column of the first
        /// row; SQLite reports COUNT as a long, hence the 0L and 1L below.
        /// </summary>
        internal static object Scalar(string file, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void StartCreatesTheTablesAndKeepsTheVersion()
        {
            string file = NewDatabaseFile();
            NewLogic(file, false, "", "1.0");
            Assert.Equal("1.0", Scalar(file, "SELECT version FROM DatabaseVersion"));
            Assert.Equal(0L, Scalar(file, "SELECT COUNT(*) FROM Moviments"));

            // The second start finds DatabaseVersion and updates its one row to 1.1 rather than
            // adding a row.
            NewLogic(file, false, "", "1.1");
            Assert.Equal("1.1", Scalar(file, "SELECT version FROM DatabaseVersion"));
            Assert.Equal(1L, Scalar(file, "SELECT COUNT(*) FROM DatabaseVersion"));
        }

        [Fact]
        public void CloudWithoutClientDoesNotCheckTheDatabase()
        {
            string file = NewDatabaseFile();
            // Opening a SQLite connection would create the file, so its absence shows that no
            // query ran.
            NewLogic(file, true, "", "1.0");
            Assert.False(File.Exists(file));
        }
    }
}

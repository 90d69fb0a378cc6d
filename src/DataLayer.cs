using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using time.track.utils.Shared;

namespace time.track.DataLayer
{
    /// <summary>
    /// Reads and writes the time-tracking database, on SQLite or SQL Server, with one SQL text for
    /// both and values as parameters.
    /// </summary>
    public class DataLayer
    {
        #region Class variables

        private string _connectionString;
        private bool _useSqlite;

        #endregion

        #region Class Properties

        public string ConnectionString
        {
            get { return _connectionString; }
        }

        #endregion

        public DataLayer(string securityToken, string clientID, string picturesLocation, bool useSqlite, string sqlConnectionString, bool useCloud)
        {
            _useSqlite = useSqlite;
            _connectionString = sqlConnectionString;
        }

        #region Database

        /// <summary>
        /// Creates the tables of Database.sql, found in path, on a database that has none, and keeps
        /// the stored version equal to appVersion.
        /// </summary>
        public void CheckDatabaseVersion(string path, string language, string appVersion)
        {
            DataTable version;
            try
            {
                version = Select("SELECT version FROM DatabaseVersion");
            }
            catch (DbException)
            {
                // No DatabaseVersion table: the database is new.
                Execute(File.ReadAllText(Path.Combine(path, "Database.sql")));
                Execute("INSERT INTO DatabaseVersion (version) VALUES (@version)", "@version", appVersion);
                return;
            }
            // There are no upgrade scripts: only the stored version follows the application.
            if (version.Rows[0]["version"].ToString() != appVersion)
                Execute("UPDATE DatabaseVersion SET version = @version", "@version", appVersion);
        }

        #endregion

        #region Get

        /// <summary>
        /// Returns idTaskManagement, code and name of every task management; the arguments are not
        /// read.
        /// </summary>
        public DataTable getAllTaskManagement(string filter, bool option1, string idUser, bool option2, bool option3, bool option4)
        {
            return Select("SELECT idTaskManagement, code, name FROM TaskManagement");
        }

        /// <summary>
        /// Returns idEmployee, date and workCode of each task-exit movement with the work code,
        /// dated from start to end inclusive.
        /// </summary>
        public DataTable GetEmployeesWithNewExitTaskMovsOnPeriod(string code, DateTime start, DateTime end)
        {
            return Select("SELECT idEmployee, date, workCode FROM Moviments WHERE movimentType = @type AND workCode = @code AND date >= @start AND date <= @end ORDER BY date",
                "@type", Oids.oidMovimentsTypeTaskExit, "@code", code, "@start", start, "@end", end);
        }

        /// <summary>
        /// Returns date, movimentType, workCode, number and name of the employee's movements with the
        /// work code from 'from' to 'to' inclusive, oldest first.
        /// </summary>
        public DataTable GetLastEmployeeMovimentsFromintervalWithWorkCode(string idEmployee, DateTime from, DateTime to, string workCode)
        {
            return Select("SELECT m.date, m.movimentType, m.workCode, e.number, e.name FROM Moviments m INNER JOIN Employees e ON e.idEmployee = m.idEmployee WHERE m.idEmployee = @idEmployee AND m.workCode = @workCode AND m.date >= @from AND m.date <= @to ORDER BY m.date",
                "@idEmployee", idEmployee, "@workCode", workCode, "@from", from, "@to", to);
        }

        /// <summary>
        /// Returns one row a day on which the employee has movements from start to stop: date,
        /// startOfDay (first movement), endOfDay (last), number and emplName; the text and the flags
        /// are not read.
        /// </summary>
        public DataTable GetWorkResume(DateTime start, DateTime stop, string idEmployee, string filter, bool option1, bool option2, bool option3, bool option4, bool option5)
        {
            DataTable movs = Select("SELECT m.date, e.number, e.name FROM Moviments m INNER JOIN Employees e ON e.idEmployee = m.idEmployee WHERE m.idEmployee = @idEmployee AND m.date >= @start AND m.date <= @stop ORDER BY m.date",
                "@idEmployee", idEmployee, "@start", start, "@stop", stop);

            DataTable result = new DataTable();
            result.Columns.Add("date", typeof(DateTime));
            result.Columns.Add("startOfDay", typeof(DateTime));
            result.Columns.Add("endOfDay", typeof(DateTime));
            result.Columns.Add("number", typeof(string));
            result.Columns.Add("emplName", typeof(string));
            foreach (DataRow mov in movs.Rows)
            {
                DateTime date = Convert.ToDateTime(mov["date"]);
                // Movements come oldest first, so a later one of the same day moves its end.
                if (result.Rows.Count > 0 && (DateTime)result.Rows[result.Rows.Count - 1]["date"] == date.Date)
                    result.Rows[result.Rows.Count - 1]["endOfDay"] = date;
                else
                    result.Rows.Add(date.Date, date, date, mov["number"], mov["name"]);
            }
            return result;
        }

        #endregion

        #region Update

        /// <summary>
        /// Sets whether the task management is closed on SGM.
        /// </summary>
        public void UpdateTaskManagementClosedOnSgm(string idTaskManagement, bool closed)
        {
            Execute("UPDATE TaskManagement SET closedOnSgm = @closed WHERE idTaskManagement = @idTaskManagement",
                "@closed", closed, "@idTaskManagement", idTaskManagement);
        }

        #endregion

        #region Commands

        private DbConnection OpenConnection()
        {
            DbConnection connection = _useSqlite ? new SqliteConnection(_connectionString) : new SqlConnection(_connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Builds the command with its parameters, given as name and value pairs.
        /// </summary>
        private DbCommand CreateCommand(DbConnection connection, string sql, object[] parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < parameters.Length; i += 2)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = (string)parameters[i];
                parameter.Value = parameters[i + 1];
                command.Parameters.Add(parameter);
            }
            return command;
        }

        private DataTable Select(string sql, params object[] parameters)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = CreateCommand(connection, sql, parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                DataTable table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        private void Execute(string sql, params object[] parameters)
        {
            using (DbConnection connection = OpenConnection())
            using (DbCommand command = CreateCommand(connection, sql, parameters))
            {
                command.ExecuteNonQuery();
            }
        }

        #endregion
    }
}

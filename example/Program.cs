// The library's example: lists the hours on work orders in a period and exports them to the SGM API.
// dotnet run --project example -- "Data Source=timetrack.db" http://127.0.0.1:5080/ 2026-01-01 2026-01-31
using System;
using System.Data;
using System.Globalization;
using time.track.logic;

namespace time.track.example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Database.sql lands in this program's output folder, where a new database is made from it.
            Logic logic = new Logic("", "", "", true, args[0], false, AppContext.BaseDirectory, "pt", "1.0");
            SgmApi sgmApi = new SgmApi(logic, args[1]);
            DateTime start = DateTime.Parse(args[2], CultureInfo.InvariantCulture);
            DateTime end = DateTime.Parse(args[3], CultureInfo.InvariantCulture).AddDays(1).AddSeconds(-1);

            DataTable tasks = sgmApi.GetTasksToExport(null, start, end);
            foreach (DataRow row in tasks.Rows)
            {
                Console.WriteLine(row["date"] + " " + row["taskCode"] + " " + row["taskName"] + ": " + row["number"] + " " + row["name"] + ", " + row["duration"] + " h");
            }
            Console.WriteLine(sgmApi.ExportTasks(tasks).Result);
        }
    }
}

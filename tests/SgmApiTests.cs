using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using time.track.logic;
using time.track.utils.Shared;
using Xunit;

namespace time.track.logic.Tests
{
    /// <summary>
    /// SgmApi keeps one static HttpClient, so these tests share a class and never run in parallel.
    /// </summary>
    public class SgmApiTests
    {
        private static readonly DateTime Start = new DateTime(2026, 1, 1);
        /// <summary>
        /// The period ends at the last second of 31 January, as the example builds it with
        /// AddDays(1).AddSeconds(-1), so the February movements fall outside.
        /// </summary>
        private static readonly DateTime End = new DateTime(2026, 1, 31, 23, 59, 59);

        /// <summary>
        /// Work order 100: a start at 08:00 and its exit at 09:20, and a pair in February, outside
        /// the period. Work order 200: two exits, the first with no start. Work order 300: 2 hours.
        /// </summary>
        private static string NewDatabase(out Logic logic)
        {
            string file = LogicTests.NewDatabaseFile();
            logic = LogicTests.NewLogic(file, false, "", "1.0");
            string start = Oids.oidMovimentsTypeTaskStart, exit = Oids.oidMovimentsTypeTaskExit;
            // All inserts go in one text through Scalar, whose null result is ignored; values
            // without column lists follow each table's column order.
            LogicTests.Scalar(file, "INSERT INTO Employees VALUES ('e1', '0007', 'Ana Silva'), ('e2', '0009', 'Rui Costa');"
                + "INSERT INTO TaskManagement (idTaskManagement, code, name) VALUES ('t1', '100', 'Bomba'), ('t2', '200', 'Caldeira'), ('t3', '300', 'Compressor');"
                + "INSERT INTO Moviments VALUES ('m1', 'e1', '2026-01-05 08:00:00', '" + start + "', '100'), ('m2', 'e1', '2026-01-05 09:20:00', '" + exit + "', '100'),"
                + "('m3', 'e1', '2026-02-02 08:00:00', '" + start + "', '100'), ('m4', 'e1', '2026-02-02 09:00:00', '" + exit + "', '100'),"
                + "('m5', 'e1', '2026-01-06 10:00:00', '" + exit + "', '200'), ('m6', 'e1', '2026-01-06 11:00:00', '" + exit + "', '200'),"
                + "('m7', 'e2', '2026-01-07 08:00:00', '" + start + "', '300'), ('m8', 'e2', '2026-01-07 10:00:00', '" + exit + "', '300')");
            return file;
        }

        private static string FreeLoopbackUrl()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        [Fact]
        public void HoursToExportPairAStartWithItsExit()
        {
            NewDatabase(out Logic logic);
            SgmApi sgmApi = new SgmApi(logic, FreeLoopbackUrl());

            // Only t1 and t2 are asked for; t2's exits have no start before them, so the single
            // row is t1's 08:00 to 09:20: 80 minutes, 1.333 h, expected as 1.33.
            DataTable selected = sgmApi.GetTasksToExport(new ArrayList { "t1", "t2" }, Start, End);
            DataRow row = Assert.Single(selected.Rows.Cast<DataRow>());
            Assert.Equal("t1", row["idTaskManagement"]);
            Assert.Equal("100", row["taskCode"]);
            Assert.Equal("2026-01-05", row["date"]);
            Assert.Equal(1.33m, row["duration"]);
            Assert.Equal("0007", row["number"]);
            Assert.Equal("Ana Silva", row["name"]);

            DataTable all = sgmApi.GetTasksToExport(null, Start, End);
            // With null every task management is considered; 200 still yields nothing, leaving 100
            // and 300.
            Assert.Equal(new[] { "100", "300" }, all.Rows.Cast<DataRow>().Select(r => (string)r["taskCode"]));
        }

        [Fact]
        public async Task ExportPostsTheRowsAndMarksClosedWorkOrders()
        {
            string file = NewDatabase(out Logic logic);
            string url = FreeLoopbackUrl();
            HttpListener standIn = SgmStandIn.Program.Start(url, new[] { "300" });
            try
            {
                SgmApi sgmApi = new SgmApi(logic, url);
                string message = await sgmApi.ExportTasks(sgmApi.GetTasksToExport(null, Start, End));

                Assert.Contains("Resultado da tarefa 100, funcionário 0007, na data 2026-01-05: Tempo registado\n", message);
                Assert.Contains("Resultado da tarefa 300, funcionário 0009, na data 2026-01-07: Tarefa de manutenção 300 fechada\n", message);
                // Only the closed work order's row is expected to have closedOnSgm set to 1.
                Assert.Equal(1L, LogicTests.Scalar(file, "SELECT closedOnSgm FROM TaskManagement WHERE idTaskManagement = 't3'"));
                Assert.Equal(0L, LogicTests.Scalar(file, "SELECT SUM(closedOnSgm) FROM TaskManagement WHERE idTaskManagement <> 't3'"));
            }
            finally
            {
                standIn.Stop();
            }
        }

        [Fact]
        public async Task ExportWithNothingListeningReportsTheError()
        {
            NewDatabase(out Logic logic);
            SgmApi sgmApi = new SgmApi(logic, FreeLoopbackUrl());
            // Nothing listens on the free port, so the post fails and ExportTasks is expected to
            // return this text rather than throw.
            Assert.Equal("Erro ao enviar tarefa para a API!", await sgmApi.ExportTasks(sgmApi.GetTasksToExport(null, Start, End)));
        }
    }
}

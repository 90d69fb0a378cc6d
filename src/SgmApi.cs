/*
 * Exports per-employee task time to a remote work-order API and reports what it answered.
 * GetTasksToExport reads tasks and movements through Logic.DbMethods and pairs each task exit with
 * its preceding start, giving rows of hour durations. ExportTasks turns that table into a JSON
 * array and posts it through the static HttpClient set up in the constructor. It then matches each
 * reply item back to a row, building a message and flagging closed work orders locally.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using time.track.utils.Shared;

namespace time.track.logic
{
    public class SgmApi
    {
        #region Class variables

        private Logic _logic;
        private string _url;
        private HttpMessageHandler handler = new HttpClientHandler();
        private static HttpClient client;

        #endregion

        public SgmApi(Logic logic, string url)
        {
            _logic = logic;
            _url = url;
            // The trailing slash lets relative paths such as api/WorkOrderEmployeeTimes/Multiple
            // resolve beneath the base path; Uri resolution would otherwise drop the URL's last
            // segment.
            if (!_url.EndsWith("/"))
            {
                _url += "/";
            }
            // The HttpClient is static, so every new SgmApi disposes and replaces the shared client
            // (with its handler); the latest instance's URL wins for all.
            client?.Dispose();
            // With a one-minute timeout, a slower reply makes PostAsync throw; ExportTasks catches
            // that and reports an export error.
            client = new HttpClient(handler)
            {
                BaseAddress = new Uri(_url),
                Timeout = new TimeSpan(0, 1, 0),
            };
            client.DefaultRequestHeaders.Add("ContentType", "application/json");
        }

        #region Get

        /// <summary>
        /// The column order must match the values passed to Rows.Add below. ExportTasks later reads
        /// taskCode, date, duration and number by column name.
        /// </summary>
        public DataTable GetTasksToExport(ArrayList selectedIdTaskManagement, DateTime startdate, DateTime endDate)
        {
            DataTable result = new DataTable();
            result.Columns.Add("id", typeof(string));
            result.Columns.Add("idTaskManagement", typeof(string));
            result.Columns.Add("taskCode", typeof(string));
            result.Columns.Add("taskName", typeof(string));
            result.Columns.Add("date", typeof(string));
            result.Columns.Add("duration", typeof(decimal));
            result.Columns.Add("number", typeof(string));
            result.Columns.Add("name", typeof(string));

            DataTable tasksManagement = _logic.DbMethods.getAllTaskManagement("", false, Oids.oidUsers, true, true, true);
            for (int i = 0; i < tasksManagement.Rows.Count; i++)
            {
                // A null selectedIdTaskManagement means every task is considered. Otherwise only
                // tasks whose id is in the list, compared as strings, are kept.
                if (selectedIdTaskManagement != null && !selectedIdTaskManagement.Contains(tasksManagement.Rows[i]["idTaskManagement"].ToString()))
                    continue;

                string idTaskManagement = tasksManagement.Rows[i]["idTaskManagement"].ToString();
                string code = tasksManagement.Rows[i]["code"].ToString();
                string task = tasksManagement.Rows[i]["name"].ToString();

                // Only employees who recorded an exit on this task code within the period are
                // visited; each row's date is that exit time.
                DataTable employees = _logic.DbMethods.GetEmployeesWithNewExitTaskMovsOnPeriod(code, startdate, endDate);
                if (employees != null && employees.Rows.Count > 0)
                {
                    for(int j = 0; j < employees.Rows.Count; j++)
                    {
                        TimeSpan employeeHoursOnTask = TimeSpan.Zero;
                        DateTime date = Convert.ToDateTime(employees.Rows[j]["date"]);
                        string number = employees.Rows[j]["idEmployee"].ToString();
                        // Looks back up to one day before the exit, ending one second earlier so
                        // the exit itself is excluded. Only the last movement found counts, and
                        // only if it is a task start with the same workCode. An exit without such
                        // a start adds nothing.
                        DataTable movs = _logic.DbMethods.GetLastEmployeeMovimentsFromintervalWithWorkCode(number, date.AddDays(-1), date.AddSeconds(-1), code);
                        if (movs != null && movs.Rows.Count > 0 && movs.Rows[movs.Rows.Count - 1]["workCode"].ToString() == employees.Rows[j]["workCode"].ToString() && movs.Rows[movs.Rows.Count-1]["movimentType"].ToString() == Oids.oidMovimentsTypeTaskStart)
                        {
                            DateTime startDate = Convert.ToDateTime(movs.Rows[movs.Rows.Count - 1]["date"]);

                            // Example: a start at 08:00 and an exit at 10:20 give 2h20m, so
                            // TotalHours is 2.333… and 2.33 is stored. Spans of zero or less are
                            // skipped. Each row gets a fresh Guid, and number and name come from
                            // the start movement.
                            employeeHoursOnTask = employeeHoursOnTask.Add(date - startDate);
                            if (employeeHoursOnTask.TotalMinutes > 0)
                            {
                                result.Rows.Add(Guid.NewGuid().ToString(), idTaskManagement, code, task, date.ToString("yyyy-MM-dd"), decimal.Round(Convert.ToDecimal(employeeHoursOnTask.TotalHours), 2), movs.Rows[movs.Rows.Count - 1]["number"].ToString(), movs.Rows[movs.Rows.Count - 1]["name"].ToString());
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sums a task's hours for each working day in the work resume. The task-coded movements
        /// between startOfDay and endOfDay are paired in order as start, stop, start, stop. A day
        /// with an odd number of movements, or with no positive total, adds no row.
        /// </summary>
        private void AddWorkResumeHoursOnTask(string idEmployee, string idTaskManagement, string code, string task, DateTime startDate, DateTime stopDate, ref DataTable result)
        {
            DataTable workResume = _logic.DbMethods.GetWorkResume(startDate, stopDate, idEmployee, "", false, false, false, false, false);
            if (workResume != null)
            {
                for (int i = 0; i < workResume.Rows.Count; i++)
                {
                    TimeSpan employeeHoursOnTask = TimeSpan.Zero;
                    DateTime startOfDay = Convert.ToDateTime(workResume.Rows[i]["startOfDay"]);
                    DateTime endOfDay = Convert.ToDateTime(workResume.Rows[i]["endOfDay"]);
                    DataTable movs = _logic.DbMethods.GetLastEmployeeMovimentsFromintervalWithWorkCode(idEmployee, startOfDay, endOfDay, code);
                    if (movs != null && movs.Rows.Count > 0)
                    {
                        if (movs.Rows.Count % 2 == 0)
                        {
                            bool isTypeOut = false;
                            DateTime lastStart = DateTime.Now;
                            // Example: 09:00, 10:30, 14:00 and 15:00 add 1.5 h and 1 h, giving
                            // 2.5. The initial DateTime.Now in lastStart is never used, because
                            // the first row always overwrites it.
                            foreach (DataRow row in movs.Rows)
                            {
                                if (isTypeOut)
                                {
                                    employeeHoursOnTask = employeeHoursOnTask.Add(Convert.ToDateTime(row["date"]) - lastStart);
                                    isTypeOut = false;
                                }
                                else
                                {
                                    lastStart = Convert.ToDateTime(row["date"]);
                                    isTypeOut = true;
                                }
                            }

                            if (employeeHoursOnTask.TotalMinutes > 0)
                            {
                                result.Rows.Add(idTaskManagement, code, task, Convert.ToDateTime(workResume.Rows[i]["date"]).ToString("yyyy-MM-dd"), decimal.Round(Convert.ToDecimal(employeeHoursOnTask.TotalHours), 2), workResume.Rows[i]["number"].ToString(), workResume.Rows[i]["emplName"].ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports success without contacting the API, returning an already-completed task.
        /// </summary>
        public Task<bool> TestConnectionAsync()
        {
            return Task.FromResult(true);
        }
        #endregion

        #region Post

        public async Task<string> ExportTasks(DataTable dt)
        {
            string message = "";
            try
            {
                // The JSON is built by hand. workOrderId is written unquoted, so taskCode goes out
                // as-is, while date, duration and number are quoted strings. An empty table posts
                // [].
                string json = "[";
                foreach (DataRow row in dt.Rows)
                {
                    if (json.Length > 1)
                    {
                        json += ",";
                    }

                    json += string.Format("{{ \"workOrderId\": {0},\"date\": \"{1}\",\"duration\": \"{2}\",\"employeeCode\": \"{3}\"}}", row["taskCode"], row["date"], row["duration"], row["number"]);
                }
                json += "]";
                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                // PostAsync does not throw on an error status; the body is still read, and a body
                // that does not parse as the expected array throws into the catch below.
                var response = await client.PostAsync("api/WorkOrderEmployeeTimes/Multiple", httpContent).ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                List<SgmTask> sgmResults = JsonConvert.DeserializeObject<List<SgmTask>>(content);
                foreach (SgmTask sgmTask in sgmResults)
                {
                    // Each reply item is matched back to an exported row by task code, date
                    // without any part after 'T', employee number and duration. The values are
                    // escaped because they sit inside DataTable.Select filter literals. Items with
                    // no match are only logged.
                    DataRow[] filteredDataTable = dt.Select("taskCode = '" + EscapeFilterValue(sgmTask.workOrderId) + "' AND date = '" + EscapeFilterValue(sgmTask.date.Split('T')[0]) + "' AND number = '" + EscapeFilterValue(sgmTask.employeeCode) + "' AND duration = '" + EscapeFilterValue(sgmTask.duration) + "'");
                    if (filteredDataTable.Length > 0)
                    {
                        message += "Resultado da tarefa " + sgmTask.workOrderId + ", funcionário " + sgmTask.employeeCode + ", na data " + sgmTask.date.Split('T')[0] + ": " + sgmTask.responseData.message + "\n";
                        Log.Debug("taskCode '" + sgmTask.workOrderId + "', result: " + sgmTask.responseData.result + ", message: " + sgmTask.responseData.message);

                        //"TarefaManutencao": 5 -> Se encontrar esse result, o sistema deve procurar a palavra "fechada" em "message", se encontrar esse trecho, pode marcar a tarefa como Fechada localmente.
                        if (sgmTask.responseData.result == "5" && sgmTask.responseData.message.ToLower().Contains("fechada"))
                        {
                            // Only the first matching row's idTaskManagement is marked closed.
                            _logic.DbMethods.UpdateTaskManagementClosedOnSgm(filteredDataTable[0]["idTaskManagement"].ToString(), true);
                        }
                    }
                    else
                    {
                        Log.Debug("taskCode '" + sgmTask.workOrderId + "' not found");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from the request, the timeout or parsing, keeps the lines
                // already built and appends a generic error, so the caller gets a string rather
                // than an exception.
                Log.Error("Error export task: " + ex.Message, ex);
                message += "Erro ao enviar tarefa para a API!";
            }
            return message;
        }

        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes so a value can sit inside a quoted filter literal, e.g. a'b
            // becomes a''b. Null passes through and concatenates as empty text.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion
    }
}

// Stand-in for the SGM maintenance API, which can't be had here: a small HTTP server that takes the
// work order times SgmApi.ExportTasks posts to api/WorkOrderEmployeeTimes/Multiple, records them,
// and answers each item as SgmTask reads it. Work orders named on the command line are closed.
// Start: dotnet run --project stubs/SgmApi -- http://127.0.0.1:5080/ [closed work order ids...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SgmStandIn
{
    public class Program
    {
        #region Class variables

        private HttpListener _listener = new HttpListener();
        private HashSet<string> _closedWorkOrders;
        private Dictionary<string, decimal> _totals = new Dictionary<string, decimal>();

        #endregion

        public static void Main(string[] args)
        {
            Start(args[0], args.Skip(1));
            Console.WriteLine("SGM stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts serving on the prefix (an URL ending in '/') and returns the listener, to stop it.
        /// </summary>
        public static HttpListener Start(string prefix, IEnumerable<string> closedWorkOrders)
        {
            Program program = new Program { _closedWorkOrders = new HashSet<string>(closedWorkOrders) };
            program._listener.Prefixes.Add(prefix);
            program._listener.Start();
            new Thread(program.Serve) { IsBackground = true }.Start();
            return program._listener;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                string reply = null;
                if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath.EndsWith("/api/WorkOrderEmployeeTimes/Multiple"))
                {
                    try
                    {
                        reply = Answer(new StreamReader(context.Request.InputStream).ReadToEnd());
                        context.Response.StatusCode = 200;
                    }
                    catch (Exception)
                    {
                        context.Response.StatusCode = 400;
                    }
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                byte[] body = Encoding.UTF8.GetBytes(reply ?? "");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Answers each item of the posted array with its four fields as they came and responseData:
        /// result "5" for a closed work order, else the time is recorded and result is "0".
        /// </summary>
        private string Answer(string json)
        {
            JArray answer = new JArray();
            foreach (JObject item in JArray.Parse(json))
            {
                string workOrderId = (string)item["workOrderId"];
                JObject responseData;
                if (_closedWorkOrders.Contains(workOrderId))
                {
                    responseData = new JObject { ["result"] = "5", ["message"] = "Tarefa de manutenção " + workOrderId + " fechada" };
                }
                else
                {
                    decimal duration = decimal.Parse((string)item["duration"], System.Globalization.CultureInfo.InvariantCulture);
                    _totals[workOrderId] = (_totals.TryGetValue(workOrderId, out decimal total) ? total : 0) + duration;
                    Console.WriteLine(item.ToString(Formatting.None) + " total " + _totals[workOrderId]);
                    responseData = new JObject { ["result"] = "0", ["message"] = "Tempo registado" };
                }
                answer.Add(new JObject
                {
                    ["workOrderId"] = item["workOrderId"],
                    ["date"] = item["date"],
                    ["duration"] = item["duration"],
                    ["employeeCode"] = item["employeeCode"],
                    ["responseData"] = responseData,
                });
            }
            return answer.ToString(Formatting.None);
        }
    }
}

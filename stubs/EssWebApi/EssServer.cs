// Stand-in for the employee self-service Web API, which cannot be had here. It checks the HTTP Basic
// credentials and the ApiKey header it was started with (401 otherwise), keeps what it is sent in
// memory, answers from that store, holds the portal's leave applications loaded from a JSON file,
// prints one line for each request (route, status, item ids), and answers 500 when its own handling
// throws. Failed posts answer with a JSON array of error strings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WebApiViewModels.PayrollViewModels;
using WebApiViewModels.Utils;
using WebApiViewModels.ViewModels;

namespace EssWebApi
{
    public class EssServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _authorization;
        private readonly string _apiKey;

        public readonly Dictionary<string, LookupView> Lookups = new Dictionary<string, LookupView>();
        public readonly Dictionary<string, LeaveReasonView> LeaveReasons = new Dictionary<string, LeaveReasonView>();
        public readonly Dictionary<string, PublicHolidayView> Holidays = new Dictionary<string, PublicHolidayView>();
        public readonly Dictionary<string, WorkPatternView> WorkPatterns = new Dictionary<string, WorkPatternView>();
        public readonly Dictionary<string, EmployeeView> Employees = new Dictionary<string, EmployeeView>();
        public readonly Dictionary<string, EmployeeWorkPatternView> EmployeeWorkPatterns =
            new Dictionary<string, EmployeeWorkPatternView>();
        public readonly Dictionary<string, EmployeeLeaveForecastView> LeaveBalances =
            new Dictionary<string, EmployeeLeaveForecastView>();
        public readonly Dictionary<string, PayAdvicePDFView> Payslips = new Dictionary<string, PayAdvicePDFView>();
        public readonly List<PortalLeaveApplication> LeaveApplications = new List<PortalLeaveApplication>();

        public EssServer(string prefix, string user, string password, string apiKey, string leaveFile)
        {
            _listener.Prefixes.Add(prefix);
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            _apiKey = apiKey;
            if (leaveFile != null)
            {
                LeaveApplications.AddRange(
                    JsonConvert.DeserializeObject<List<PortalLeaveApplication>>(File.ReadAllText(leaveFile)));
            }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    Serve(_listener.GetContext());
                }
            });
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var route = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/');
            var ids = new List<string>();
            int status;
            object answer;
            try
            {
                if (request.Headers["Authorization"] != _authorization || request.Headers["ApiKey"] != _apiKey)
                {
                    status = 401;
                    answer = new[] { "Unauthorized" };
                }
                else
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    status = Handle(route, request.QueryString, body, ids, out answer);
                }
            }
            catch (Exception e)
            {
                status = 500;
                answer = new[] { e.Message };
            }
            Console.WriteLine("{0} {1} [{2}]", route, status, string.Join(", ", ids));
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Answers one authorised request: sets the answer and the ids of the items it names, and
        /// returns the status.
        /// </summary>
        private int Handle(string route, System.Collections.Specialized.NameValueCollection query, string body,
            List<string> ids, out object answer)
        {
            var errors = new List<string>();
            answer = errors;
            switch (route)
            {
                case "GET /api/connect":
                    answer = "Connected";
                    return 200;
                case "POST /api/lookups":
                    return Keep(body, Lookups, x => x.Type + ":" + x.Code,
                        x => string.IsNullOrEmpty(x.Code) ? "Code table item of type " + x.Type + " has no code" : null,
                        ids, errors);
                case "POST /api/leavereasons":
                    return Keep(body, LeaveReasons, x => x.LeaveType + ":" + x.LeaveReasonCode,
                        x => string.IsNullOrEmpty(x.LeaveReasonCode) ? "Leave reason of type " + x.LeaveType + " has no code" : null,
                        ids, errors);
                case "POST /api/publicholidays":
                    return Keep(body, Holidays, x => x.Location + ":" + x.PublicHolidayDate.ToString("yyyy-MM-dd"),
                        x => null, ids, errors);
                case "POST /api/workpatterns":
                    return Keep(body, WorkPatterns, x => x.PayrollReferenceId, x => null, ids, errors);
                case "POST /api/employees":
                    var response = new EmployeeResponseView();
                    foreach (var employee in JsonConvert.DeserializeObject<List<EmployeeView>>(body))
                    {
                        var result = new EmployeeResultView { IdEmployee = employee.IdEmployee };
                        if (string.IsNullOrEmpty(employee.EmpCode) || string.IsNullOrEmpty(employee.EmployeeName))
                        {
                            result.Errors.Add("Employee " + employee.IdEmployee + " needs an EmpCode and a name");
                        }
                        else
                        {
                            Employees[employee.IdEmployee.ToString()] = employee;
                        }
                        response.Employees.Add(result);
                        ids.Add(employee.IdEmployee.ToString());
                    }
                    answer = response;
                    return 200;
                case "POST /api/employeeworkpatterns":
                    return Keep(body, EmployeeWorkPatterns, x => x.EmployeeCode,
                        x => UnknownEmployee(x.EmployeeCode), ids, errors);
                case "POST /api/leavebalances":
                    return Keep(body, LeaveBalances, x => x.EmpCode + ":" + x.LeaveCode, x => UnknownEmployee(x.EmpCode),
                        ids, errors);
                case "POST /api/payadvicepdf":
                    return Keep("[" + body + "]", Payslips, x => x.idPayAdvicePDF.ToString(),
                        x => x.PayAdvicePDF == null || x.PayAdvicePDF.Length == 0
                            ? "Payslip " + x.idPayAdvicePDF + " has no PDF"
                            : UnknownEmployee(x.EmpCode), ids, errors);
                case "GET /api/leaveapplications":
                    var pending = LeaveApplications.Where(x => x.Status == query["status"]).ToList();
                    ids.AddRange(pending.Select(x => x.LeaveApplicationId.ToString()));
                    answer = pending;
                    return 200;
                case "POST /api/leaveapplications/status":
                    var update = JsonConvert.DeserializeObject<LeaveApplicationStatusUpdateView>(body);
                    var application = LeaveApplications.FirstOrDefault(x => x.LeaveApplicationId == update.LeaveApplicationId);
                    ids.Add(update.LeaveApplicationId + " " + update.ChangeStatus);
                    if (application == null)
                    {
                        errors.Add("Leave application " + update.LeaveApplicationId + " not found");
                        return 404;
                    }
                    if (!Enum.GetNames(typeof(EmployeeEnums.EChangeStatus)).Contains(update.ChangeStatus))
                    {
                        errors.Add("Unknown status " + update.ChangeStatus);
                        return 400;
                    }
                    application.Status = update.ChangeStatus;
                    return 200;
                default:
                    errors.Add("No route " + route);
                    return 404;
            }
        }

        private string UnknownEmployee(string code)
        {
            return Employees.ContainsKey(code) ? null : "Employee " + code + " is not held by the portal";
        }

        /// <summary>
        /// Keeps each posted item under its key, replacing one of the same key; an item that error
        /// names a fault of is not kept, and its error is answered with 400.
        /// </summary>
        private static int Keep<T>(string body, Dictionary<string, T> store, Func<T, string> key, Func<T, string> error,
            List<string> ids, List<string> errors)
        {
            foreach (var item in JsonConvert.DeserializeObject<List<T>>(body))
            {
                var message = error(item);
                if (message != null)
                {
                    errors.Add(message);
                    continue;
                }
                store[key(item)] = item;
                ids.Add(key(item));
            }
            return errors.Count == 0 ? 200 : 400;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// A leave application as the portal holds it, with its status (an EChangeStatus name).
    /// </summary>
    public class PortalLeaveApplication : LeaveApplicationView
    {
        public string Status { get; set; }
    }
}

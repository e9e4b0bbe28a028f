/*
 * Wraps one HttpClient, set up once with a base address, Basic credentials and an ApiKey header.
 * Every request goes through Send, which blocks on the task and reports failures through
 * OnLogError. Each Post method serialises its list or view as JSON to a fixed route relative to
 * the base address. Some return the raw HttpResponseMessage; others wrap it in WebApiResponse,
 * which parses the error array of a failed post.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using WebApiViewModels.PayrollViewModels;
using WebApiViewModels.ViewModels;

namespace WebAPIConnectLib
{
    /// <summary>
    /// The client of the employee self-service Web API: one HttpClient with HTTP Basic authentication
    /// and the header ApiKey, JSON through Json.NET. The error text of every call that fails is raised
    /// through OnLogError.
    /// </summary>
    public class WebApiConnect
    {
        private readonly HttpClient _client;

        public event Action<string> OnLogError;

        public WebApiConnect(string user, string password, string apiKey, string url)
        {
            _client = new HttpClient { BaseAddress = new Uri(url) };
            // The Basic value is the base64 of the UTF-8 bytes of "user:password", as HTTP Basic
            // authentication defines.
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            _client.DefaultRequestHeaders.Add("ApiKey", apiKey);
        }

        /// <summary>
        /// Waits for the call; a non-success answer or an exception raises OnLogError, and the
        /// exception goes on to the caller.
        /// </summary>
        private HttpResponseMessage Send(string route, Func<Task<HttpResponseMessage>> call)
        {
            try
            {
                // .Result blocks the calling thread until the response arrives. A failure surfaces
                // wrapped in AggregateException, so the catch logs GetBaseException's message
                // instead of the wrapper's.
                var response = call().Result;
                if (!response.IsSuccessStatusCode)
                {
                    // A non-success status is logged with its code, reason and body but still
                    // returned, so callers must check the status themselves.
                    OnLogError?.Invoke(route + ": " + (int)response.StatusCode + " " + response.ReasonPhrase + " " +
                        response.Content.ReadAsStringAsync().Result);
                }
                return response;
            }
            catch (Exception e)
            {
                OnLogError?.Invoke(route + ": " + e.GetBaseException().Message);
                throw;
            }
        }

        private HttpResponseMessage Post<T>(string route, T value)
        {
            return Send(route, () => _client.PostAsJsonAsync(route, value));
        }

        public HttpStatusCode GetConnectApi()
        {
            // Any status is returned, including non-2xx ones; only a transport failure throws out
            // of here.
            return Send("api/connect", () => _client.GetAsync("api/connect")).StatusCode;
        }

        public WebApiResponse PostLookupViewListHttpResponse(List<LookupView> list)
        {
            return new WebApiResponse(Post("api/lookups", list));
        }

        public WebApiResponse PostLeaveReasonViewListHttpResponse(List<LeaveReasonView> list)
        {
            return new WebApiResponse(Post("api/leavereasons", list));
        }

        public HttpResponseMessage PostEmployeeWorkdaysHttpResponse(List<PublicHolidayView> list)
        {
            return Post("api/publicholidays", list);
        }

        public HttpResponseMessage PostWorkPatternHttpResponse(List<WorkPatternView> list)
        {
            return Post("api/workpatterns", list);
        }

        public HttpResponseMessage PostEmployeeListHttpResponse(List<EmployeeView> list)
        {
            return Post("api/employees", list);
        }

        public HttpResponseMessage PostEmployeeWorkPatternHttpResponse(List<EmployeeWorkPatternView> list)
        {
            return Post("api/employeeworkpatterns", list);
        }

        public WebApiResponse PostEmpLeaveBalancesListHttpResponse(List<EmployeeLeaveForecastView> list)
        {
            return new WebApiResponse(Post("api/leavebalances", list));
        }

        public WebApiResponse PostPayAdvicePdfwHttpResponse(PayAdvicePDFView view)
        {
            return new WebApiResponse(Post("api/payadvicepdf", view));
        }

        /// <summary>
        /// The portal's leave applications of that status; null when the call fails.
        /// </summary>
        public List<LeaveApplicationView> GetLeaveApplicationByStatus(string status)
        {
            var route = "api/leaveapplications?status=" + Uri.EscapeDataString(status);
            var response = Send(route, () => _client.GetAsync(route));
            // The body is deserialised only on success. Otherwise null comes back, and Send has
            // already logged the error.
            return response.IsSuccessStatusCode
                ? response.Content.ReadAsAsync<List<LeaveApplicationView>>().Result
                : null;
        }

        public WebApiResponse PostLeaveApplicationStatusUpdate(LeaveApplicationStatusUpdateView view)
        {
            return new WebApiResponse(Post("api/leaveapplications/status", view));
        }
    }
}

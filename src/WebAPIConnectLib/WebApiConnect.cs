using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using WebApiViewModels.PayrollViewModels;
using WebApiViewModels.ViewModels;

namespace WebAPIConnectLib
{
    public class WebApiConnect
    {
        private readonly HttpClient _client;

        public event Action<string> OnLogError;

        public WebApiConnect(string user, string password, string apiKey, string url)
        {
            _client = new HttpClient { BaseAddress = new Uri(url) };
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            _client.DefaultRequestHeaders.Add("ApiKey", apiKey);
        }

        public HttpStatusCode GetConnectApi()
        {
            throw new NotImplementedException("issue 4");
        }

        public WebApiResponse PostLookupViewListHttpResponse(List<LookupView> list)
        {
            throw new NotImplementedException("issue 5");
        }

        public WebApiResponse PostLeaveReasonViewListHttpResponse(List<LeaveReasonView> list)
        {
            throw new NotImplementedException("issue 5");
        }

        public HttpResponseMessage PostEmployeeWorkdaysHttpResponse(List<PublicHolidayView> list)
        {
            throw new NotImplementedException("issue 6");
        }

        public HttpResponseMessage PostWorkPatternHttpResponse(List<WorkPatternView> list)
        {
            throw new NotImplementedException("issue 6");
        }

        public HttpResponseMessage PostEmployeeListHttpResponse(List<EmployeeView> list)
        {
            throw new NotImplementedException("issue 7");
        }

        public HttpResponseMessage PostEmployeeWorkPatternHttpResponse(List<EmployeeWorkPatternView> list)
        {
            throw new NotImplementedException("issue 7");
        }

        public WebApiResponse PostEmpLeaveBalancesListHttpResponse(List<EmployeeLeaveForecastView> list)
        {
            throw new NotImplementedException("issue 8");
        }

        public WebApiResponse PostPayAdvicePdfwHttpResponse(PayAdvicePDFView view)
        {
            throw new NotImplementedException("issue 9");
        }

        public List<LeaveApplicationView> GetLeaveApplicationByStatus(string status)
        {
            throw new NotImplementedException("issue 10");
        }

        public WebApiResponse PostLeaveApplicationStatusUpdate(LeaveApplicationStatusUpdateView view)
        {
            throw new NotImplementedException("issue 10");
        }
    }
}

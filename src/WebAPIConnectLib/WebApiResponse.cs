using System;
using System.Net;
using System.Net.Http;

namespace WebAPIConnectLib
{
    public class WebApiResponse
    {
        public WebApiResponse(HttpResponseMessage response)
        {
            throw new NotImplementedException("issue 4");
        }

        public string ErrorMessages { get; }
        public int ErrorCount { get; }

        public bool IsSuccessStatusCode()
        {
            throw new NotImplementedException("issue 4");
        }

        public HttpStatusCode StatusCode()
        {
            throw new NotImplementedException("issue 4");
        }
    }
}

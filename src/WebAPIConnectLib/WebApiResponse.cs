using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;

namespace WebAPIConnectLib
{
    /// <summary>
    /// The answer to a post. A failed post answers with a JSON array of error strings, which are read
    /// into ErrorMessages (one a line) and ErrorCount.
    /// </summary>
    public class WebApiResponse
    {
        private readonly HttpResponseMessage _response;

        public WebApiResponse(HttpResponseMessage response)
        {
            _response = response;
            ErrorMessages = string.Empty;
            if (!response.IsSuccessStatusCode)
            {
                try
                {
                    var errors = JsonConvert.DeserializeObject<List<string>>(response.Content.ReadAsStringAsync().Result);
                    if (errors != null)
                    {
                        ErrorMessages = string.Join("\n", errors);
                        ErrorCount = errors.Count;
                    }
                }
                catch (JsonException)
                {
                }
            }
        }

        public string ErrorMessages { get; }
        public int ErrorCount { get; }

        public bool IsSuccessStatusCode()
        {
            return _response.IsSuccessStatusCode;
        }

        public HttpStatusCode StatusCode()
        {
            return _response.StatusCode;
        }
    }
}

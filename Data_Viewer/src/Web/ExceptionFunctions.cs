/*
 * Defines the exception report record that is sent to the server and posts it as JSON.
 * PostException sets up the caller's HttpClient, forces TLS 1.2, opens the endpoint with a
 * WebClient, and then awaits the POST. It returns true only for a success status; failures are
 * logged and reported as false rather than thrown.
 */
using Data_Viewer.Web;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Data_Viewer.Web
{
    /// <summary>
    /// This class has the same simple name as System.Exception, which is why catch clauses in this
    /// namespace spell out System.Exception in full.
    /// </summary>
    public class Exception
    {
        public int ExceptionId { get; set; }
        public DateTime Date { get; set; }
        public string User { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string Version { get; set; }
        public string Country { get; set; }
        public string IP { get; set; }
    }
    class ExceptionFunctions
    {
        private const string url = "https://www.lanririo.net/api/Exceptions";
        /// <summary>
        /// Sets BaseAddress on the passed client, so that client must be new or unused, because
        /// HttpClient rejects the change after its first request.
        /// </summary>
        public static async Task<bool> PostException(HttpClient client, Exception exception)
        {
            client.BaseAddress = new Uri(url);

            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            try
            {
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    using (var sr = wc.OpenRead(url))
                    {
                        HttpResponseMessage response = await client.PostAsync<Exception>(client.BaseAddress, exception, new System.Net.Http.Formatting.JsonMediaTypeFormatter());
                        if (!response.IsSuccessStatusCode)
                        {
                            App.WriteToLog(((int)response.StatusCode).ToString() + response.ReasonPhrase);
                            return false;
                        }
                        return true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                App.WriteToLog("Cannot connect to server to post exception. " + ex.Message + ex.StackTrace);
                return false;
            }

        }
    }
}

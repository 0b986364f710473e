/*
 * Holds a user feedback record and posts it as JSON to a web API. PostFeedback sets the supplied
 * HttpClient's base address and JSON Accept header, forces TLS 1.2, opens the endpoint with a
 * WebClient, and then awaits the POST. It returns true for a success status and false after
 * logging a failure status or any exception.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Data_Viewer.Web
{
    /// <summary>
    /// The JSON formatter serializes this record by property name, so renaming a property changes
    /// the field the server receives.
    /// </summary>
    class Feedback
    {
        public int FeedbackId { get; set; }
        public DateTime Date { get; set; }
        public string User { get; set; }
        public string UserMessage { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Files { get; set; }
        public string Message { get; set; }
        public string Stacktrace { get; set; }
    }
    class FeedbackFunctions
    {
        private const string url = "https://www.lanririo.net/api/Feedbacks";
        /// <summary>
        /// The POST itself is awaited, but the WebClient open before it blocks the calling thread,
        /// and the passed client must not have sent a request yet.
        /// </summary>
        public static async Task<bool> PostFeedback(HttpClient client, Feedback feedback)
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
                        HttpResponseMessage response = await client.PostAsync<Feedback>(client.BaseAddress, feedback, new System.Net.Http.Formatting.JsonMediaTypeFormatter());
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
                App.WriteToLog("Cannot connect to server to post feedback. " + ex.Message + ex.StackTrace);
                return false;
            }

        }
    }
}

/*
 * Holds a support ticket record and posts it as JSON to a web API. PostTicket prepares the
 * caller's HttpClient, forces TLS 1.2, opens the endpoint with a WebClient, and then awaits the
 * POST. It returns true on a success status and false after logging a failure status or an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Data_Viewer.Web
{
    public class Ticket
    {
        public int TicketId { get; set; }
        public string RequestType { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public DateTime ReportDate { get; set; }
        /// <summary>
        /// Nullable, so an open ticket can have no close date, and it is then sent as null.
        /// </summary>
        public DateTime? CloseDate { get; set; }
        public string Status { get; set; }
        public string Technician { get; set; }

        /// <summary>
        /// Serialized together with the ticket, so each Comment's properties become nested JSON
        /// objects, and a null list is sent as null.
        /// </summary>
        public List<Comment> Comments { get; set; }
        public string Files { get; set; }
        public string UserName { get; set; }
    }
    public class TicketFunctions
    {
        private const string url = "https://www.lanririo.net/api/Tickets";
        /// <summary>
        /// Changes the passed client's BaseAddress and headers, so use a client that has not sent a
        /// request yet.
        /// </summary>
        public static async Task<bool> PostTicket(HttpClient client, Ticket ticket)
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
                        HttpResponseMessage response = await client.PostAsync<Ticket>(client.BaseAddress, ticket, new System.Net.Http.Formatting.JsonMediaTypeFormatter());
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
                App.WriteToLog("Cannot connect to server to post ticket. " + ex.Message + ex.StackTrace);
                return false;
            }

        }
    }
}

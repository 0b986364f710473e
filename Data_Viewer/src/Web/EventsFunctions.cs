/*
 * Reads and reports usage telemetry through web API endpoints and looks up the machine's public IP
 * and its country. The get, post and put methods share one pattern: set the caller's HttpClient
 * base address and JSON Accept header, force TLS 1.2, open the endpoint with a WebClient, then
 * send the JSON request and wait on its result. Failure statuses and exceptions are written to the
 * app log and never thrown. GetPublicIP tries a list of IP echo services in order and stops at the
 * first reply that parses, and GetCountryByIP asks a geolocation service for the country name,
 * returning error text instead when the lookup fails.
 */
using Data_Viewer.Properties;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
namespace Data_Viewer.Web
{
    public class EventsFunctions
    {
        private const string useeventsurl = "https://www.lanririo.net/api/UseEvents";
        private const string installationeventsurl = "https://www.lanririo.net/api/InstallationEvents";
        /// <summary>
        /// Returns null, not an empty sequence, when the status is not a success or any exception
        /// is caught, so callers must check for null.
        /// </summary>
        public static async Task<IEnumerable<UseEvent>> GetUseEventsAsync(HttpClient client)
        {
            IEnumerable<UseEvent> useEvents = null;
            // Changes the caller's client, so each call needs a client that has not yet sent a
            // request; HttpClient rejects BaseAddress changes after its first request.
            client.BaseAddress = new Uri(useeventsurl);

            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            try
            {
                using (WebClient wc = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // If this open fails, the exception lands in the catch below before any GET is
                    // sent.
                    using (var sr = wc.OpenRead(useeventsurl))
                    {
                        // List data response.
                        HttpResponseMessage response = client.GetAsync(client.BaseAddress).Result;  // Blocking call!
                        if (response.IsSuccessStatusCode)
                        {

                            // Deserialized by the JSON formatter from System.Net.Http.Formatting
                            // and returned in the order the server sent.
                            IEnumerable<UseEvent> useevents = response.Content.ReadAsAsync<IEnumerable<UseEvent>>().Result;
                            useEvents = useevents;
                        }
                        else
                        {
                            App.WriteToLog(((int)response.StatusCode).ToString() + response.ReasonPhrase);
                        }

                    }

                }
            }
            catch (System.Exception ex)
            {
                App.WriteToLog("Cannot connect to server to download use events" + ex.Message + ex.StackTrace);
            }
            return useEvents;
        }

        /// <summary>
        /// Sends the event as a JSON body with POST. The outcome is only logged, so the caller gets
        /// no signal of success or failure.
        /// </summary>
        public static void PostUseEvent(HttpClient client, UseEvent useevent)
        {
            client.BaseAddress = new Uri(useeventsurl);

            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            try
            {
                using (WebClient wc = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    using (var sr = wc.OpenRead(useeventsurl))
                    {
                        HttpResponseMessage response = client.PostAsync<UseEvent>(client.BaseAddress, useevent, new System.Net.Http.Formatting.JsonMediaTypeFormatter()).Result;  // Blocking call!
                        if (!response.IsSuccessStatusCode)
                        {
                            App.WriteToLog(((int)response.StatusCode).ToString() + response.ReasonPhrase);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                App.WriteToLog("Cannot connect to server to post use event. " + ex.Message + ex.StackTrace);
            }

        }

        /// <summary>
        /// Works like PostUseEvent but sends PUT to the same collection address, with the event in
        /// the body and no Id in the URL.
        /// </summary>
        public static void PutUseEvent(HttpClient client, UseEvent useevent)
        {
            client.BaseAddress = new Uri(useeventsurl);

            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            try
            {
                using (WebClient wc = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    using (var sr = wc.OpenRead(useeventsurl))
                    {
                        HttpResponseMessage response = client.PutAsync<UseEvent>(client.BaseAddress, useevent, new System.Net.Http.Formatting.JsonMediaTypeFormatter()).Result;  // Blocking call!
                        if (!response.IsSuccessStatusCode)
                        {
                            App.WriteToLog(((int)response.StatusCode).ToString() + response.ReasonPhrase);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                App.WriteToLog("Cannot connect to server to put use event. " + ex.Message + ex.StackTrace);
            }

        }

        /// <summary>
        /// Posts an installation event to its own endpoint, using the same steps and logging as
        /// PostUseEvent.
        /// </summary>
        public static void PostInstallationEvent(HttpClient client, InstallationEvent installevent)
        {
            client.BaseAddress = new Uri(installationeventsurl);

            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            try
            {
                using (WebClient wc = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    using (var sr = wc.OpenRead(installationeventsurl))
                    {
                        HttpResponseMessage response = client.PostAsync<InstallationEvent>(client.BaseAddress, installevent, new System.Net.Http.Formatting.JsonMediaTypeFormatter()).Result;  // Blocking call!
                        if (!response.IsSuccessStatusCode)
                        {
                            App.WriteToLog(((int)response.StatusCode).ToString() + response.ReasonPhrase);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                App.WriteToLog("Cannot connect to server to post install event. " + ex.Message + ex.StackTrace);
            }

        }

        /// <summary>
        /// Tries each service once, in list order. A download error or a reply that IPAddress.Parse
        /// rejects moves on to the next service, and the first success breaks out; if every service
        /// fails the result is null.
        /// </summary>
        public static IPAddress GetPublicIP()
        {
            string[] serviceUrls =
            {
                      "https://icanhazip.com/",
                      "https://api.ipify.org/",
                      "http://checkip.amazonaws.com/",
                      "https://wtfismyip.com/text",
                      "https://ipinfo.io/ip"
                  };
            IPAddress myIP = null;
            foreach (var s in serviceUrls)
            {
                WebClient wc = new WebClient();
                try
                {
                    // Trim removes surrounding whitespace such as a trailing newline, which
                    // IPAddress.Parse does not accept.
                    myIP = IPAddress.Parse(wc.DownloadString(s).Trim());

                }
                catch
                {
                    continue;
                }
                break;
            }
            return myIP;
        }
        /// <summary>
        /// Returns the countryName field of the JSON reply. On any failure it returns text that
        /// begins with Cannot get country followed by the exception message, so it still yields a
        /// string.
        /// </summary>
        public static string GetCountryByIP(string myIP)
        {
            string country;
            var apiKey = "YOUR_IPINFODB_API_KEY";
            var url = "http://api.ipinfodb.com/v3/ip-city/?ip=" + myIP + "&key=" + apiKey + "&format=json";
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "GET";
            HttpWebResponse httpWebResponse;
            JavaScriptSerializer js = new JavaScriptSerializer();
            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                var streamReader = new System.IO.StreamReader(httpWebResponse.GetResponseStream());
                var result = streamReader.ReadToEnd();
                // JavaScriptSerializer turns a JSON object into a dictionary, so the field is read
                // by key. A missing key, or a value that is not a string, throws and falls into
                // the catch.
                var details = js.Deserialize<dynamic>(result);
                country = details["countryName"];
            }
            catch (System.Exception ex)
            {
                country = "Cannot get country" + ex.Message;
            }
            return country;
        }
    }
}

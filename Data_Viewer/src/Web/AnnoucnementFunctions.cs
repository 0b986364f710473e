/*
 * Fetches the latest announcement from a web API and uses a small XML file in the user's roaming
 * application data folder to decide whether to show it in an announcement window.
 * GetAnnouncementAsync configures the supplied HttpClient, downloads the list as JSON and keeps
 * its last entry. Both ShowAnnouncement overloads wait on that fetch, add the announcement's Id to
 * the XML file if it is new, then reload the file to find that Id's entry. The parameterless
 * overload shows the window only inside the announcement's start and end dates, only if the
 * entry's Disable flag is false, and not again on a day it already showed. The overload with a
 * bool shows it whenever the entry is found. Showing means downloading the HTML that the Message
 * field points at.
 */
using Data_Viewer.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml;

namespace Data_Viewer.Web
{
    public static class AnnoucnementFunctions
    {
        /// <summary>
        /// This endpoint serves as the HttpClient base address and as the target of the WebClient
        /// open that comes before the GET.
        /// </summary>
        private const string url = "https://www.lanririo.net/api/Announcements";
        /// <summary>
        /// Sets BaseAddress and the Accept header on the caller's client, so that client must not
        /// have sent a request yet, because HttpClient rejects BaseAddress changes after its first
        /// request. Every call inside is waited on with .Result, so the method runs to completion
        /// synchronously.
        /// </summary>
        public static async Task<Announcement> GetAnnouncementAsync(HttpClient client)
        {
            // Stays null on a failure status, on any caught exception and on an empty list, and
            // callers treat null as nothing to show.
            Announcement lastAnnouncement = null;
            client.BaseAddress = new Uri(url);

            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            try
            {
                using (WebClient wc = new WebClient())
                {
                    // Forces TLS 1.2 process-wide before the HTTPS calls, which affects every
                    // later ServicePointManager connection in the app as well.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // If this open fails, the exception skips the GET entirely, is logged in the
                    // catch below, and the result stays null.
                    using (var sr = wc.OpenRead(url))
                    {
                        // List data response.
                        HttpResponseMessage response = client.GetAsync(client.BaseAddress).Result;  // Blocking call!
                        if (response.IsSuccessStatusCode)
                        {
                            // Parse the response body.
                            var dataObjects = response.Content.ReadAsAsync<IEnumerable<Announcement>>().Result;  //Make sure to add a reference to System.Net.Http.Formatting.dll
                            // Takes the final element in server order. For example, a list with
                            // Ids 3, 7 and 5 yields 5, and an empty list yields null.
                            lastAnnouncement = dataObjects.LastOrDefault();
                        }
                        else
                        {
                            // The log text is the numeric code followed directly by the reason
                            // phrase, so 404 with Not Found is logged as 404Not Found.
                            App.WriteToLog(((int)response.StatusCode).ToString() + response.ReasonPhrase);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Network, TLS and JSON errors all end here, including those wrapped in an
                // AggregateException by .Result, so the method returns null instead of throwing.
                App.WriteToLog("Cannot connect to server to download announcements" + ex.Message);
            }
            return lastAnnouncement;
        }
        /// <summary>
        /// Blocks the calling thread until the fetch finishes, then updates the XML file and shows
        /// the announcement only when its dates, its flag and the last-shown day all allow it.
        /// </summary>
        public static void ShowAnnouncement()
        {
            // A fresh client for each call, because GetAnnouncementAsync sets BaseAddress on
            // whatever client it is given.
            HttpClient httpClient = new HttpClient();
            Announcement announcement = GetAnnouncementAsync(httpClient).GetAwaiter().GetResult();
            if (announcement != null)
            {
                // The file holds a RootNode with one LastLaunched date string and an Announcements
                // list of Announcement elements, each holding an Id and a Disable text of true or
                // false.
                string filepath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia\announcements.xml";
                XmlDocument doc = new XmlDocument();
                XmlNode rootNode = doc.CreateElement("RootNode");
                XmlNode lastLaunchedNode = doc.CreateElement("LastLaunched");
                XmlNode announcementsNode = doc.CreateElement("Announcements");
                XmlNode announcementNode = doc.CreateElement("Announcement");
                XmlNode announcementIdNode = doc.CreateElement("Id");
                XmlNode announcementDisableNode = doc.CreateElement("Disable");
                // On first run the whole file is built: LastLaunched is set to DateTime.MinValue
                // so the day check below passes the first time, and one entry for this Id is added
                // with Disable false.
                if (!System.IO.File.Exists(filepath))
                {
                    doc.AppendChild(rootNode);

                    lastLaunchedNode = doc.CreateElement("LastLaunched");
                    // Written in the current culture's format, which DateTime.Parse later reads
                    // back under the same culture.
                    lastLaunchedNode.InnerText = DateTime.MinValue.ToString();
                    rootNode.AppendChild(lastLaunchedNode);

                    rootNode.AppendChild(announcementsNode);

                    announcementNode = doc.CreateElement("Announcement");
                    announcementsNode.AppendChild(announcementNode);

                    announcementIdNode = doc.CreateElement("Id");
                    announcementIdNode.InnerText = announcement.Id.ToString();
                    announcementNode.AppendChild(announcementIdNode);

                    announcementDisableNode = doc.CreateElement("Disable");
                    announcementDisableNode.InnerText = "false";
                    announcementNode.AppendChild(announcementDisableNode);
                    // The folder has to exist first, because XmlDocument.Save does not create
                    // missing directories.
                    if (!System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia"))
                        System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia");
                    doc.Save(filepath);

                }
                else if (System.IO.File.Exists(filepath))
                {
                    // Scans every stored entry's Id. The inner break only leaves the child loop,
                    // so the outer loop keeps going, which does not change the result.
                    bool announcementIsKnown = false;
                    doc.Load(filepath);
                    XmlNodeList announcements = doc.SelectNodes("//RootNode/Announcements/Announcement");
                    foreach (XmlNode n in announcements)
                    {
                        foreach (XmlNode c in n)
                        {
                            if (c.Name == "Id")
                            {
                                // Int32.Parse throws on a non-numeric Id, and that exception
                                // leaves ShowAnnouncement because this part has no try block.
                                if (Int32.Parse(c.InnerText) == announcement.Id)
                                {
                                    announcementIsKnown = true;
                                    break;
                                }
                            }
                        }
                    }
                    // An Id not seen before gets a new entry with Disable false, so a new
                    // announcement can be shown even if earlier ones were disabled.
                    if (!announcementIsKnown)
                    {
                        announcementNode = doc.CreateElement("Announcement");
                        announcementsNode.AppendChild(announcementNode);

                        announcementIdNode = doc.CreateElement("Id");
                        announcementIdNode.InnerText = announcement.Id.ToString();
                        announcementNode.AppendChild(announcementIdNode);

                        announcementDisableNode = doc.CreateElement("Disable");
                        announcementDisableNode.InnerText = "false";
                        announcementNode.AppendChild(announcementDisableNode);
                        // The new entry ends up under the loaded file's Announcements element, and
                        // the file is saved with it.
                        doc.DocumentElement.SelectSingleNode("//RootNode/Announcements").AppendChild(announcementNode);
                        doc.Save(filepath);
                    }
                }
                // Reloading from disk lets both branches continue from the same saved state.
                doc.Load(filepath);
                XmlNodeList announcementsLoaded = doc.SelectNodes("//RootNode/Announcements/Announcement");
                foreach (XmlNode announcementLoaded in announcementsLoaded)
                {
                    // An entry that lacks a child keeps these defaults: Id 0 and Disable false.
                    int id = 0;
                    bool disabled = false;
                    foreach (XmlNode child in announcementLoaded)
                    {
                        if (child.Name == "Id")
                            id = Int32.Parse(child.InnerText);
                        if (child.Name == "Disable")
                            disabled = Boolean.Parse(child.InnerText);
                    }

                    // Only the entry that matches the fetched Id and is not disabled moves on to
                    // the date checks.
                    if (announcement.Id == id && !disabled)
                    {
                        lastLaunchedNode = doc.DocumentElement.SelectSingleNode("//RootNode/LastLaunched");
                        DateTime lastLaunched = DateTime.Parse(lastLaunchedNode.InnerText);
                        // All three conditions must hold: now is strictly after StartDate, now is
                        // strictly before EndDate, and LastLaunched falls on a different day than
                        // today. For example, after a showing at 09:00, LastLaunched becomes
                        // today, so a launch at 17:00 the same day is skipped; the next day it
                        // shows again.
                        if (DateTime.Now > announcement.StartDate && DateTime.Now < announcement.EndDate && lastLaunched.Date != DateTime.Today)
                        {
                            // LastLaunched is saved before the download and the window, so a
                            // failure below still counts as shown for today.
                            lastLaunchedNode.InnerText = DateTime.Now.ToString();
                            doc.Save(filepath);
                            try
                            {

                                // Message holds a link. Its content is downloaded as a string and
                                // passed to the window as HTML, and any error from either step is
                                // shown in a message box rather than thrown.
                                string html_content = GetHTMLFromLink(announcement.Message);
                                Views.Windows.AnnouncementWindow.Show(announcement.Id, announcement.Title, html_content);
                            }
                            catch (System.Exception ex)
                            {
                                System.Windows.MessageBox.Show(ex.Message);
                            }
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Keeps the XML file up to date in the same way as ShowAnnouncement(), but once the entry
        /// for the fetched Id is found it shows the announcement without checking the Disable flag,
        /// the date window or the last-shown day.
        /// </summary>
        public static void ShowAnnouncement(bool AlwaysLoad)
        {
            HttpClient httpClient = new HttpClient();
            Announcement announcement = GetAnnouncementAsync(httpClient).GetAwaiter().GetResult();
            if (announcement != null)
            {

                string filepath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia\announcements.xml";

                XmlDocument doc = new XmlDocument();

                XmlNode rootNode = doc.CreateElement("RootNode");

                XmlNode lastLaunchedNode = doc.CreateElement("LastLaunched");

                XmlNode announcementsNode = doc.CreateElement("Announcements");

                XmlNode announcementNode = doc.CreateElement("Announcement");

                XmlNode announcementIdNode = doc.CreateElement("Id");


                XmlNode announcementDisableNode = doc.CreateElement("Disable");

                if (!System.IO.File.Exists(filepath))
                {
                    doc.AppendChild(rootNode);

                    lastLaunchedNode = doc.CreateElement("LastLaunched");
                    lastLaunchedNode.InnerText = DateTime.MinValue.ToString();
                    rootNode.AppendChild(lastLaunchedNode);

                    rootNode.AppendChild(announcementsNode);

                    announcementNode = doc.CreateElement("Announcement");
                    announcementsNode.AppendChild(announcementNode);

                    announcementIdNode = doc.CreateElement("Id");
                    announcementIdNode.InnerText = announcement.Id.ToString();
                    announcementNode.AppendChild(announcementIdNode);

                    announcementDisableNode = doc.CreateElement("Disable");
                    announcementDisableNode.InnerText = "false";
                    announcementNode.AppendChild(announcementDisableNode);
                    if (!System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia"))
                        System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MidaLia");
                    doc.Save(filepath);

                }
                else if (System.IO.File.Exists(filepath))
                {
                    bool announcementIsKnown = false;
                    doc.Load(filepath);
                    XmlNodeList announcements = doc.SelectNodes("//RootNode/Announcements/Announcement");
                    foreach (XmlNode n in announcements)
                    {
                        foreach (XmlNode c in n)
                        {
                            if (c.Name == "Id")
                            {
                                if (Int32.Parse(c.InnerText) == announcement.Id)
                                {
                                    announcementIsKnown = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (!announcementIsKnown)
                    {
                        announcementNode = doc.CreateElement("Announcement");
                        announcementsNode.AppendChild(announcementNode);

                        announcementIdNode = doc.CreateElement("Id");
                        announcementIdNode.InnerText = announcement.Id.ToString();
                        announcementNode.AppendChild(announcementIdNode);

                        announcementDisableNode = doc.CreateElement("Disable");
                        announcementDisableNode.InnerText = "false";
                        announcementNode.AppendChild(announcementDisableNode);
                        doc.DocumentElement.SelectSingleNode("//RootNode/Announcements").AppendChild(announcementNode);
                        doc.Save(filepath);
                    }
                }
                doc.Load(filepath);
                XmlNodeList announcementsLoaded = doc.SelectNodes("//RootNode/Announcements/Announcement");
                foreach (XmlNode announcementLoaded in announcementsLoaded)
                {
                    int id = 0;
                    bool disabled = false;
                    foreach (XmlNode child in announcementLoaded)
                    {
                        if (child.Name == "Id")
                            id = Int32.Parse(child.InnerText);
                        if (child.Name == "Disable")
                            disabled = Boolean.Parse(child.InnerText);
                    }

                    if (announcement.Id == id)
                    {
                        lastLaunchedNode = doc.DocumentElement.SelectSingleNode("//RootNode/LastLaunched");
                        DateTime lastLaunched = DateTime.Parse(lastLaunchedNode.InnerText);
                        {
                            // LastLaunched is still set to now and saved, which makes the
                            // once-a-day check in the parameterless overload skip later launches
                            // on this day.
                            lastLaunchedNode.InnerText = DateTime.Now.ToString();
                            doc.Save(filepath);
                            try
                            {

                                string html_content = GetHTMLFromLink(announcement.Message);
                                Views.Windows.AnnouncementWindow.Show(announcement.Id, announcement.Title, html_content);
                            }
                            catch (System.Exception ex)
                            {
                                // Errors here go to the Windows Forms message box, whereas the
                                // parameterless overload uses the WPF one.
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Downloads the link's body as a string with WebClient. Any network or URI error passes up
        /// to the caller's catch.
        /// </summary>
        private static string GetHTMLFromLink(string Link)
        {
            using (var client = new WebClient())
            {
                return client.DownloadString(Link);
            }
        }
    }
}

/*
 * Installation event record that EventsFunctions.PostInstallationEvent sends as JSON: date,
 * country, IP and message.
 */
using Data_Viewer.Web;
using System;
using System.Net.Http;

namespace Data_Viewer.Web
{
    public class InstallationEvent
    {
        public int InstallationEventId { get; set; }
        public DateTime Date { get; set; }

        public string Country { get; set; }
        public string IP { get; set; }
        public string Message { get; set; }


    }
}

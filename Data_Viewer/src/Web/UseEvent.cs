/*
 * Usage event record that EventsFunctions reads, posts and puts as JSON: date, type, user, country
 * and IP.
 */
using Data_Viewer.Web;
using System;
using System.Net.Http;

namespace Data_Viewer.Web
{
    public class UseEvent
    {
        public int UseEventId { get; set; }
        public DateTime Date { get; set; }
        public string Type { get; set; }
        public string User { get; set; }
        public string Country { get; set; }
        public string IP { get; set; }

    }
}

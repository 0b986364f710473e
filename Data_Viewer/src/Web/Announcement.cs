/*
 * Holds one announcement's id, title, message and its publish, start and end dates.
 */
using System;

namespace Data_Viewer.Web
{
   public class Announcement
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime PublishDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}

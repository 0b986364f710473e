/*
 * Holds one comment's id, its ticket id and its text.
 */
namespace Data_Viewer.Web
{
   public class Comment
    {
        public int CommentId { get; set; }
        public int TicketId { get; set; } 
        public string  CommentText { get; set; }
    }
}

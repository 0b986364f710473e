namespace Data_Viewer.Models
{
    /// <summary>
    /// One line of the SQL window's log.
    /// </summary>
    public class LogMessage
    {
        public enum MessageType { ERROR, SUCCEEDED, EXECUTING }

        public string Time { get; set; }
        public string Message { get; set; }
        public MessageType Type { get; set; }
    }
}

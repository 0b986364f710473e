namespace Data_Viewer.Models.SQL
{
    /// <summary>
    /// One statement of the SQL window's text, with the kind its first word gives.
    /// </summary>
    public class SQLStatement
    {
        public enum StatementType { SELECT, CREATE, DELETE, UPDATE, DROP, INSERT, ALTER, TRUNCATE }

        public string Query { get; set; }
        public StatementType Type { get; set; }
    }
}

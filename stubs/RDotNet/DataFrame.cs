// Stands in for R.NET's RDotNet.DataFrame (R.NET is not served here and R cannot run here).
namespace RDotNet
{
    /// <summary>
    /// An R data frame. The data model names this type only in the reader signatures of DataFileIO.
    /// </summary>
    public class DataFrame
    {
    }
}

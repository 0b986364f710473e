/*
 * Named base for SAS formats; the named constructor chains through this(), so DataFormat still
 * sets up caching.
 */
namespace DataModel.Data.Formats.SASFormats
{
    public abstract class SASFormat : DataFormat
    {
        public SASFormat()
        {
        }
        public SASFormat(string Name) : this()
        {
            this.Name = Name;
        }
    }
}

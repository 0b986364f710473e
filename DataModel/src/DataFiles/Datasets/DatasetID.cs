namespace DataModel.Data.DataFiles.Datasets
{
    /// <summary>
    /// Names a dataset by the file it came from and its name; two IDs of the same file and name
    /// are equal.
    /// </summary>
    public class DatasetID
    {
        public string Location { get; private set; }
        public string Name { get; private set; }

        public DatasetID(string Location, string Name)
        {
            this.Location = Location;
            this.Name = Name;
        }

        public override bool Equals(object obj)
        {
            DatasetID other = obj as DatasetID;
            return other != null && Location == other.Location && Name == other.Name;
        }

        public override int GetHashCode()
        {
            return (Location ?? string.Empty).GetHashCode() * 31 + (Name ?? string.Empty).GetHashCode();
        }
    }
}

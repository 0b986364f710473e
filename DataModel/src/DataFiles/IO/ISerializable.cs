namespace DataModel.Data.DataFiles.IO
{
    /// <summary>
    /// An object that writes itself to a <see cref="DataBinaryWriter"/> and reads itself back, in
    /// the same order, from a <see cref="DataBinaryReader"/>.
    /// </summary>
    public interface ISerializable
    {
        void Write(DataBinaryWriter Writer);
        void Read(DataBinaryReader Reader);
    }
}

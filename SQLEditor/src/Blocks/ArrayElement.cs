namespace SQLEditor.Blocks
{
    /// <summary>
    /// One entry of an ArrayBlock's list, shown by a ValueBlock that takes it as its DataContext.
    /// </summary>
    public class ArrayElement
    {
        public bool IsRemovable { get; set; } = true;
        public string Value { get; set; }
    }
}

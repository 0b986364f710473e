namespace DatasetGrid
{
    /// <summary>
    /// How a column's width follows its contents.
    /// </summary>
    public enum ColumnSizeMode
    {
        /// <summary>The width fits the contents.</summary>
        Dynamic,
        /// <summary>The width fits the contents and is cached per variable.</summary>
        Both
    }
}

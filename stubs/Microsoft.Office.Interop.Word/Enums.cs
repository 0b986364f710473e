// Stands in for the enumerations of Microsoft.Office.Interop.Word (Word's COM interop) that the
// program uses, with the interop's values.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Keeps only the members the program uses, with the values Word's interop gives them; other
    /// members of these enumerations are absent here.
    /// </summary>
    public enum WdStatistic
    {
        wdStatisticPages = 2
    }

    public enum WdGoToItem
    {
        wdGoToPage = 1,
        wdGoToLine = 3
    }

    public enum WdGoToDirection
    {
        wdGoToFirst = 1,
        wdGoToNext = 2,
        wdGoToLast = -1
    }

    public enum WdRecoveryType
    {
        wdFormatOriginalFormatting = 16
    }

    public enum WdOrientation
    {
        wdOrientPortrait = 0,
        wdOrientLandscape = 1
    }

    public enum WdCompareDestination
    {
        wdCompareDestinationNew = 2
    }

    public enum WdGranularity
    {
        wdGranularityCharLevel = 0,
        wdGranularityWordLevel = 1
    }

    public enum WdSaveFormat
    {
        wdFormatXMLDocument = 12
    }

    public enum WdRevisionType
    {
        wdRevisionInsert = 1,
        wdRevisionDelete = 2,
        wdRevisionProperty = 3,
        wdRevisionStyle = 8,
        wdRevisionParagraphProperty = 10,
        wdRevisionTableProperty = 11,
        wdRevisionSectionProperty = 12,
        wdRevisionStyleDefinition = 13
    }

    public enum WdUnits
    {
        wdLine = 5
    }

    public enum WdInformation
    {
        wdActiveEndPageNumber = 3
    }
}

// Stands in for the enumerations of Microsoft.Office.Interop.Excel (Excel's COM interop) that the
// program uses, with the interop's values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlHAlign
    {
        /// <summary>
        /// Only the centre member is defined here; the interop's XlHAlign also has left, right and
        /// other alignments.
        /// </summary>
        xlHAlignCenter = -4108
    }

    public enum XlCellType
    {
        xlCellTypeLastCell = 11
    }

    public enum XlInsertShiftDirection
    {
        xlShiftToRight = -4161
    }

    public enum XlSortOrder
    {
        xlAscending = 1
    }

    public enum XlCalculation
    {
        xlCalculationAutomatic = -4105,
        xlCalculationManual = -4135
    }

    public enum XlRangeValueDataType
    {
        xlRangeValueDefault = 10
    }

    public enum XlPivotTableSourceType
    {
        xlDatabase = 1
    }

    public enum XlPivotFormatType
    {
        xlReport2 = 1
    }

    public enum XlChartType
    {
        xl3DArea = -4098,
        xlArea = 1,
        xlLine = 4,
        xlPie = 5,
        xlBubble = 15,
        xlColumnClustered = 51,
        xlXYScatter = -4169
    }
}

// TEMPORARY: stands in for src/CsExcel.cs, which is left out of the build until the Office
// replacements (stubs/Microsoft.Office.Interop.*) are merged; deleted then. Only the calls of
// DgvSASDataset.OpenInExcel are here.
using System;
using System.Collections;
using System.Data;

namespace SAS
{
    public static class CsExcel
    {
        public static void OpenDataViewInExcel(DataView dataview, string name = "Data", Hashtable hashvarprop = null)
        {
            throw new NotSupportedException("Excel export is not in this build yet.");
        }

        public static void OpenDatasetInExcel(string datasetpath, bool visible = true)
        {
            throw new NotSupportedException("Excel export is not in this build yet.");
        }
    }
}

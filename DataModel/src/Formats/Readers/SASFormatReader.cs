/*
 * Turns a SAS format-definition dataset into custom formats: each row with LABEL, START and END
 * columns becomes one range pass, and passes are grouped into one format per FMTNAME value. Column
 * positions are found by name once, then rows are read in order up to the longest column, so a
 * format's passes keep their row order, which decides which pass wins in SASCustomFormat.Apply.
 */
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.Formats.SASFormats.Custom;
using DataModel.Data.Formats.SASFormats.Defaults;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace DataModel.Data.Formats.Readers
{
    public class SASFormatReader : IDataFormatReader
    {
        public bool CanReadFormats(Dataset Dataset)
        {
            return Dataset is SASDataset;
        }

        public List<DataFormat> ReadFormats(Dataset Dataset)
        {
            Dictionary<string, SASCustomFormat> FormatsByName = new Dictionary<string, SASCustomFormat>();
            // Max throws on a dataset with no variables.
            int MaxNumberOfLines = Dataset.Variables.Max(v => v.Values.Count);
            Dictionary<string, int> VariablesIndices = GetVarNamesIndices(Dataset);
            for (int RowIndex = 0; RowIndex < MaxNumberOfLines; RowIndex++)
            {
                SASCustomFormatPass Pass = FromDataset(Dataset, RowIndex, VariablesIndices);
                if (Pass != null)
                {
                    // Without an FMTNAME column no pass is kept and the result is an empty list.
                    if (VariablesIndices.ContainsKey("FMTNAME"))
                    {
                        // The cell's text is the grouping key, so rows sharing a name add passes
                        // to the same format.
                        string FormatName = Dataset.Variables[VariablesIndices["FMTNAME"]].Values[RowIndex].Content.ToString();
                        SASCustomFormat CurrentFormat;
                        if (!FormatsByName.TryGetValue(FormatName, out CurrentFormat))
                        {
                            CurrentFormat = new SASCustomFormat(FormatName);
                            FormatsByName[FormatName] = CurrentFormat;
                        }
                        CurrentFormat.Passes.Add(Pass);
                    }
                }
            }
            return FormatsByName.Values.Cast<DataFormat>().ToList();
        }

        private static SASCustomFormatPass FromDataset(Dataset Dataset, int RowIndex, Dictionary<string, int> VarNamesIndices)
        {
            SASCustomFormatPass Pass = new SASCustomFormatPass();
            // A missing required column makes every row return null, so the caller adds nothing.
            if (!VarNamesIndices.ContainsKey("LABEL") || !VarNamesIndices.ContainsKey("START") || !VarNamesIndices.ContainsKey("END"))
            {
                return null;
            }
            Pass.Label = Dataset.Variables[VarNamesIndices["LABEL"]].Values[RowIndex].Content;
            Pass.Start = ToComparable(Dataset.Variables[VarNamesIndices["START"]].Values[RowIndex].Content);
            Pass.End = ToComparable(Dataset.Variables[VarNamesIndices["END"]].Values[RowIndex].Content);
            return Pass;
        }
        private static Dictionary<string, int> GetVarNamesIndices(Dataset Dataset)
        {
            Dictionary<string, int> Dict = new Dictionary<string, int>();
            for (int i = 0; i < Dataset.Variables.Count; i++)
            {
                // Add throws if two variables share a name.
                Dict.Add(Dataset.Variables[i].Name, i);
            }
            return Dict;
        }

        private static IComparable ToComparable(object Content)
        {
            // Bounds are trimmed and read as doubles when possible, so " 12 " becomes 12.0 while
            // "A" stays the string "A"; parsing follows the current culture.
            Content = Content.ToString().Trim();
            double ContentAsDouble;
            if (Double.TryParse(Content.ToString(), out ContentAsDouble))
            {
                return ContentAsDouble;
            }
            return Content as IComparable;
        }
    }
}

using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel;
using Utilities;
using Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Linq;


namespace DataModel.Extensions
{
    /// <summary>
    /// Extensions about datasets.
    /// </summary>
    public static class Datasets
    {
        /// <summary>
        /// Returns all variables contained in the dataset that are syntax supported.
        /// </summary>
        /// <param name="Dataset">Dataset to look through.</param>
        /// <returns>All syntax supported variables.</returns>
        public static IEnumerable<Variable> AllVariables(this Dataset Dataset)
        {
            // Inner variables of visible groups are listed after the groups themselves, one level
            // deep only; nested groups inside a group are not expanded here.
            var visible = Dataset.Variables
                .Concat(Dataset.Variables.OfType<GroupVariable>().SelectMany(g => g.InnerVariables));

            // Hidden variables follow all visible ones, so callers that take the first match by
            // name find a visible variable before a hidden one.
            var hidden = Dataset.HiddenVariables
                .Concat(Dataset.HiddenVariables.OfType<GroupVariable>().SelectMany(g => g.InnerVariables));

            return visible.Concat(hidden);
        }


        /// <summary>
        /// Gets a unique name from this collection with the specified base name.
        /// </summary>
        /// <param name="Datasets">Collection to get name from.</param>
        /// <param name="BaseName">Base name to use.</param>
        /// <returns>Unique name formatted as "BaseName" if unique, or "BaseName_2", "BaseName_3", etc. if not.</returns>
        public static string GetUniqueName(this IEnumerable<Dataset> Datasets, string BaseName)
        {
            // A name taken twice counts once. Example: names "Data" and "Data_2" exist, so
            // BaseName "Data" yields "Data_3".
            var existing = new HashSet<string>(Datasets.Select(d => d.Name).Distinct());
            int count = 1;
            string name = BaseName;

            while (existing.Contains(name))
            {
                // Numbering starts at 2, so the first clash with "Data" gives "Data_2", never
                // "Data_1".
                count++;
                name = BaseName + "_" + count;
            }

            return name;
        }


        /// <summary>
        /// Returns a dataset that contains unique cases, and rebuilds the dataset to remove duplicates.
        /// </summary>
        /// <param name="Dataset">Dataset to pare down.</param>
        /// <returns>A new dataset without any duplicate cases, and no hidden variables.</returns>
        public static Dataset ToDistinct(this Dataset Dataset)
        {
            Dataset result = Dataset.Copy();
            result.HiddenVariables.Clear();

            // Every visible variable is indexed up to this count below, so all of them must hold
            // at least this many values or the indexing throws.
            int count = result.Variables.Max(v => v.Values.Count);

            var allVals = new HashSet<string>();
            bool[] filterOut = new bool[count];
            for (int i = 0; i < count; i++)
            {
                // Rows are compared by their joined text; each value is prefixed with its length,
                // so two different rows cannot produce the same key.
                string val = string.Concat(result.Variables.Select(v => { string s = Convert.ToString(v.Values[i].Content) ?? ""; return s.Length + ":" + s; }));
                if (allVals.Contains(val))
                {
                    filterOut[i] = true;
                }
                else
                {
                    // The first occurrence of a row is kept and every later copy is marked, so the
                    // original order of cases is preserved.
                    allVals.Add(val);
                }
            }

            // Hidden variables are read from the source dataset, because the copy's hidden list
            // was already cleared.
            if (Dataset.HiddenVariables.Any(v => v.ExcludeFilters.Count > 0))
            {
                foreach (var v in Dataset.HiddenVariables.Where(v => v.ExcludeFilters.Count > 0))
                {
                    for (int i = 0; i < count; i++)
                    {
                        // A case is dropped when its hidden-variable value is one of the excluded
                        // values, even if that case is otherwise unique.
                        if (v.ExcludeFilters.Contains(v.Values[i].Content.ToString()))
                        {
                            filterOut[i] = true;
                        }
                    }
                }
            }

            for (int i = 0; i < result.Variables.Count; i++)
            {
                // The same index filter is applied to every visible variable, so all of them stay
                // aligned row by row.
                result.Variables[i].Values = new BulkObservableCollection<VariableContent>(result.Variables[i].Values.Where((vc, ind) => !filterOut[ind]).ToArray());
            }

            return result;
        }
    }
}

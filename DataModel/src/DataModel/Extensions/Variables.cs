using DataModel;
using DataModel.Data;
using DataModel.Data.DataFiles.Variables;
using Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DataModel.Extensions
{
    /// <summary>
    /// Extensions about variables.
    /// </summary>
    public static class Variables
    {
        /// <summary>
        /// Retrieves all the variables contained inside this variable.
        /// </summary>
        /// <param name="Variable">Variable to look in.</param>
        /// <returns>Enumerable collection of all inner variables.</returns>
        public static IEnumerable<Variable> InnerVariables(this Variable Variable)
        {
            // The variable itself comes first, then its descendants depth-first, so a plain
            // variable yields just itself.
            yield return Variable;

            var gv = Variable as GroupVariable;
            if (gv == null)
            {
                yield break;
            }

            foreach (var v in gv.InnerVariables)
            {
                foreach (var vv in v.InnerVariables())
                {
                    yield return vv;
                }
            }
        }


        /// <summary>
        /// Finds the container for the specified variable in a file.
        /// </summary>
        /// <param name="Container">Container to search.</param>
        /// <param name="Variable">Variable to look for.</param>
        /// <returns>Returns the collection in which the variable can be found, otherwise null if not in this file.</returns>
        public static ObservableCollection<Variable> FindContainer(this ObservableCollection<Variable> Container, Variable Variable)
        {
            foreach (var v in Container)
            {
                // The match is by reference, so an equal but separate variable object is not
                // found.
                if (ReferenceEquals(v, Variable))
                {
                    return Container;
                }
                if ((v as GroupVariable) != null)
                {
                    // The search goes down through nested groups and returns the innermost
                    // collection that holds the variable.
                    ObservableCollection<Variable> ret = FindContainer((v as GroupVariable).InnerVariables, Variable);
                    if (ret != null)
                    {
                        return ret;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Ungroups one level across all variables in this main collection.
        /// </summary>
        /// <param name="Variables">Variables to ungroup one level for.</param>
        public static void UngroupLevel(this Collection<Variable> Variables)
        {
            int remaining = Variables.Count;
            for (int i = 0; i < remaining; i++)
            {
                GroupVariable gv = Variables[i] as GroupVariable;
                if (gv != null)
                {
                    // The group's inner variables are appended at the end, not at the group's
                    // position. Stepping the index back rechecks the slot that the shift just
                    // filled; only one level is removed, because appended inner variables lie past
                    // the original entries and are not revisited.
                    Variables.Remove(gv);
                    foreach (var v in gv.InnerVariables)
                    {
                        Variables.Add(v);
                    }
                    --i;
                    --remaining;
                }
            }
        }


        /// <summary>
        /// Automatically groups variables if possible.
        /// </summary>
        /// <param name="Variables">Variables to group.</param>
        /// <returns>Variables that have been grouped.</returns>
        public static GroupVariable[] AutoGroup(this Collection<Variable> Variables)
        {
            bool[] grouped = new bool[Variables.Count];
            grouped.Initialize();

            var groups = new List<HashSet<Variable>>();
            // Each variable is compared with the later ones only. A later variable that was
            // already grouped can still start its own group, so its members may show up in two
            // sets.
            for (int i = 0; i < Variables.Count - 1; i++)
            {
                var group = new HashSet<Variable>();
                group.Add(Variables[i]);

                for (int j = i + 1; j < Variables.Count; j++)
                {
                    if (!grouped[j] && BelongInSameGroup(Variables[i], Variables[j]))
                    {
                        grouped[j] = true;
                        group.Add(Variables[j]);
                    }
                }

                if (group.Count > 1)
                {
                    groups.Add(group);
                }
            }

            var retVar = new List<GroupVariable>();
            for (int i = 0; i < groups.Count; i++)
            {
                var group = groups[i];

                // Each group's members are removed and the new group is inserted at index i, so
                // the created groups end up at the front in discovery order.
                foreach (var v in group)
                {
                    Variables.Remove(v);
                }

                GroupVariable gv = new GroupVariable(GenerateGroupName(group), group.ToArray());

                Variables.Insert(i, gv);
                retVar.Add(gv);
            }

            return retVar.ToArray();
        }


        /// <summary>
        /// Generates a group name for these extensions.
        /// </summary>
        /// <param name="Variables">Variables to generate group name from.</param>
        /// <returns>Group name.</returns>
        public static string GenerateGroupName(this IEnumerable<Variable> Variables)
        {
            var names = Variables.Where(v => !string.IsNullOrWhiteSpace(v.Name))
                .SelectMany(v => v.Name.ToLower().Split(' ')).Select(s => s.StripPuncuation());
            var labels = Variables.OfType<SASVariable>().Where(v => !string.IsNullOrWhiteSpace(v.Label))
                .SelectMany(v => v.Label.ToLower().Split(' ')).Select(s => s.StripPuncuation());

            var words = names.Concat(labels);
            // Words are grouped by how often they occur, most frequent first. Example: words a,a,b
            // give groups {2:[a,a]} and {1:[b]}, so the result is "a".
            var counts = words.GroupBy(s => words.Count(ss => ss.Equals(s))).OrderByDescending(g => g.Key);

            // When every word occurs equally often, no word is preferred, and a unique "Group"
            // name is used.
            if (counts.Count() <= 1)
            {
                return Variables.GetUniqueName("Group");
            }

            string s1 = counts.ElementAt(0).ElementAt(0);
            return string.IsNullOrEmpty(s1) ? Variables.GetUniqueName("Group") : s1;
        }


        /// <summary>
        /// Gets a unique name from this collection with the specified base name.
        /// </summary>
        /// <param name="Variables">Collection to get name from.</param>
        /// <param name="BaseName">Base name to use.</param>
        /// <returns>Unique name formatted as "BaseName" if unique, or "BaseName_2", "BaseName_3", etc. if not.</returns>
        public static string GetUniqueName(this IEnumerable<Variable> Variables, string BaseName)
        {
            var existing = new HashSet<string>(Variables.Select(v => v.Name).Distinct());
            int count = 1;
            string name = BaseName;

            while (existing.Contains(name))
            {
                count++;
                name = BaseName + "_" + count;
            }

            return name;
        }


        /// <summary>
        /// Checks to see whether two variables have a matching group of values.
        /// </summary>
        /// <param name="Left">Left variable to check.</param>
        /// <param name="Right">Right variable to check.</param>
        /// <returns>True if the two variables belong together, false if not.</returns>
        public static bool BelongInSameGroup(this Variable Left, Variable Right)
        {
            //must have the same size
            if (Left.Values.Count != Right.Values.Count)
            {
                return false;
            }

            //maps the left to the right
            var lookupMap = new Dictionary<string, string>();

            //values used so we can't repeat values
            var usedValues = new HashSet<string>();

            //number of non-unique values
            int matchCount = 0;

            // Values are paired by position and must form a one-to-one mapping, left to right.
            for (int i = 0, count = Left.Values.Count; i < count; i++)
            {
                //get each value
                var lv = Left.Values[i].Content.ToString();
                var rv = Right.Values[i].Content.ToString();

                //see if we're in the dictionary already
                string mapped = null;
                if (lookupMap.TryGetValue(lv, out mapped))
                {
                    //check to see if we are equal, if not return false because there is an
                    //ambiguous mapping
                    if (!rv.Equals(mapped))
                    {
                        return false;
                    }

                    // This counts repeats of a mapping that was already seen, not distinct pairs.
                    // Example: A-x, A-x, B-y, B-y gives 2.
                    matchCount++;
                }
                else
                {
                    //check if we're in the values set already, and return false if so. nothing should map to the same value twice
                    if (usedValues.Contains(rv))
                    {
                        return false;
                    }

                    lookupMap[lv] = rv;
                    usedValues.Add(rv);
                }
            }

            // At least three repeats are required, so short or all-unique columns never group
            // together, even when they map perfectly.
            return matchCount >= 3;
        }


        /// <summary>
        /// Generates a list row from a list of variables.
        /// </summary>
        /// <param name="Variables">Variables to generate list row from.</param>
        /// <returns>List of rows.</returns>
        public static DataRow[] ToRows(this IEnumerable<Variable> Variables)
        {
            // Rows run to the longest variable; a shorter variable fills the missing cells with an
            // empty string.
            DataRow[] rows = new DataRow[Variables.Max(v => v.Values.Count)];

            for (int i = 0; i < rows.Length; i++)
            {
                // An empty numeric cell is written back into the variable as negative infinity, so
                // this call changes the source data.
                rows[i] = new DataRow(i, Variables.Select(v =>
                    v.Values.Count > i ?
                    (v.Type != VariableType.Numeric || v.Values[i].Content.ToString() != string.Empty
                        ? (v.Type != VariableType.Numeric ? v.Values[i].Content : (object)Convert.ToDouble(v.Values[i].Content))
                        : (v.Values[i].Content = double.NegativeInfinity)) :
                    string.Empty));
            }

            return rows;
        }
    }
}

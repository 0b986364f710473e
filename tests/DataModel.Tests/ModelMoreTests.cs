/*
 * Exercises the data model through its undo manager, saved projects, numeric summaries and
 * delimited file readers. Most tests build a dataset from Column, wrap it in a DataManager with
 * Manager, and run actions with Execute, Undo and Redo, checking the layout through Names. They
 * then add the actions to the dataset's own list and pass the manager to Saved, which round-trips
 * the project through bytes so the read-back actions can be compared. The file tests write text to
 * uniquely named temp files, read it back through Read, and delete every file sharing that name
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using DataModel.Data;
using DataModel.Data.Analysis;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using Xunit;

namespace DataModel.Tests
{
    public class ModelMoreTests
    {
        /// <summary>
        /// Builds a numeric variable labelled with its name plus " label", which the relabel test
        /// checks as the restored label; each value is wrapped with its position as row index, so
        /// Column("X", 5, 6) holds rows 0 and 1.
        /// </summary>
        static SASVariable Column(string Name, params object[] Values)
        {
            var variable = new SASVariable(Name) { Type = VariableType.Numeric, Label = Name + " label" };
            variable.Values.AddRange(Values.Select((v, i) => new VariableContent(v, i)));
            return variable;
        }

        static DataManager Manager(Dataset Dataset)
        {
            var manager = new DataManager();
            // The dataset has to be in the manager's project, since Saved serialises only
            // Manager.Project.
            manager.Project.Datasets.Add(Dataset);
            return manager;
        }

        /// <summary>
        /// The dataset as a saved project gives it back, with the actions of its data view.
        /// </summary>
        static Dataset Saved(DataManager Manager)
        {
            var project = new Project();
            // Reading into a fresh Project gives objects unshared with the live dataset; Single
            // fails the test unless exactly one dataset comes back.
            project.FromByteArray(Manager.Project.ToByteArray());
            return project.Datasets.Single();
        }

        static string[] Names(Dataset Dataset)
        {
            // Visible names, then "|" for the null placed between the lists, then hidden names: {
            // "C", "A", "|", "B" } means C and A are shown and B is hidden, and a dataset with
            // nothing hidden ends in "|".
            return Dataset.Variables.Concat(new Variable[] { null }).Concat(Dataset.HiddenVariables).Select(v => v == null ? "|" : v.Name).ToArray();
        }

        [Fact]
        public void VariableMovesUndoRedoAndReplay()
        {
            var b = Column("B");
            var dataset = new Dataset("DM", Column("A"), b, Column("C"));
            var manager = Manager(dataset);
            // Moves the item at index 0 to index 2, turning A, B, C into B, C, A as the first Undo
            // shows; the action names no single variable, so Variable reads back null.
            var move = new VariableMoveAction(dataset, dataset.Variables, 0, 2);
            manager.Execute(move);
            // Filters are set after the move but before hiding, so the hide must be what clears
            // them and what restores them on Undo.
            b.ContentsFilter = "x";
            b.ExcludeFilters.Add("1");
            // -1 appends to the end of the hidden list; the next test shows a later 0 inserting
            // ahead of it.
            var hide = new VariableMoveAction(dataset, b, dataset.Variables, dataset.HiddenVariables, -1);
            manager.Execute(hide);
            Assert.Equal(new[] { "C", "A", "|", "B" }, Names(dataset));
            Assert.True(hide.FiltersCleared);
            Assert.Equal(("", 0), (b.ContentsFilter, b.ExcludeFilters.Count));

            // Undo runs newest first: this one unhides B at its old index 0 and puts both filters
            // back, the next reverses the move.
            manager.Undo();
            Assert.Equal(new[] { "B", "C", "A", "|" }, Names(dataset));
            Assert.Equal(("x", "1"), (b.ContentsFilter, b.ExcludeFilters.Single()));
            manager.Undo();
            Assert.Equal(new[] { "A", "B", "C", "|" }, Names(dataset));
            manager.Redo();
            manager.Redo();
            Assert.Equal(new[] { "C", "A", "|", "B" }, Names(dataset));
            Assert.Equal(DataChanges.VariableMove, dataset.Changes);

            // Only actions added to the dataset's own list are saved; the manager's undo history
            // is not what Saved reads.
            dataset.Actions.Add(move);
            dataset.Actions.Add(hide);
            var read = Saved(manager).Actions.Cast<VariableMoveAction>().ToArray();
            Assert.Equal(("DM", null, 0, 2), (read[0].Dataset.Name, read[0].Variable, read[0].OldIndex, read[0].NewIndex));
            // B sat at index 0 of B, C, A when hidden, so OldIndex reads back 0 and NewIndex keeps
            // the append marker -1.
            Assert.Equal(("B", 0, -1), (read[1].Variable.Name, read[1].OldIndex, read[1].NewIndex));
            // The read-back source is the read-back dataset's visible list, which after its saved
            // steps holds only C and A.
            Assert.Equal(new[] { "C", "A" }, read[1].Source.Select(v => v.Name));
        }

        [Fact]
        public void MultiActionIsOneUndoStep()
        {
            var a = Column("A");
            var b = Column("B");
            b.ContentsFilter = "x";
            var dataset = new Dataset("DM", a, b, Column("C"));
            var manager = Manager(dataset);
            DataActionExecuteArgs executed = null;
            manager.Executed += (s, e) => executed = e;
            // Children run in order: A is appended to the empty hidden list, then B is inserted at
            // index 0, giving hidden B, A.
            var multi = new MultiDataAction(new object(),
                new VariableMoveAction(dataset, a, dataset.Variables, dataset.HiddenVariables, -1),
                new VariableMoveAction(dataset, b, dataset.Variables, dataset.HiddenVariables, 0)) { Description = "Hide column(s)" };
            manager.Execute(multi);
            Assert.Equal(new[] { "C", "|", "B", "A" }, Names(dataset));
            // The history holds the wrapper as a single entry, so one Undo reverses both moves and
            // restores B's filter.
            Assert.Same(multi, manager.Actions.Single());
            Assert.Same(multi, executed.Action);
            Assert.True(multi.ActionsList.OfType<VariableMoveAction>().Any(m => m.FiltersCleared));
            Assert.True(multi.IsValid());

            manager.Undo();
            Assert.Equal(new[] { "A", "B", "C", "|" }, Names(dataset));
            Assert.Equal("x", b.ContentsFilter);
            manager.Redo();
            Assert.Equal(new[] { "C", "|", "B", "A" }, Names(dataset));

            dataset.Actions.Add(multi);
            var read = (MultiDataAction)Saved(manager).Actions.Single();
            // Children read back in the order given, A then B, not their order in the hidden list.
            Assert.Equal(new[] { "A", "B" }, read.Actions.Cast<VariableMoveAction>().Select(m => m.Variable.Name));
        }

        [Fact]
        public void SortTogglesClearsAndUndoesExactly()
        {
            var a = Column("A");
            var b = Column("B");
            var dataset = new Dataset("DM", a, b);
            var manager = Manager(dataset);
            // Each entry is the name plus "+" for ascending or "-" for descending, joined by
            // commas; an empty list gives "".
            Func<string> sorts = () => string.Join(",", dataset.SortDescriptions.Select(s => s.Variable.Name + (s.Ascending ? "+" : "-")));

            manager.Execute(new SortAction(dataset, a, true));
            Assert.Equal("A+", sorts());
            // Sorting on A again while A is ascending flips it to descending rather than adding a
            // second entry.
            var click = new SortAction(dataset, a, true);
            manager.Execute(click);
            // This form keeps A and appends B ascending, giving "A-,B+".
            manager.Execute(new SortAction(dataset, b, false, true));
            Assert.Equal("A-,B+", sorts());
            // This form leaves B alone in the list and flips it from ascending, giving "B-"; the
            // Undo after it must restore both earlier entries.
            manager.Execute(new SortAction(dataset, b, true));
            Assert.Equal("B-", sorts());
            manager.Undo();
            Assert.Equal("A-,B+", sorts());
            // With no variable the action empties the list, and Undo then Redo must empty it
            // again.
            manager.Execute(new SortAction(dataset));
            Assert.Equal("", sorts());
            manager.Undo();
            manager.Redo();
            Assert.Equal("", sorts());

            dataset.Actions.Add(click);
            var read = (SortAction)Saved(manager).Actions.Single();
            // The saved toggle reads back Clear as true and Ascending as false, the direction the
            // repeated sort reached.
            Assert.Equal(("DM", "A", true, false), (read.Dataset.Name, read.Variable.Name, read.Clear, read.Ascending));
        }

        // A saved data view keeps one step per description, so each step's description says what it does.
        [Fact]
        public void StepsOnTwoVariablesStayDistinctInASavedView()
        {
            var a = Column("A");
            var b = Column("B");
            var dataset = new Dataset("DM", a, b);
            var manager = Manager(dataset);
            // Each same-kind pair differs only in its variable, so all five descriptions must
            // still differ.
            foreach (var action in new DataAction[] { new VariableRenameAction(a, "A1"), new VariableRenameAction(b, "B1"),
                new SortAction(dataset, a, false), new SortAction(dataset, b, false), new ExcludeFilterAction(a, true, "1") })
            {
                manager.Execute(action);
                dataset.Actions.Add(action);
            }

            Assert.Equal(5, dataset.Actions.Select(x => x.Description).Distinct().Count());
        }

        [Fact]
        public void VariableRenameUndoesRedoesAndReplays()
        {
            var a = Column("A");
            // An Excel-sheet dataset, so the round trip also shows the subclass survives saving.
            var dataset = new ExcelDataset("Sheet1", a);
            var manager = Manager(dataset);
            var rename = new VariableRenameAction(a, "AGE");
            manager.Execute(rename);
            // Renaming sets the Renamed change flag, not the VariableMove flag that moves set.
            Assert.Equal(("AGE", DataChanges.Renamed), (a.Name, dataset.Changes));
            manager.Undo();
            Assert.Equal("A", a.Name);
            manager.Redo();
            Assert.Equal("AGE", a.Name);
            Assert.True(rename.IsValid());

            dataset.Actions.Add(rename);
            var read = Saved(manager);
            Assert.IsType<ExcelDataset>(read);
            var readRename = (VariableRenameAction)read.Actions.Single();
            // The read-back action keeps both the replaced name and the new one.
            Assert.Equal(("A", "AGE"), (readRename._oldName, readRename.Name));
        }

        [Fact]
        public void VariableRelabelUndoesRedoesAndReplays()
        {
            var a = Column("A");
            // The false argument is the header setting, read back below as HasHeader false.
            var dataset = new RDataFrameDataset("DF", false, a);
            var manager = Manager(dataset);
            var relabel = new VariableRelabelAction(a, "Age");
            manager.Execute(relabel);
            Assert.Equal("Age", a.Label);
            manager.Undo();
            Assert.Equal("A label", a.Label);
            manager.Redo();
            Assert.Equal("Age", a.Label);

            dataset.Actions.Add(relabel);
            var read = Saved(manager);
            Assert.False(read.HasHeader);
            var readRelabel = (VariableRelabelAction)read.Actions.Single();
            Assert.Equal(("A label", "Age"), (readRelabel._oldLabel, readRelabel.Label));
        }

        [Fact]
        public void DistinctKeepsRowsWhoseValuesOnlyJoinToTheSameText()
        {
            // Rows are (A, B C), (A B, C) and (A, B C): the first two both join with a space to "A
            // B C" yet differ by column, so both stay, while the third repeats the first and is
            // dropped.
            var dataset = new Dataset("DM", Column("A", "A", "A B", "A"), Column("B", "B C", "C", "B C"));

            Assert.Equal(new object[] { "A", "A B" }, DataModel.Extensions.Datasets.ToDistinct(dataset).Variables[0].Values.Select(v => v.Content));
        }

        // A copied dataset's random filter keeps its seed, its name and whether it is on.
        [Fact]
        public void CopiedDatasetKeepsItsRandomFilter()
        {
            var dataset = new Dataset("DM", Column("A")) { Filter = new DataModel.Data.Filters.RandomFilter(7) { IsEnabled = false, FullName = "Sample" } };

            // The cast requires Copy to keep the filter's RandomFilter type.
            var filter = (DataModel.Data.Filters.RandomFilter)dataset.Copy().Filter;

            Assert.Equal((7, false, "Sample"), (filter.Seed, filter.IsEnabled, filter.FullName));
        }

        // A sort entry with no variable yet, as one read before it is resolved, is listed and removed.
        [Fact]
        public void SortEntryWithoutAVariableIsAddedAndRemoved()
        {
            var sorts = new SortInfoCollection { new SortInfo() };

            sorts.RemoveAt(0);

            Assert.Empty(sorts);
        }

        [Fact]
        public void SummaryCountsOnlyNumbers()
        {
            // Eight of the twelve entries count as numbers, wrapped or not: 2.0, the text "4", the
            // int 4, 4.0, the text "5", 5.0, 7.0 and 9.0; negative infinity, "x" and both nulls
            // are left out.
            var summary = new NumericDataSummary(new object[]
            {
                new VariableContent(2.0), new VariableContent("4"), 4, 4.0, "5", new VariableContent(5.0), 7.0, 9.0,
                new VariableContent(double.NegativeInfinity), "x", null, new VariableContent(null)
            });

            Assert.Equal((12, 8), (summary.Data.Length, summary.NumericValues.Length));
            // Sorted, the values are 2, 4, 4, 4, 5, 5, 7, 9, summing to 40 for a mean of 5, and
            // the median is (4 + 5) / 2 = 4.5.
            Assert.Equal((5.0, 4.5, 4.0, 5.5), (summary.Mean, summary.Median, summary.FirstQuarter, summary.ThirdQuarter));
            Assert.Equal((2.0, 9.0), (summary.Min, summary.Max));
            // Deviations from 5 square to 9, 1, 1, 1, 0, 0, 4, 16, summing to 32; 32 / 8 = 4 gives
            // the population deviation 2, and 32 / 7 is the sample variance.
            Assert.Equal(2.0, summary.PopulationStandardDeviation, 12);
            Assert.Equal(Math.Sqrt(32 / 7.0), summary.SampleStandardDeviation, 12);
            // With no numeric value at all the median is NaN rather than an exception.
            Assert.True(double.IsNaN(new NumericDataSummary(new object[] { "x" }).Median));
        }

        static Dataset Read(DataFileIO Reader, string Path, string Text, bool LoadPartial = false)
        {
            // Writes the text to disk and reads it back through a file stream; Single requires
            // exactly one dataset.
            File.WriteAllText(Path, Text);
            using (var stream = File.OpenRead(Path))
            {
                return Reader.ReadDataFile(stream, LoadPartial).Datasets.Single();
            }
        }

        static object[] Values(Dataset Dataset, int Column)
        {
            return Dataset.Variables[Column].Values.Select(v => v.Content).ToArray();
        }

        [Fact]
        public void DelimitedFilesReadAndCsvWritesBack()
        {
            // A unique temp name with no extension; each file below adds its own suffix, so the
            // finally block finds them all by this prefix.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                var csv = new CSVFileIO { HasHeader = true };
                // Mixes CRLF and LF line ends, a quoted comma, a doubled quote for a literal
                // quote, a quoted line break, an empty last field and an exponent.
                var dataset = Read(csv, path + ".csv", "ID,NAME,SCORE\r\n1,\"Smith, Ann\",3.5\n2,\"said \"\"hi\"\"\nthen\",\n3,Bo,-1e2");
                Assert.Equal(("ID", VariableType.Numeric, "NAME", VariableType.Text, "SCORE", VariableType.Numeric),
                    (dataset.Variables[0].Name, dataset.Variables[0].Type, dataset.Variables[1].Name, dataset.Variables[1].Type, dataset.Variables[2].Name, dataset.Variables[2].Type));
                Assert.Equal(new object[] { 1.0, 2.0, 3.0 }, Values(dataset, 0));
                Assert.Equal(new object[] { "Smith, Ann", "said \"hi\"\nthen", "Bo" }, Values(dataset, 1));
                // The empty SCORE is the numeric missing value, negative infinity, and -1e2 reads
                // as -100.
                Assert.Equal(new object[] { 3.5, double.NegativeInfinity, -100.0 }, Values(dataset, 2));
                Assert.Equal((Path.GetFileName(path), ',', true), (dataset.Name, dataset.Delimiter, dataset.HasHeader));

                // File.OpenWrite does not truncate, so after this 500-character fill the read-back
                // matches only if no old bytes remain past the written data.
                File.WriteAllText(path + "2.csv", new string('x', 500));
                using (var stream = File.OpenWrite(path + "2.csv"))
                {
                    csv.WriteDataFile(new DataFile("F", path, dataset), stream);
                }
                var again = Read(csv, path + "2.csv", File.ReadAllText(path + "2.csv"));
                Assert.Equal(dataset.Variables.Select(v => (v.Name, v.Type)), again.Variables.Select(v => (v.Name, v.Type)));
                Assert.Equal(Enumerable.Range(0, 3).Select(i => Values(dataset, i)), Enumerable.Range(0, 3).Select(i => Values(again, i)));

                // A quoted field keeps its tab, and an empty text field reads as "" rather than as
                // a missing number.
                var text = Read(new TextFileIO { HasHeader = true }, path + ".txt", "CODE\tVALUE\r\n\"a\tb\"\t1\r\n\t2.5\r\n");
                Assert.Equal(new[] { "CODE", "VALUE" }, text.Variables.Select(v => v.Name));
                Assert.Equal(new object[] { "a\tb", "" }, Values(text, 0));
                Assert.Equal(new object[] { 1.0, 2.5 }, Values(text, 1));

                // Without a header, columns are named A, B, and the short second row's absent B
                // reads as negative infinity.
                var noHeader = Read(new CSVFileIO(), path + ".csv", "x,1\ny");
                Assert.Equal(new[] { "A", "B" }, noHeader.Variables.Select(v => v.Name));
                Assert.Equal(new object[] { 1.0, double.NegativeInfinity }, Values(noHeader, 1));
            }
            finally
            {
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path) + "*"))
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void CsvLoadsFirstChunkThenTheRest()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                var csv = new CSVFileIO { HasHeader = true };
                var file = new DataFile();
                // A header plus rows 0 to 10004; the partial read stops at 9999 rows.
                file.Datasets.Add(Read(csv, path, "N\n" + string.Join("\n", Enumerable.Range(0, 10005)), true));
                Assert.Equal(9999, file.Datasets[0].Observations);

                // Skip(1) passes over the chunk the partial read already holds; each later chunk
                // is appended to the same dataset.
                foreach (var table in CSVFileIO.GetFileData(path, ',').Skip(1))
                {
                    csv.ReadRemainingDataFile(file, table);
                }
                var last = file.Datasets[0].Variables[0].Values.Last();
                // The last row keeps value 10004 and index 10004, so appended rows continue the
                // index rather than restarting at 0.
                Assert.Equal((10005, 10004.0, 10004), (file.Datasets[0].Observations, last.Content, last.Index));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

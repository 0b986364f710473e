/*
 * Covers the data model: a project saved to bytes and read back, DataManager undo and redo of
 * grouping and renaming, SAS formats built from a formats dataset or from date format names, the
 * bulk-notifying HashedObservableCollection, and a derived variable that follows its sources.
 * Column builds the SASVariables, and datasets are put into a DataManager's Project before actions
 * run, so that undo and format refreshes reach them.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using DataModel.Data;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement;
using DataModel.Data.DataManagement.Actions;
using DataModel.Data.Filters;
using DataModel.Data.Formats.Readers;
using DataModel.Data.Formats.SASFormats.Custom;
using DataModel.Data.Formats.SASFormats.Defaults;
using Utilities.Collections;
using Xunit;

namespace DataModel.Tests
{
    public class ModelTests
    {
        static SASVariable Column(string Name, VariableType Type, params object[] Values)
        {
            var variable = new SASVariable(Name) { Type = Type };
            variable.Values.AddRange(Values.Select((v, i) => new VariableContent(v, i)));
            return variable;
        }

        [Fact]
        public void ProjectSavesAndOpensAgain()
        {
            // NegativeInfinity is kept as a second value to check that it survives the byte round
            // trip unchanged.
            var visit = Column("VISIT", VariableType.Numeric, 21915.0, double.NegativeInfinity);
            visit.FormatName = "DATE";
            visit.FormatFieldLength = 9;
            visit.DataFormat = new SASDateTimeFormat("DATE", 9, 0);
            var name = Column("NAME", VariableType.Text, "Ann", "Bo");
            name.DataFormat = new SASCustomFormat("N", new SASCustomFormatPass("Anna", "Ann", "Ann"));
            name.Values[1].Comments = new HashedObservableCollection<VariableComment> { new VariableComment("me", "check", new DateTime(2020, 1, 2)) };
            var dm = new SASDataset { Name = "DM", Label = "Demographics", Filter = new RandomFilter(7) };
            dm.Variables.Add(new GroupVariable("Group", name, Column("ID", VariableType.Numeric, 1.0, 2.0)));
            dm.Variables.Add(visit);
            dm.SortDescriptions.Add(new SortInfo(visit, true));
            var manager = new DataManager();
            manager.Project.Datasets.Add(dm);
            manager.Project.HiddenDatasets.Add(new Dataset("FMTS", Column("FMTNAME", VariableType.Text, "SEX")) { IsFormats = true });
            manager.Execute(new DatasetRenameAction(dm, "DM2"));
            // Storing the manager's last undo action on the dataset makes it part of what is
            // saved, as the Actions check further down shows.
            dm.Actions.Add(manager.UndoAction);

            var project = new Project();
            // A new Project reading the bytes must rebuild everything set up above: filter seed,
            // group and inner variables, comments, formats, sort order, hidden datasets and the
            // rename action.
            project.FromByteArray(manager.Project.ToByteArray());

            var read = (SASDataset)project.Datasets.Single();
            Assert.Equal(("DM2", "Demographics", 7), (read.Name, read.Label, ((RandomFilter)read.Filter).Seed));
            var group = (GroupVariable)read.Variables[0];
            Assert.Equal(new[] { "NAME", "ID" }, group.InnerVariables.Select(v => v.Name));
            // The group's values are those of its first inner variable, NAME.
            Assert.Equal(new object[] { "Ann", "Bo" }, group.Values.Select(v => v.Content));
            Assert.Equal("check", group.InnerVariables[0].Values[1].Comments.Single().Comment);
            Assert.Equal("Anna", group.DataFormat.GetValue("Ann"));
            var readVisit = (SASVariable)read.Variables[1];
            Assert.Equal(new object[] { 21915.0, double.NegativeInfinity }, readVisit.Values.Select(v => v.Content));
            Assert.Equal(("DATE", 9), (readVisit.FormatName, readVisit.FormatFieldLength));
            // 21915 under DATE9 reads 01JAN2020, so the format itself is rebuilt, not just its
            // name and length.
            Assert.Equal("01JAN2020", readVisit.DataFormat.GetValue(21915.0));
            Assert.True(read.SortDescriptions[readVisit].Ascending);
            Assert.True(project.HiddenDatasets.Single().IsFormats);
            var rename = (DatasetRenameAction)read.Actions.Single();
            Assert.Equal(("DM2", "DM"), (rename.Name, rename._oldName));

            // Three arbitrary bytes are not a project and must fail with IOException.
            Assert.Throws<IOException>(() => new Project().FromByteArray(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void ManagerExecutesUndoesAndRedoes()
        {
            var a = Column("A", VariableType.Numeric);
            var b = Column("B", VariableType.Numeric);
            var c = Column("C", VariableType.Numeric);
            var dataset = new Dataset("DM", a, b, c);
            var manager = new DataManager();
            manager.Project.Datasets.Add(dataset);

            // The selection lists C before A, both around B.
            manager.Execute(new GroupAction(dataset, dataset.Variables, c, a));
            // After grouping, B sits at index 0 and the new group at index 1, because the grouped
            // variables leave the top level.
            var group = (GroupVariable)dataset.Variables[1];
            Assert.Equal(new[] { "B", "Group" }, dataset.Variables.Select(v => v.Name));
            // The group keeps the order the variables were passed in, not the dataset's A, B, C
            // order.
            Assert.Equal(new[] { c, a }, group.InnerVariables);
            Assert.Equal(DataChanges.GroupApplied, dataset.Changes);

            manager.Execute(new DatasetRenameAction(dataset, "VS"));
            // Undo runs in reverse order: first the rename, then the grouping, which brings back
            // the original three variables.
            manager.Undo();
            Assert.Equal("DM", dataset.Name);
            manager.Undo();
            Assert.Equal(new[] { a, b, c }, dataset.Variables);
            manager.Redo();
            manager.Redo();
            Assert.Equal(new Variable[] { b, group }, dataset.Variables);
            Assert.Equal("VS", dataset.Name);
            Assert.True(manager.UndoAction.IsValid());
        }

        [Fact]
        public void FormatsApplyFromDatesAndFromAFormatsDataset()
        {
            var formats = new SASDataset { Name = "FORMATS", IsFormats = true };
            formats.Variables.AddRange(new[]
            {
                Column("FMTNAME", VariableType.Text, "SEX", "SEX", "AGEGRP", "AGEGRP"),
                Column("START", VariableType.Text, "1", "2", "0", "10"),
                Column("END", VariableType.Text, "1", "2", "9", "19"),
                Column("LABEL", VariableType.Text, "Male", "Female", "child", "teen")
            });
            var sex = Column("SEX", VariableType.Text, "1", "2", "3");
            sex.FormatName = "$SEX";
            var age = Column("AGE", VariableType.Numeric, 5.0, 15.0, 25.0);
            age.FormatName = "agegrp";
            var visit = Column("VISIT", VariableType.Numeric, 0.0);
            visit.FormatName = "DATE";
            visit.FormatFieldLength = 9;
            var dataset = new Dataset("DM", sex, age, visit);
            var manager = new DataManager();
            manager.FormatReaders.Add(new SASFormatReader());
            manager.Project.Datasets.Add(dataset);
            manager.Project.HiddenDatasets.Add(formats);

            // Refreshing matches each FormatName against the FMTNAME rows: $SEX finds SEX and
            // agegrp finds AGEGRP, so a leading $ and letter case do not block the match.
            manager.RefreshDataFormats();

            // A value with no matching START to END range comes back unchanged: 3 has no SEX row,
            // and 25 lies outside both 0 to 9 and 10 to 19.
            Assert.Equal(new object[] { "Male", "Female", "3" }, sex.Values.Select(v => sex.ApplicableFormat.GetValue(v.Content)));
            Assert.Equal(new object[] { "child", "teen", 25.0 }, age.Values.Select(v => age.ApplicableFormat.GetValue(v.Content)));
            Assert.IsType<SASDateTimeFormat>(visit.ApplicableFormat);
            // After FormatAction, DataFormat holds the formats: day 0 under DATE9 reads 01JAN1960,
            // and SEX gets its custom format.
            manager.Execute(new FormatAction(dataset, true));
            Assert.Equal("01JAN1960", visit.DataFormat.GetValue(0.0));
            Assert.IsType<SASCustomFormat>(sex.DataFormat);
            // Times of a day or more keep their whole hours, and a fraction keeps its leading zero.
            Assert.Equal("25:00:00", new SASDateTimeFormat("TIME", 8, 0).GetValue(90000.0));
            // 36003 seconds is 10 h 0 min 3 s; with two decimals, the 3 s become .05 of a minute.
            Assert.Equal("10:00.05", new SASDateTimeFormat("HHMM", 8, 2).GetValue(36003.0));
        }

        [Fact]
        public void BulkCollectionsNotifyOnceAndKeepTheirIndex()
        {
            var collection = new HashedObservableCollection<string>();
            int resets = 0;
            // A Reset adds 1 and any other action adds 100, so the total shows both how many
            // events came and what kind they were.
            collection.CollectionChanged += (s, e) => resets += e.Action == NotifyCollectionChangedAction.Reset ? 1 : 100;
            // The three items, including a repeated a, raise a single Reset.
            collection.AddRange(new[] { "a", "b", "a" });
            Assert.Equal(1, resets);
            collection.SuppressNotifications = true;
            // With notifications suppressed, neither this Remove nor the AddRange below raises an
            // event.
            collection.Remove("a");
            collection.AddRange(new[] { "c" });
            Assert.Equal(1, resets);
            // a was added twice, so one Remove leaves a copy behind.
            Assert.True(collection.Contains("a"));
            collection.Remove("a");
            Assert.False(collection.Contains("a"));
            // The list is now b, c, so the lookup must give c's shifted index, 1.
            Assert.Equal(1, collection.IndexOf("c"));
            collection.Clear();
            Assert.False(collection.Contains("b"));
        }
    

        /// <summary>
        /// Counts its updates; its references are replaced wholesale, as the SQL variable's are.
        /// </summary>
        class Counting : DerivedVariable
        {
            public int Updates;
            public Counting(params Variable[] Sources) : base(null, Sources) { }
            /// <summary>
            /// Sets References to a new collection, which is the path whose source tracking the
            /// test below checks.
            /// </summary>
            public void Replace(params Variable[] Sources) => References = new VariableReferencesCollection(Sources.Select(v => new VariableReference(v)).ToArray());
            public override void Update() => Updates++;
            /// <summary>
            /// Resolve and Validate do nothing the test needs.
            /// </summary>
            public override void Resolve(Dataset Dataset) { }
            public override bool Validate() => true;
        }

        [Fact]
        public void DerivedVariableFollowsItsCurrentReferences()
        {
            var a = Column("A", VariableType.Numeric);
            var b = Column("B", VariableType.Numeric);
            var derived = new Counting(a);
            a.Values.Add(new VariableContent(1.0));
            // Adding a value to the source A triggers one Update.
            Assert.Equal(1, derived.Updates);

            derived.Replace(b);
            a.Values.Add(new VariableContent(2.0));
            b.Values.Add(new VariableContent(3.0));
            // After Replace, changes to A no longer count, and B's change brings the count to 2.
            Assert.Equal(2, derived.Updates);
        }
    }
}

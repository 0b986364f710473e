using System;

namespace DataModel.Data
{
    /// <summary>
    /// The kinds of change made to a project or a dataset since it was last saved; combined with |=.
    /// </summary>
    [Flags]
    public enum DataChanges
    {
        None = 0,
        Variable = 1 << 0,
        VariableAdded = 1 << 1,
        VariableDelete = 1 << 2,
        VariableMove = 1 << 3,
        Replace = 1 << 4,
        Renamed = 1 << 5,
        AutoGroup = 1 << 6,
        GroupApplied = 1 << 7,
        Ungrouped = 1 << 8,
        UngroupedAll = 1 << 9,
        ExcludeIncludeFilter = 1 << 10,
        VariableFilterCleared = 1 << 11,
        FormatsChanged = 1 << 12,
        MarkedDatasetAsFormat = 1 << 13,
        DatasetAdded = 1 << 14,
        DatasetMoved = 1 << 15,
        DatasetRenamed = 1 << 16,
        DatasetFiltered = 1 << 17,
        Dataset = 1 << 18,
        Datafiles = 1 << 19
    }
}

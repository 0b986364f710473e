/*
 * Builds the row-ordered, filtered snapshot of a dataset that a DataGrid displays, and caches one
 * array of cell contents per variable. Refresh first recomputes the shared SortKeys permutation
 * and the RowFilterKeys exclusion set. It then fills each variable's array through
 * Refresh(Variable, Token): synchronously for visible columns, and on background tasks for the
 * rest when EnableAsyncRefreshing is set. Readers go through the indexers, which block on any
 * pending background task for that variable. DeferRefresh collects requests and replays them on
 * the grid's dispatcher once a one-shot timer fires, so bursts of changes collapse into fewer
 * refreshes.
 */
namespace DatasetGrid
{
    using DataModel.Data.DataFiles.Variables;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using DataModel.Data.DataFiles.Datasets;
    using Timer = System.Timers.Timer;
    using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
    using DataModel.Extensions;
    using DataModel.Data;
    using Utilities.Collections;

    public class DatasetView : INotifyPropertyChanged
    {
        public DataGrid Grid { get; private set; }

        private Dataset Source { get { return Grid.Dataset; } }

        /// <summary>
        /// Holds the cancellation source and task for each background refresh. Each task removes
        /// its own entry when it finishes, and Refresh cancels and clears them all.
        /// </summary>
        private ConcurrentDictionary<Variable, Tuple<CancellationTokenSource, Task>> _asyncRefreshing;

        public bool EnableAsyncRefreshing { get; set; }

        /// <summary>
        /// Maps a view position to a source row index; when no sort is set it is the identity
        /// array.
        /// </summary>
        protected int[] SortKeys { get; private set; }

        /// <summary>
        /// Source row indices hidden by the dataset filter, the per-variable filters or the
        /// distinct option.
        /// </summary>
        protected HashSet<int> RowFilterKeys { get; private set; }

        protected ConcurrentDictionary<Variable, object[]> VariableViews { get; private set; }

        protected Timer DeferTimer { get; private set; }

        /// <summary>
        /// Rows left after removing the excluded ones, clamped so it never goes negative.
        /// </summary>
        public int Count { get { return Math.Max(0, Source.Observations - RowFilterKeys.Count); } }

        public event Action Refreshed;

        public object[] this[Variable Variable]
        {
            get
            {
                // A variable whose array is still being built in the background has an entry here.
                // Blocking on that task makes sure the lookup below finds the finished array.
                Tuple<CancellationTokenSource, Task> ts; _asyncRefreshing.TryGetValue(Variable, out ts);
                if (ts != null) ts.Item2.Wait(); //Wait for any async refreshing to complete
                return VariableViews[Variable];
            }
        }

        /// <summary>
        /// RowIndex is a position in the sorted, filtered view, not a source row, while ColIndex
        /// indexes the dataset's Variables list.
        /// </summary>
        public object this[int ColIndex, int RowIndex]
        {
            get
            {
                Variable Variable = Grid.Dataset.Variables[ColIndex];
                return this[Variable][RowIndex];
            }
        }

        public DatasetView(DataGrid Grid)
        {
            this.Grid = Grid;
            VariableViews = new ConcurrentDictionary<Variable, object[]>();
            EnableAsyncRefreshing = true;
            _asyncRefreshing = new ConcurrentDictionary<Variable, Tuple<CancellationTokenSource, Task>>();
            RowFilterKeys = new HashSet<int>();
            // One-shot 1 ms timer: with AutoReset false it fires once per Start, and DeferRefresh
            // restarts it on each request.
            DeferTimer = new Timer(1);
            DeferTimer.AutoReset = false;
            DeferTimer.Elapsed += DeferTimer_Elapsed;
        }

        /// <summary>
        /// Drops the cached array. Until the variable is refreshed again, the indexer throws
        /// KeyNotFoundException for it.
        /// </summary>
        public void DisposeView(Variable Variable)
        {
            ((IDictionary<Variable, object[]>)VariableViews).Remove(Variable);
        }

        public void Refresh()
        {
            // If another thread holds the lock, the call returns at once without refreshing. The
            // same thread can re-enter, because Monitor is reentrant.
            if (!Monitor.TryEnter(globalRefreshLock)) return;
            try
            {
                //Cleanup any running async refershes, wait for canceling to cleanup
                Task[] tasks = _asyncRefreshing.Values.Select(t => t.Item2).ToArray(); //Cache the tasks
                // Cancelling only signals the tokens. Tasks that have already started stop at
                // their next per-row check in Refresh(Variable, Token).
                foreach (Tuple<CancellationTokenSource, Task> t in _asyncRefreshing.Values)
                    t.Item1.Cancel();
                try
                {
                    // Waits at most 7 seconds, and on timeout the refresh carries on with only a
                    // log entry. Tasks canceled before running make WaitAll throw
                    // AggregateException, which is ignored.
                    if (!Task.WaitAll(tasks, 7000))
                        Grid.LogIfEnabled("Possible deadlock occurred: " + tasks.Length + " tasks cannot be canceled, procceeding anyway");
                }
                catch (AggregateException) { } //All ok
                // A task canceled before it started never removes its entry, and the indexer
                // would wait on it (and throw) for a variable refreshed again below.
                _asyncRefreshing.Clear();

                lock (VariableViews)
                {
                    VariableViews.Clear();

                    // Sort keys are computed before filter keys, and both before any variable is
                    // filled, because Refresh(Variable, Token) reads both.
                    UpdateSortKeys();
                    UpdateRowFilterkeys();

                    if (EnableAsyncRefreshing)
                    {
                        // Visible columns are filled synchronously, so they are ready when
                        // Refreshed is raised. The remaining variables fill in the background, and
                        // the indexer waits for them on demand.
                        IEnumerable<Variable> visibleVars = Grid.VisibleColumns.Select(c => c.Variable);
                        foreach (Variable Variable in visibleVars)
                            Refresh(Variable);
                        foreach (Variable Variable in Source.Variables.Except(visibleVars))
                            RefreshAsync(Variable);
                    }
                    else
                        foreach (Variable Variable in Source.Variables)
                            Refresh(Variable, CancellationToken.None);
                }
                // Raised after the lock on VariableViews is released, while background refreshes
                // may still be running.
                if (Refreshed != null) Refreshed();
            }
            finally
            {
                Monitor.Exit(globalRefreshLock);
            }
        }

        public void RefreshAsync(Variable Variable, Action OnFinish = null)
        {
            CancellationTokenSource ts = new CancellationTokenSource();
            // Passing the token to Task.Run means a task canceled before it starts never runs its
            // body, so neither the refresh nor OnFinish happens.
            Task t = Task.Run(() =>
            {
                Refresh(Variable, ts.Token);
                ((IDictionary<Variable, Tuple<CancellationTokenSource, Task>>)_asyncRefreshing).Remove(Variable);
                if (OnFinish != null) OnFinish();
            }, ts.Token);
            _asyncRefreshing[Variable] = new Tuple<CancellationTokenSource, Task>(ts, t);
        }

        public void Refresh(Variable Variable)
        {
            Refresh(Variable, CancellationToken.None);
        }

        /// <summary>
        /// For each view position, takes the source row from SortKeys, skips rows in RowFilterKeys,
        /// and converts the content through DataFormat while keeping index, comments and color.
        /// Example: with 5 values, SortKeys [4,2,0,1,3] and RowFilterKeys {2}, the array has 4
        /// slots holding source rows 4, 0, 1 and 3.
        /// </summary>
        public void Refresh(Variable Variable, CancellationToken Token)
        {
            //Apply sorting and filtering
            int count = 0;
            VariableContent[] values = new VariableContent[Variable.Values.Count - RowFilterKeys.Count];
            for (int ind = 0; ind < Variable.Values.Count; ind++)
            {
                // A null or empty SortKeys means source order.
                int srcInd = SortKeys == null || SortKeys.Length == 0 ? ind : SortKeys[ind];
                if (RowFilterKeys.Contains(srcInd)) continue;
                values[count] = Variable.Values[srcInd];

                if (Variable.DataFormat != null)
                {
                    VariableContent v = values[count];
                    object o = Variable.DataFormat.GetValue(values[count].Content);
                    values[count] = new VariableContent(o, v.Index, v.Comments, v.Color);
                }

                // On cancellation the method returns before storing, so no new array is kept for
                // this variable.
                if (Token != CancellationToken.None && Token.IsCancellationRequested)
                    return; //Don't continue if the operation has been canceled

                count++;
            }

            VariableViews[Variable] = values;
        }

        /// <summary>
        /// Pending deferred requests, where a null variable means a full Refresh. Access is guarded
        /// by locking the list itself.
        /// </summary>
        private List<Tuple<Variable, bool, Action>> DeferredRefreshes = new List<Tuple<Variable, bool, Action>>();
        private object globalRefreshLock = new object();
        public void DeferRefresh()
        {
            DeferRefresh(null, false, null);
        }

        /// <summary>
        /// Each call restarts the timer, so requests closer together than 1 ms are replayed
        /// together. A full refresh (null variable) discards pending per-variable requests. A
        /// per-variable request is dropped when a full refresh or the same variable is already
        /// pending. Example: requests for A, B, then null leave only the full refresh.
        /// </summary>
        public void DeferRefresh(Variable Variable, bool IsAsync, Action OnFinish)
        {
            lock (DeferredRefreshes)
            {
                if (DeferTimer.Enabled)
                    DeferTimer.Stop();
                DeferTimer.Start();
                if (Variable == null)
                    DeferredRefreshes.Clear();
                else if (DeferredRefreshes.FirstOrDefault(t => t.Item1 == null || t.Item1 == Variable) != null)
                    return;
                DeferredRefreshes.Add(new Tuple<Variable, bool, Action>(Variable, IsAsync, OnFinish));
            }
        }

        private void DeferTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer fires on a thread-pool thread. Invoke runs the replay on the grid's
            // dispatcher thread and blocks until it finishes.
            Grid.Dispatcher.Invoke((Action)delegate
            {
                foreach (Tuple<Variable, bool, Action> t in DeferredRefreshes)
                    if (t.Item1 == null)
                        Refresh();
                    else if (!t.Item2)
                        Refresh(t.Item1);
                    else
                        RefreshAsync(t.Item1, t.Item3);
                lock (DeferredRefreshes)
                {
                    DeferredRefreshes.Clear();
                }
            });
        }

        /// <summary>
        /// Return a new dataset from the current view, including applied sorting and filtering
        /// (similar to what a copy selection would be)
        /// </summary>
        public Dataset ToDataset()
        {
            // Only variables that currently have a cached array are included, ordered by their
            // position in the source dataset. Each is a copy whose values are new VariableContent
            // instances made from the view entries.
            Dataset ds = new Dataset("View", new Variable[0]);
            foreach (var kv in VariableViews.OrderBy(kv => Grid.Dataset.Variables.IndexOf(kv.Key))) //Order matters!!
            {
                Variable Variable = kv.Key.Copy();
                Variable.Values = new BulkObservableCollection<VariableContent>(kv.Value.Select(v => new VariableContent(v)));
                ds.Variables.Add(Variable);
            }
            return ds;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(PropName));
        }

        /// <summary>
        /// Updates the cached sorting keys - very important for sorting stuff
        /// </summary>
        public void UpdateSortKeys()
        {
            if (Source.SortDescriptions.Count == 0)
            {//No need for sorting, just cache empty ranges
                SortKeys = Enumerable.Range(0, Source.Observations).ToArray();
                return;
            }

            //Sort by variable order in the sortby list
            DataRow[] rows = Source.SortDescriptions.Select(sd => sd.Variable).ToRows();
            // The ordering reads r.Values[i] as the value of the i-th sort description's variable
            // and r.Index as the source row. The first description sets the primary order, and
            // later ones break ties.
            IOrderedEnumerable<DataRow> ordered;
            if (Source.SortDescriptions[0].Ascending)
                ordered = rows.OrderBy(r => r.Values[0]);
            else
                ordered = rows.OrderByDescending(r => r.Values[0]);
            for (int i = 1; i < Source.SortDescriptions.Count; i++)
            {
                // The lambda needs its own copy: the ordering is evaluated lazily at ToArray, when
                // the loop variable i already equals the description count.
                int sortDescInd = i; //Copy integer
                if (Source.SortDescriptions[i].Ascending)
                    ordered = ordered.ThenBy(r => r.Values[sortDescInd]);
                else
                    ordered = ordered.ThenByDescending(r => r.Values[sortDescInd]);
            }
            SortKeys = ordered.Select(r => r.Index).ToArray();
        }
        
        /// <summary>
        /// Updates the cached row filtering keys - very important for filtering stuff
        /// </summary>
        private void UpdateRowFilterkeys()
        {
            // The dataset-level filter goes first. When its cache is disabled, the set returned by
            // Apply becomes RowFilterKeys itself; otherwise its rows are copied into the existing
            // set.
            if (Source.Filter != null && Source.Filter.IsEnabled)
            {
                if (Source.Filter.CacheIsDisabled)
                    RowFilterKeys = Source.Filter.Apply(Source);
                else
                {
                    RowFilterKeys.Clear();
                    foreach (int r in Source.Filter.Apply(Source))
                        RowFilterKeys.Add(r);
                }
            }
            else RowFilterKeys.Clear();

            //Now apply variable filters
            IEnumerable<Variable> vars = Source.Variables;
            // When EnableFilterHidden is set, hidden variables' filters also exclude rows.
            if (Grid.EnableFilterHidden)
                vars = vars.Concat(Source.HiddenVariables);
            foreach (Variable Variable in vars) //Loop through all variables and apply their filters
            {
                if (Variable.ExcludeFilters.Count == 0 && string.IsNullOrEmpty(Variable.ContentsFilter)) continue; //No need
                for (int r = 0; r < Variable.Values.Count; r++)
                {
                    if (RowFilterKeys.Contains(r)) continue;
                    bool contains = false;
                    object content = Variable.Values[r].Content;
                    // A contents filter takes precedence over exclude filters, and only the
                    // contents filter sees the DataFormat-converted value. A true result excludes
                    // the row.
                    if(!string.IsNullOrEmpty(Variable.ContentsFilter))
                    {
                        if(Variable.DataFormat != null)
                            content = Variable.DataFormat.GetValue(content);
                        contains = Variable.ApplyContentsFilter(Variable.ContentsFilter, content.ToString());
                    }
                    else contains = Variable.ApplyExcludeFilters(Variable.ExcludeFilters, content.ToString());
                    if (contains) RowFilterKeys.Add(r);
                }
            }

            //Lastly apply distinct filter
            if (Grid.IsDistinct)
            {
                int len = Source.Observations;
                HashSet<string> cont = new HashSet<string>();
                for (int i = 0; i < len; i++)
                {
                    if (RowFilterKeys.Contains(i)) continue; //Skip those allready excluded
                    //Create a collection of all values for this particular row, each prefixed with its length
                    string row = string.Concat(Source.Variables.Select(v => { string s = v.Values[i].Content.ToString(); return s.Length + ":" + s; }));
                    // The first row with a given joined value stays visible, and every later
                    // identical row is excluded. The length prefix keeps "ab","c" and "a","bc"
                    // apart as "2:ab1:c" and "1:a2:bc".
                    if (cont.Contains(row))
                        RowFilterKeys.Add(i);
                    cont.Add(row);
                }
            }

            // Count depends on RowFilterKeys, so bindings are notified after the set changes.
            OnPropertyChanged(nameof(Count)); //Count has been changed
        }
    }
}

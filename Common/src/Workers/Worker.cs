/*
 * Runs Work items synchronously or on pool threads, tracks which are in progress, and exposes one
 * Status for the worker. DoWork adds the item to the shared WorkList under a lock, takes Status
 * from that item, runs its Action, then removes it and reverts to IDLE once the list is empty.
 * Both async methods wrap DoWork and hand its result to an optional callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Common.Workers {
    public class Worker : INotifyPropertyChanged {
        private WorkStatus _status;

        public List<Work> WorkList { get; protected set; }
        public WorkStatus Status {
            get {
                return _status;
            }
            set {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        public event Action<Work> StatusChanged;

        public Worker() {
            WorkList = new List<Work>();
        }

        public void DoWork(Work Work) {
            object robj;
            DoWork(Work, out robj);
        }

        public void DoWork(Work Work, out object Result) {
            // Locking WorkList lets concurrent async calls share it; Status then reflects the most
            // recently started item, not necessarily one still running.
            lock (WorkList) {
                WorkList.Add(Work);
            }

            SetStatus(Work);
            try {
                Result = Work.Action();
            } finally {
                lock (WorkList) {
                    WorkList.Remove(Work);

                    if (WorkList.Count == 0) {
                        SetStatus(null);
                    }
                }
            }
        }

        /// <summary>
        /// The started task is not returned, so an exception from DoWork goes unobserved and
        /// OnFinish never runs.
        /// </summary>
        public void DoWorkAsync(Work Work, Action<object> OnFinish = null) {
            Task.Factory.StartNew(() => {
                object o;
                DoWork(Work, out o);
                if (OnFinish != null) OnFinish(o);
            });
        }

        public async Task DoWorkAsyncAwait(Work Work, Action<object> OnFinish = null) {
            await Task.Run(() => {
                object o;
                DoWork(Work, out o);
                if (OnFinish != null) OnFinish(o);
            });
        }

        public void SetStatus(Work Work) {
            Status = Work != null ? Work.Status : WorkStatus.IDLE;
            if (StatusChanged != null) StatusChanged(Work);
        }

        #region INotifyPropertyChanged Support

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string PropName) {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(PropName));
        }

        #endregion
    }
}

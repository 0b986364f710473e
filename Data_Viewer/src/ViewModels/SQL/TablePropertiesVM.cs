/*
 * View model for a SQL table's properties panel. The constructor subscribes to the event
 * aggregator's PubSubEvent of DatasetProperties. Each published value sets TableName from its Name
 * and replaces Properties, and both raise PropertyChanged. Location, DateCreated and DateModified
 * are not touched by the subscription and change only when set from outside.
 */
using Data_Viewer.ViewModels.SQL;
using Microsoft.Practices.Prism.PubSubEvents;
using System;
using System.ComponentModel;

namespace Data_Viewer.ViewModels.SQL
{
    public class TablePropertiesVM : INotifyPropertyChanged
    {
        private IEventAggregator iEventAggregator;

        private SQLExecuterVM.DatasetProperties _properties;
        public SQLExecuterVM.DatasetProperties Properties {
            get { return _properties; }
            set { _properties = value; OnPropertyChanged("Properties"); }
        }

        private string _tableName;
        public string TableName {
            get { return _tableName; }
            set { _tableName = value; OnPropertyChanged("TableName"); }
        }

        private string _location;
        public string Location {
            get { return _location; }
            set { _location = value; OnPropertyChanged("Location"); }
        }

        private DateTime _dateCreated;
        public DateTime DateCreated {
            get { return _dateCreated; }
            set { _dateCreated = value; OnPropertyChanged("DateCreated"); }
        }

        public DateTime _dateModified;
        public DateTime DateModified {
            get { return _dateModified; }
            set { _dateModified = value; OnPropertyChanged("DateModified"); }
        }


        public TablePropertiesVM(IEventAggregator iEventAggregator)
        {
            this.iEventAggregator = iEventAggregator;
            // With Prism's default subscription options, this handler runs on the publisher's
            // thread. The returned token is kept only in a local variable.
            var subs = this.iEventAggregator.GetEvent<PubSubEvent<SQLExecuterVM.DatasetProperties>>().Subscribe(properties => {
                // TableName is set before Properties, so their change notifications fire in that
                // order.
                this.TableName = properties.Name;
                this.Properties = properties;

            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string PropName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}

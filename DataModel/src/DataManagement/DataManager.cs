using System;
using System.Collections.Generic;
using System.Linq;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Variables;
using DataModel.Data.DataManagement.Actions;
using DataModel.Data.Formats;
using DataModel.Data.Formats.Readers;
using DataModel.Extensions;
using Utilities;
using Utilities.Collections;

namespace DataModel.Data.DataManagement
{
    /// <summary>
    /// Runs data actions, raises events around each one and records them for undo; also holds the
    /// project, its last saved snapshot and the format and file readers.
    /// </summary>
    public class DataManager : ActionManager, ISerializable
    {
        private Project _project;
        private List<DataFormat> _dataFormats;
        private DataActionExecuteArgs _curExecArgs;

        #region Events

        public event Action<object, DataActionExecuteArgs> PreExecute;
        public event Action<object, DataActionExecuteArgs> Executed;

        #endregion Events

        #region Public Properties

        /// <summary>
        /// Replacing the project drops the saved snapshot, so nothing compares against a different
        /// project's save, and reloads formats from the new project.
        /// </summary>
        public Project Project
        {
            get { return _project; }
            set 
            { 
                _project = value;
                LastSavedProject = null;
                RefreshDataFormats();
                OnPropertyChanged("Project");
            }
        }

        public Project LastSavedProject { get; protected set; }

        public List<IDataFormatReader> FormatReaders { get; protected set; }
        public List<DataFileIO> FileReaders { get; protected set; }
        public List<DataFileIO> FileWriters { get; protected set; }

        /// <summary>
        /// Each assignment pushes the new format list to every variable in the project, so
        /// variables always match the current list, even when it is null.
        /// </summary>
        public List<DataFormat> DataFormats
        {
            get { return _dataFormats;}
            protected set
            {
                _dataFormats = value;

                if(Project != null)
                {
                    foreach(Variable variable in Project.AllVariables())
                    {
                        variable.UpdateApplicableFormat(_dataFormats);
                    }
                }

                OnPropertyChanged("DataFormats");
            }
        }

        #endregion Public Properties

        #region Constructors

        public DataManager()
        {
            FormatReaders = new List<IDataFormatReader>();
            FileReaders = new List<DataFileIO>();
            FileWriters = new List<DataFileIO>();

            // Must come after the reader lists are created, because the setter refreshes formats
            // using FormatReaders.
            Project = new Project();
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Keeps a copy of the project as the saved state and clears change flags on the project
        /// and on each visible dataset; hidden datasets keep their flags.
        /// </summary>
        public void SaveProject()
        {
            LastSavedProject = Project.Copy();
            Project.Changes = DataChanges.None;

            foreach (var dataset in Project.Datasets)
            {
                dataset.Changes = DataChanges.None;
            }
        }

        public void RefreshDataFormats()
        {
            DataFormats = GetDataFormats(_project);
        }

        /// <summary>
        /// Returns null when there is no project or it has no formats; otherwise the project
        /// refreshes its formats from the registered readers first.
        /// </summary>
        protected List<DataFormat> GetDataFormats(Project Project)
        {
            if(Project == null || Project.Formats == null)
            {
                return null;
            }

            Project.RefreshFormats(FormatReaders.ToArray());

            return Project.Formats;
        }

        #endregion Methods

        #region Action Execution

        /// <summary>
        /// Executes the given action
        /// </summary>
        /// <param name="Action">the action to execute</param>
        public void Execute(DataAction Action)
        {
            // The finally block clears the args only when the outermost action finishes, so nested
            // executions share one args object whose Source is the first action.
            try
            {
                // Setup the action executing args 
                // (If this execution occurs inside another execution then we want to keep the original args)
                if (_curExecArgs == null)
                {
                    _curExecArgs = new DataActionExecuteArgs(Action);
                }

                // Keep track of this manager
                Action.Manager = this;

                // Raise the pre execute event
                if (PreExecute != null)
                {
                    PreExecute(this, _curExecArgs);

                    // If the arg's handled flag is set to true then we aren't going to go any further
                    // Skip the execution and the post execute event
                    if (_curExecArgs.Handled)
                    {
                        // A handled action is neither executed nor added to the undo history.
                        return;
                    }
                }

                // Perform the action
                Action.Execute();

                // Raise post execute event
                if (Executed != null)
                {
                    Executed(this, _curExecArgs);
                }

                // Now keep track of this action for possible undo later
                AddAction(Action);
            }
            finally
            {
                // The source action has finished execution so clear out the event args
                if (_curExecArgs.Source == Action)
                {
                    _curExecArgs = null;
                }
            }
        }

        #endregion Action Execution

        #region Static Methods

        /// <summary>
        /// Shared instance created when the class is first used; it starts with an empty project
        /// and no readers.
        /// </summary>
        public static DataManager Default = new DataManager();

        #endregion Static Methods

        #region IO

        public void Write(DataBinaryWriter Writer)
        {
        }

        public void Read(DataBinaryReader Reader)
        {
        }

        #endregion IO
    }

    /// <summary>
    /// Passed to PreExecute and Executed handlers; setting Handled in PreExecute cancels the
    /// action.
    /// </summary>
    public class DataActionExecuteArgs
    {
        #region Public Fields

        public bool Handled;
        public DataAction Action;
        /// <summary>
        /// This is used for constructing an action out of multiple actions. The source action would be the one
        /// a user actually takes where the action action is the action built as a result of it.
        /// </summary>
        public DataAction Source;

        #endregion Public Fields

        #region Constructors

        /// <summary>
        /// A single action is its own source.
        /// </summary>
        public DataActionExecuteArgs(DataAction Action) : this(Action, Action) { }

        public DataActionExecuteArgs(DataAction Source, DataAction Action)
        {
            this.Action = Action;
            this.Source = Source;
        }

        #endregion Constructors
    }
}

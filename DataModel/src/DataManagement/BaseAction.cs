/*
 * Root of the undoable action hierarchy. Each action supplies Execute, Undo and IsValid, a
 * Description for display, and a DataChange value that records the kind of change made by
 * executing it. Its own Write and Read do nothing.
 */
using DataModel.Data.DataFiles.IO;

namespace DataModel.Data.DataManagement
{
    public abstract class BaseAction : ISerializable
    {
        #region Public Properties

        public string Description { get; set; }

        /// <summary>
        /// Changes that occur on a project or represent
        /// </summary>
        public DataChanges DataChange { get; set; }

        #endregion Public Properties

        #region Constructors

        protected BaseAction() { }

        #endregion Constructors

        #region Public Methods

        public abstract void Undo();
        public abstract void Execute();
        public abstract bool IsValid();

        #endregion Public Methods

        #region IO

        public void Write(DataBinaryWriter Writer)
        {
        }

        public void Read(DataBinaryReader Reader)
        {
        }

        #endregion IO
    }
}

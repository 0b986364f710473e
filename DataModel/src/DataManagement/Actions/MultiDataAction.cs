using System.Collections.Generic;
using System.Linq;
using DataModel.Data.DataFiles.IO;

namespace DataModel.Data.DataManagement.Actions
{
    /// <summary>
    /// Several actions run and undone as one step. The children run directly, not through the
    /// manager, so only this action enters the undo history.
    /// </summary>
    public class MultiDataAction : DataAction, ISerializable
    {
        #region Public Properties

        public DataAction[] Actions { get; protected set; }

        /// <summary>
        /// The same actions as <see cref="Actions"/>.
        /// </summary>
        public IEnumerable<DataAction> ActionsList
        {
            get { return Actions; }
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// The first argument is ignored.
        /// </summary>
        public MultiDataAction(object Dummy, params DataAction[] Actions)
        {
            this.Actions = Actions;
            Description = string.Join("; ", Actions.Select(a => a.Description));
        }

        #endregion Constructors

        public override void Execute()
        {
            DataChange = DataChanges.None;
            foreach (DataAction action in Actions)
            {
                action.Manager = Manager;
                action.Execute();
                DataChange |= action.DataChange;
            }
        }

        /// <summary>
        /// Undoes the children last to first.
        /// </summary>
        public override void Undo()
        {
            foreach (DataAction action in Actions.Reverse())
            {
                action.Undo();
            }
        }

        public override bool IsValid()
        {
            return Manager != null && Actions.All(a =>
            {
                a.Manager = Manager;
                return a.IsValid();
            });
        }

        #region IO

        public void Write(DataBinaryWriter Writer)
        {
            Writer.Write(Actions);
        }

        public void Read(DataBinaryReader Reader)
        {
            Actions = Reader.ReadMany<DataAction>().ToArray();
        }

        #endregion IO
    }
}

/*
 * Base for actions that run against a DataManager; the Manager property gives subclasses access to
 * the project in Execute and IsValid.
 */
namespace DataModel.Data.DataManagement.Actions
{
    public abstract class DataAction : BaseAction
    {
        #region Public Properties

        public DataManager Manager { get; set; }

        #endregion Public Properties

        #region Constructors

        public DataAction(){}
        public DataAction(DataManager Manager)
        {
            this.Manager = Manager;
        }

        #endregion Constructors
    }
}

using System;

namespace Data_Viewer.Commands
{
    /// <summary>
    /// The compare window's command; its action takes no parameter.
    /// </summary>
    public class DataCompareCommands : ExecuteCommands
    {
        public DataCompareCommands(Action execute, bool canExecute) : base(p => execute(), canExecute)
        {
        }
    }
}

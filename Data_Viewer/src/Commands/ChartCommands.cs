using System;

namespace Data_Viewer.Commands
{
    /// <summary>
    /// The chart window's commands.
    /// </summary>
    public class ChartCommands : ExecuteCommands
    {
        public ChartCommands(Action<object> execute, bool canExecute) : base(execute, canExecute)
        {
        }
    }
}

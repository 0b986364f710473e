using System;

namespace Common.Workers
{
    /// <summary>
    /// Defines a task to be performed on a Background worker.
    /// </summary>
    public class Work
    {
        /// <summary>
        /// Gets or sets the message to display to the user whilst this work is performed.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the type of work being performed.
        /// </summary>
        public WorkStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the action to perform in the context of this work.
        /// </summary>
        public Func<object> Action { get; set; }

        /// <summary>
        /// Gets the result of performing the work.
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// Creates a new Work class.
        /// </summary>
        public Work() { }

        /// <summary>
        /// Creates a new Work class, with the specified string, work type, and action without a return value.
        /// </summary>
        /// <param name="Text">The message to display to the user about what work is performed.</param>
        /// <param name="Status">The type of work being performed.</param>
        /// <param name="Action">The action that will be performed.</param>
        public Work(string Text, WorkStatus Status, Action Action) : this()
        {
            this.Text = Text;
            this.Status = Status;
            // Wraps the void action so every Work exposes a Func<object>; the result of such work
            // is always null.
            this.Action = delegate
            {
                Action();
                return null;
            };
        }

        /// <summary>
        /// Creates a new Work class, with the specified string, work type, and action with a return value.
        /// </summary>
        /// <param name="Text">The message to display to the user about what work is performed.</param>
        /// <param name="Status">The type of work being performed.</param>
        /// <param name="Action">The action that will be performed.</param>
        public Work(string Text, WorkStatus Status, Func<object> Action) : this()
        {
            this.Text = Text;
            this.Status = Status;
            this.Action = Action;
        }
    }
}

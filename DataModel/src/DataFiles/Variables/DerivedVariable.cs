using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.DataFiles.Datasets;

namespace DataModel.Data.DataFiles.Variables
{
    /// <summary>
    /// Represents a derived variable, i.e. a variable that takes its values from other variables.
    /// </summary>
    public abstract class DerivedVariable : Variable, IVariableReferenceHolder
    {
        #region Private fields
        /// <summary>
        /// Keeps the variables whose Values events this instance is subscribed to. A Reset event
        /// carries no old items, so this list is the only way to unsubscribe them.
        /// </summary>
        private readonly List<Variable> _boundVariables = new List<Variable>();
        private VariableReferencesCollection _references;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new derived variable with no references.
        /// </summary>
        public DerivedVariable()
        {
            // The setter subscribes, so references added later, including those added by the
            // other constructor, get bound.
            References = new VariableReferencesCollection();
        }

        /// <summary>
        /// Constructs a new derived variable with the given references
        /// </summary>
        /// <param name="Dataset">the dataset of the variable.</param>
        /// <param name="Dependencies">the variables to be referenced.</param>
        public DerivedVariable(Dataset Dataset, params Variable[] Dependencies) : this()
        {
            foreach (Variable dependency in Dependencies)
            {
                References.Add(new VariableReference(dependency));
            }
        }

        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the references of this derived variable.
        /// </summary>
        public VariableReferencesCollection References
        {
            get { return _references; }
            protected set
            {
                // The subscription moves to the new collection, and its resolved references are
                // bound in place of the old ones.
                if (_references != null)
                {
                    _references.CollectionChanged -= Dependencies_CollectionChanged;
                }
                _references = value;
                if (_references != null)
                {
                    _references.CollectionChanged += Dependencies_CollectionChanged;
                }
                Rebind();
                OnPropertyChanged("References");
            }
        }

        /// <summary>
        /// Gets or sets the variable type of this variable. Since this is a derived variable,
        /// the type is always <see cref="VariableType.Derived"/> and cannot be changed.
        /// </summary>
        public override VariableType Type
        {
            get { return VariableType.Derived; }
            set
            {
                // Setting Derived is accepted and does nothing. Any other type throws.
                if (value != VariableType.Derived)
                {
                    throw new NotSupportedException("Cannot change variable type of a derived variable; it is always of type Derived");
                }
            }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Updates the values of this variable. If any references have been removed, this has no effect.
        /// </summary>
        public abstract void Update();

        /// <summary>
        /// Resolves references of this variable.
        /// </summary>
        /// <param name="Dataset">the dataset of this variable.</param>
        public abstract void Resolve(Dataset Dataset);

        /// <summary>
        /// Validates the integrity of this variable. This method is mainly used to check if any references have been
        /// removed.
        /// </summary>
        /// <returns>true if the instance validates, otherwise false.</returns>
        public abstract bool Validate();

        /// <summary>
        /// Serializes this instance using the given <see cref="DataBinaryWriter"/>.
        /// </summary>
        /// <param name="Writer">the <see cref="DataBinaryWriter"/> to use for serialization.</param>
        public override void Write(DataBinaryWriter Writer)
        {
            // Base fields are written first, then the references. Read must consume them in the
            // same order.
            base.Write(Writer);

            Writer.Write(References);
        }

        /// <summary>
        /// Deserializes this instance using the given <see cref="DataBinaryReader"/>.
        /// </summary>
        /// <param name="Reader">the <see cref="DataBinaryReader"/> to use for deserialization.</param>
        public override void Read(DataBinaryReader Reader)
        {
            base.Read(Reader);

            References = new VariableReferencesCollection(null, Reader.ReadMany<VariableReference>().ToArray());
        }

        public event Action<DerivedVariable> Updated;
        #endregion

        #region Protected members

        /// <summary>
        /// Copies this instance to the given <see cref="Variable"/>.
        /// </summary>
        /// <param name="Variable">the <see cref="Variable"/> to copy this instance to.</param>
        protected override void CopyTo(Variable Variable)
        {
            base.CopyTo(Variable);

            ((DerivedVariable) Variable).References = new VariableReferencesCollection(References.ToArray());
        }

        /// <summary>
        /// Throws the <see cref="Updated"/> event.
        /// </summary>
        protected void OnUpdated()
        {
            // Does nothing when no handler is attached.
            if (Updated != null) Updated(this);
        }

        #endregion

        #region Private members
        
        private void Dependencies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Move is not handled, so a reorder leaves the bindings as they are. References not
            // resolved yet have no variable to bind.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (VariableReference newReference in e.NewItems)
                    {
                        if (newReference.Variable != null) Bind(newReference.Variable);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (VariableReference oldReference in e.OldItems)
                    {
                        if (oldReference.Variable != null) Unbind(oldReference.Variable);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (VariableReference oldReference in e.OldItems)
                    {
                        if (oldReference.Variable != null) Unbind(oldReference.Variable);
                    }
                    foreach (VariableReference newReference in e.NewItems)
                    {
                        if (newReference.Variable != null) Bind(newReference.Variable);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    Rebind();
                    break;
            }
        }

        /// <summary>
        /// Unbinds every bound variable, then binds every resolved reference.
        /// </summary>
        private void Rebind()
        {
            // A snapshot is needed because Unbind removes entries from _boundVariables during the
            // loop.
            foreach (Variable oldVariable in _boundVariables.ToArray())
            {
                Unbind(oldVariable);
            }
            if (_references != null)
            {
                foreach (VariableReference reference in _references.Where(r => r.Variable != null))
                {
                    Bind(reference.Variable);
                }
            }
        }

        /// <summary>
        /// Binds this variable to the given <see cref="Variable"/> so it is told to update its values
        /// whenever the other variable is changed (by adding, removing, or changing the values of the other variable).
        /// </summary>
        /// <param name="Variable">the <see cref="Variable"/> to bind to.</param>
        private void Bind(Variable Variable)
        {
            // There is no duplicate check. Binding the same variable twice subscribes twice and
            // runs Update twice per change, and each Unbind removes only one subscription.
            _boundVariables.Add(Variable);
            Variable.Values.CollectionChanged += Values_CollectionChanged;
        }

        /// <summary>
        /// Unbinds this variable from the given <see cref="Variable"/>.
        /// </summary>
        /// <param name="Variable">the <see cref="Variable"/> to unbind from.</param>
        private void Unbind(Variable Variable)
        {
            _boundVariables.Remove(Variable);
            Variable.Values.CollectionChanged -= Values_CollectionChanged;
        }

        /// <summary>
        /// Every change notification, whatever its action, triggers a full Update.
        /// </summary>
        private void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Update();
        }
        #endregion
    }
}

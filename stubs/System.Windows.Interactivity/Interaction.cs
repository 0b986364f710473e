// Stands in for System.Windows.Interactivity's Interaction (the attached Behaviors collection) and
// BehaviorCollection.
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// The attached property <c>Interaction.Behaviors</c>: XAML adds behaviours to the collection that
    /// <see cref="GetBehaviors"/> returns, and each is attached to the object that holds the collection.
    /// </summary>
    public static class Interaction
    {
        // Registered under another name, so XAML goes through GetBehaviors and never sets the value itself.
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            BehaviorCollection behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }

    /// <summary>
    /// The behaviours of one object: those added are attached to it, those removed are detached.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject associatedObject;

        internal BehaviorCollection(DependencyObject associatedObject)
        {
            this.associatedObject = associatedObject;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            if (e.NewItems != null)
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(associatedObject);
        }
    }
}

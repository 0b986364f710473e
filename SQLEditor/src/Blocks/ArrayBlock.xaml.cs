/*
 * Edits a parenthesised list of values, keeping one ArrayElement per entry in an observable
 * collection that an items control renders. Each element's editor is reached through its generated
 * container, whose StackPanel holds the value block as its second child. HasValue and ToSQL both
 * walk that visual tree, so they depend on the containers having been generated. A removal event
 * raised by an element's value block deletes that element's entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CommonWPF.Extensions;
using CommonWPF.Views;
using System.Collections.ObjectModel;
using SQLProcessing.Expressions;

namespace SQLEditor.Blocks
{
    public partial class ArrayBlock : BaseBlock
    {
        /// <summary>
        /// The property is registered without a default value, so each instance gets its own
        /// collection in the constructor rather than sharing one.
        /// </summary>
        public static readonly DependencyProperty ElementsProperty = DependencyProperty.Register("Elements", typeof(ObservableCollection<ArrayElement>), typeof(ArrayBlock));
        public ObservableCollection<ArrayElement> Elements
        {
            get { return (ObservableCollection<ArrayElement>)GetValue(ElementsProperty); }
            set { SetValue(ElementsProperty, value); }
        }
        public override bool HasValue
        {
            get
            {
                // Returns true as soon as any element's value block has a value. It returns false
                // if a container or its StackPanel is not generated yet, or if the list is empty.
                for (int i = 0; i < Elements.Count; i++)
                {
                    ContentPresenter Cp = IC.ItemContainerGenerator.ContainerFromItem(Elements[i]) as ContentPresenter;
                    if (Cp == null)
                    {
                        return false;
                    }
                    StackPanel Sp = Cp.FindChild<StackPanel>();
                    if (Sp == null)
                    {
                        return false;
                    }
                    // The value block sits at index 1 of the element's StackPanel.
                    if ((Sp.Children[1] as ValueBlock).HasValue)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public ArrayBlock()
        {
            // A new array starts with a single element that cannot be removed.
            Elements = new ObservableCollection<ArrayElement> { new ArrayElement { IsRemovable = false } };
            InitializeComponent();
            Foreground = new SolidColorBrush(Colors.Wheat);
            FriendlyName = "Array";
        }

        /// <summary>
        /// One element per value of the given array, each holding the value's text; the first one
        /// cannot be removed.
        /// </summary>
        public ArrayBlock(SQLProcessing.Expressions.Array Array)
            : this()
        {
            // The default element is dropped so the parsed values replace it. For values (1, 2,
            // 3), the first element gets IsRemovable false because Count is still 0 when it is
            // added; the other two get true.
            Elements.Clear();
            foreach (var Inner in Array.InnerExpressions)
            {
                Elements.Add(new ArrayElement { Value = ValueBlock.GetText(Inner), IsRemovable = Elements.Count > 0 });
            }
        }

        protected override void OnAdd()
        {
        }

        private void ValueBlock_Removed(object sender, RoutedEventArgs e)
        {
            ValueBlock B = (ValueBlock)sender;
            // The element is the value block's DataContext, so removing it from Elements removes
            // its row from the items control.
            Elements.Remove((ArrayElement)B.DataContext);
        }

        public override string ToSQL()
        {
            string[] Elems = new string[Elements.Count];
            for (int i = 0; i < Elements.Count; i++)
            {
                // Every element's container must already be generated, and its StackPanel must
                // hold a BaseBlock at index 1.
                BaseBlock B = (IC.ItemContainerGenerator.ContainerFromItem(Elements[i]) as ContentPresenter).FindChild<StackPanel>().Children[1] as BaseBlock;
                Elems[i] = B.ToSQL();
            }
            // Two elements whose SQL is A and B produce "(A, B)"; an empty list produces "()".
            return "(" + string.Join(", ", Elems) + ")";
        }

        private void BlockDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            OnRemove();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // New elements are created without setting IsRemovable, so they keep ArrayElement's
            // default.
            Elements.Add(new ArrayElement());
        }
    }
}

/*
 * Keeps a row of StashedPanel tabs in ItemsContainer for the panes of one or more dock panels.
 * Setting DockPanel decides how it is watched. When its item template builds a WindowDockPanel,
 * the container follows its Items and binds each nested panel as it is added; otherwise the dock
 * panel itself is bound. Additions to a bound panel create tabs, or reuse a frozen tab holding the
 * same data context, and removals delete unfrozen tabs. Replacing a bound panel's whole Items
 * collection moves the subscription and replays the new collection as one addition.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DockableWindows.Stashing
{
    /// <summary>
    /// Interaction logic for StashedPanelsContainer.xaml
    /// </summary>
    public partial class StashedPanelsContainer : UserControl
    {
        #region DependencyProperties

        public static readonly DependencyProperty DockPanelProperty = DependencyProperty.Register("DockPanel", typeof(WindowDockPanel), typeof(StashedPanelsContainer), new PropertyMetadata(null, DockPanelPropertyChanged));


        #endregion DependencyProperties

        public WindowDockPanel DockPanel
        {
            get
            {
                return (WindowDockPanel)GetValue(DockPanelProperty);
            }

            set
            {
                SetValue(DockPanelProperty, value);
            }
        }

        /// <summary>
        /// Dock panels whose item collections are watched, in bind order; that order decides which
        /// panel is asked first when a pane is looked up.
        /// </summary>
        protected List<WindowDockPanel> BoundDockPanels { get; private set; }

        public StashedPanelsContainer()
        {
            BoundDockPanels = new List<WindowDockPanel>();
            InitializeComponent();
        }

        #region Protected Methods

        
        protected void Add(int Index, WindowPane Pane)
        {
            StashedPanel SP = new StashedPanel(Pane, this);
            // An index of -1 appends: with three tabs present, the new tab is inserted at index 3.
            if (Index == -1) 
            {
                Index = ItemsContainer.Children.Count;
            }
            ItemsContainer.Children.Insert(Index, SP);
        }

        protected void Remove(StashedPanel Panel)
        {
            ItemsContainer.Children.Remove(Panel);
        }

        #endregion Protected Methods

        #region Event Handlers

        private static void DockPanelPropertyChanged(DependencyObject Sender, DependencyPropertyChangedEventArgs Args)
        {
            StashedPanelsContainer Self = (StashedPanelsContainer)Sender;
            WindowDockPanel OldDockPanel = Args.OldValue as WindowDockPanel;
            WindowDockPanel NewDockPanel = Args.NewValue as WindowDockPanel;
            if (OldDockPanel != null)
            {
                // The template is checked again so the old panel is unhooked in the same way it
                // was hooked; unhooking a nested-template panel removes only its collection
                // handler.
                if (!Is2DDockPanel(OldDockPanel))
                {
                    Self.Unbind(OldDockPanel);
                }
                else 
                {
                    OldDockPanel.Items.CollectionChanged -= Self.DockPanelItemsChange2D;
                }
            }
            if (NewDockPanel != null)
            {
                if (!Is2DDockPanel(NewDockPanel))
                {
                    Self.Bind(NewDockPanel);
                }
                else 
                {
                    // For such a panel, nested panels are bound only as its Items report
                    // additions.
                    NewDockPanel.Items.CollectionChanged += Self.DockPanelItemsChange2D;
                }
            }
        }

        private void Bind(WindowDockPanel DockPanel)
        {
            BoundDockPanels.Add(DockPanel);
            // Items may still be null at bind time; the ItemsPropertyChanged hook picks up the
            // collection once it is assigned.
            if (DockPanel.Items != null)
            {
                DockPanel.Items.CollectionChanged += DockPanelItemsChange;
            }
            DockPanel.ItemsPropertyChanged += DockPanelsPropertyChanged;
        }

        private void Unbind(WindowDockPanel DockPanel)
        {
            BoundDockPanels.Remove(DockPanel);
            if (DockPanel.Items != null)
            {
                DockPanel.Items.CollectionChanged -= DockPanelItemsChange;
            }
            DockPanel.ItemsPropertyChanged -= DockPanelsPropertyChanged;
        }

        private void Reset()
        {
            // ToArray copies the list because Unbind removes from BoundDockPanels inside the loop.
            foreach (WindowDockPanel WD in BoundDockPanels.ToArray())
            {
                Unbind(WD);
            }
            if (DockPanel != null && DockPanel.Container != null && DockPanel.Container.Children != null)
            {
                // Every WindowDockPanel among the dock panel's Container children is bound afresh;
                // OfType skips children of any other type.
                foreach (WindowDockPanel WD in DockPanel.Container.Children.OfType<WindowDockPanel>())
                {
                    Bind(WD);
                }
            }
        }

        private void DockPanelsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            System.Collections.ObjectModel.ObservableCollection<object> oldCollection = (System.Collections.ObjectModel.ObservableCollection<object>)e.OldValue;
            System.Collections.ObjectModel.ObservableCollection<object> newCollection = (System.Collections.ObjectModel.ObservableCollection<object>)e.NewValue;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= DockPanelItemsChange;
            }
            if (newCollection != null)
            {
                newCollection.CollectionChanged += DockPanelItemsChange;
                // This constructor puts the whole collection in NewItems with NewStartingIndex -1,
                // so items already present become tabs appended in collection order.
                DockPanelItemsChange(d, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newCollection));
            }
        }

        private void DockPanelItemsChange2D(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int I = 0; I < e.NewItems.Count; I++)
                    {
                        // The control generated for each new item is cast to WindowDockPanel and
                        // bound, so its own item changes start producing tabs.
                        WindowDockPanel DP = (WindowDockPanel)DockPanel.GetControlByDataContext(e.NewItems[I]);
                        Bind(DP);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int I = 0; I < e.OldItems.Count; I++)
                    {
                        // The removed control has left the dock panel already, so it is found among
                        // the bound panels by its data context.
                        WindowDockPanel DP = BoundDockPanels.FirstOrDefault(p => p.DataContext == e.OldItems[I]);
                        if (DP != null)
                            Unbind(DP);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset drops every binding and rebinds from the dock panel's Container
                    // children, not from the reset collection.
                    Reset();
                    break;
            }
        }

        private void DockPanelItemsChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    
                    for (int I = 0; I < e.NewItems.Count; I++)
                    {
                        // Items with no WindowPane in any bound panel are skipped.
                        WindowPane Pane = GetControlByDataContext(e.NewItems[I]);
                        if (Pane != null)
                        {
                            // Looks for a tab already showing a pane with the same data context;
                            // Cast requires every child of ItemsContainer to be a StashedPanel.
                            StashedPanel FrozenPanel = ItemsContainer.Children.Cast<StashedPanel>().FirstOrDefault(sp => sp.Pane.DataContext == Pane.DataContext);
                            // A new tab is made unless the match is frozen.
                            if (FrozenPanel == null || !FrozenPanel.IsFrozen)
                            {
                                Add(e.NewStartingIndex, Pane);
                            }
                            else if (FrozenPanel != null)
                            {
                                // The new pane takes over the old pane's freeze and visibility
                                // before the tab switches to it, and setting Pane moves the tab's
                                // handlers onto the new pane.
                                Pane.DockPanelFreeze = FrozenPanel.Pane.DockPanelFreeze;
                                Pane.Visibility = FrozenPanel.Pane.Visibility;
                                FrozenPanel.Pane = Pane;
                                // Moves the reused tab to the item's new position. A replayed
                                // collection (index -1) gives no position, so the tab stays.
                                if (e.NewStartingIndex != -1 && ItemsContainer.Children.IndexOf(FrozenPanel) != e.NewStartingIndex)
                                {
                                    ItemsContainer.Children.Remove(FrozenPanel);
                                    ItemsContainer.Children.Insert(e.NewStartingIndex, FrozenPanel);
                                }
                                DockPanel.UpdateAllGrids();
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int I = 0; I < e.OldItems.Count; I++)
                    {
                        StashedPanel StashedPane = ItemsContainer.Children.Cast<StashedPanel>().FirstOrDefault(sp => sp.Pane.DataContext == e.OldItems[I]);
                        // Frozen tabs are kept, so a pane that comes back with the same data
                        // context reuses its tab through the Add case above.
                        if (StashedPane != null && !StashedPane.IsFrozen)
                        {
                            Remove(StashedPane);
                        }
                    }
                    // Replace, Move and Reset leave the tabs unchanged here.
                    break;
            }
        }

        #endregion Event Handlers

        #region Private Methods

        private WindowPane GetControlByDataContext(object DataContext)
        {
            WindowPane Panel = null;
            foreach (WindowDockPanel DP in BoundDockPanels)
            {
                // The first bound panel, in bind order, that yields a WindowPane wins; if none
                // does, null is returned.
                if ((Panel = DP.GetControlByDataContext(DataContext) as WindowPane) != null)
                {
                    return Panel;
                }
            }
            return Panel;
        }

        private static bool Is2DDockPanel(WindowDockPanel DockPanel)
        {
            if (DockPanel.ItemTemplate == null)
            {
                return false;
            }
            // LoadContent builds the template's root on each call, and the panel counts as nested
            // only when that root is a WindowDockPanel.
            return DockPanel.ItemTemplate.LoadContent() is WindowDockPanel;
        }

        #endregion Private Methods
    }
}

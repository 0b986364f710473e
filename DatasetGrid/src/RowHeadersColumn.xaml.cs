/*
 * Displays a column of row-number headers beside a DataGrid and routes header presses into the
 * grid's cell selection. Whenever the item generator reports that its containers are generated,
 * UpdateVisibleRowHeaders walks the realised containers in the VirtualizingStackPanel. For each
 * one it hooks the header's Pressed event to CellSelector.StartRowSelection and writes the
 * header's item index plus one as its text. ScrollViewer, ItemsPanel and Owner are looked up in
 * the visual tree on first use and cached once found. CellSelector must be assigned before any
 * header or the select-all button is pressed, because both handlers call it directly.
 */
using CommonWPF.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace DatasetGrid
{
    public partial class RowHeadersColumn : UserControl
    {
        public static readonly DependencyProperty ItemsCountProperty =
            DependencyProperty.Register(nameof(ItemsCount), typeof(int), typeof(RowHeadersColumn), new PropertyMetadata(0, ItemsCountPropertyChanged));

        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register(nameof(Values), typeof(object[]), typeof(RowHeadersColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty IsFilterRowVisibleProperty =
            DependencyProperty.Register(nameof(IsFilterRowVisible), typeof(bool), typeof(RowHeadersColumn), new PropertyMetadata(false));

        public int ItemsCount
        {
            get { return (int) GetValue(ItemsCountProperty); }
            set { SetValue(ItemsCountProperty, value); }
        }

        public object[] Values
        {
            get { return (object[]) GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public bool IsFilterRowVisible
        {
            get { return (bool) GetValue(IsFilterRowVisibleProperty); }
            set { SetValue(IsFilterRowVisibleProperty, value); }
        }

        public ScrollViewer ScrollViewer
        {
            get
            {
                if (_sv == null)
                {
					// The lookup stays null until a ScrollViewer exists in the visual tree, so it
					// is retried on each get until one is found.
					_sv = this.FindChild<ScrollViewer>();
                }
                return _sv;
            }
        }

        private ScrollViewer _sv;

        public VirtualizingStackPanel ItemsPanel
        {
            get
            {
                if (_itemsPanel == null)
                {
					// This panel holds only the realised row containers, and
					// RowHeaderButton.GetIndex maps positions in it back to item indices.
					_itemsPanel = this.FindChild<VirtualizingStackPanel>();
                }
                return _itemsPanel;
            }
        }

        private VirtualizingStackPanel _itemsPanel;

        public DataGrid Owner
        {
            get
            {
                if (_owner == null)
                {
                    _owner = this.FindParent<DataGrid>();

                    // The Owner notification fires once, on the first successful lookup, because
                    // later gets return the cached grid without entering this block.
                    if ((PropertyChanged != null) && (_owner != null))
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Owner"));
                    }
                }
                return _owner;
            }
        }

        private DataGrid _owner;

        public List<RowHeaderButton> VisibleRowHeaders { get; private set; }

        public CellSelector CellSelector { get; set; }

        public RowHeadersColumn()
        {
            InitializeComponent();

            FilterRowSpace.Height = 24;
            FilterRowSpace.Padding = new Thickness(0);
            SelectAllButton.Height = ColumnHeader.HEIGHT;
            SelectAllButton.Pressed += SelectAllButtonPressed;

            VisibleRowHeaders = new List<RowHeaderButton>();
            // With virtualization, containers are regenerated as rows scroll in and out, so each
            // header's number and handler are refreshed from here.
            RowHeadersContainer.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Other statuses such as NotStarted, GeneratingContainers and Error are ignored, so
            // headers are read only once generation has finished.
            if (RowHeadersContainer.ItemContainerGenerator.Status ==
                GeneratorStatus.ContainersGenerated)
            {
                UpdateVisibleRowHeaders();
            }
        }

        public void UpdateVisibleRowHeaders()
        {
            // ItemsPanel is null until the template has produced a VirtualizingStackPanel; the
            // list is then left unchanged.
            if (ItemsPanel == null)
            {
                return;
            }

            VisibleRowHeaders.Clear();

            for (int i = 0; i < ItemsPanel.Children.Count; i++)
            {
                var child = ItemsPanel.Children[i].FindChild<RowHeaderButton>();
                // Removing the handler before adding it keeps exactly one subscription on a header
                // that was already wired in an earlier pass.
                child.Pressed -= RowHeaderButtonPressed;
                child.Pressed += RowHeaderButtonPressed;
                // The text is one-based: the item at index 0 shows "1", and a header that is not
                // realised (index -1) shows "0".
                child._default.Text = (child.GetIndex(Owner.RowHeadersColumn) + 1).ToString();

                if (!Data_Viewer.Properties.Settings.Default.ShowRowID)
                {
                    // The number is hidden with a white text effect and a tiny font instead of
                    // being cleared, so RowNumber can still parse it.
                    child._default.TextEffects.Add(new TextEffect
                    {
                        Foreground = Brushes.White,
                        PositionStart = 0,
                        PositionCount = int.MaxValue
                    });
                    child._default.FontSize = 0.1;
                }

                VisibleRowHeaders.Add(child);
            }
        }

        private void RowHeaderButtonPressed(RowHeaderButton Button)
        {
            CellSelector.StartRowSelection();
        }

        /// <summary>
        /// Marking the wheel event handled in the preview phase keeps the header column's
        /// ScrollViewer from scrolling on its own.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void SelectAllButtonPressed(RowHeaderButton obj)
        {
            CellSelector.SelectAll();
        }

        private static void ItemsCountPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RowHeadersColumn UC = (RowHeadersColumn) obj;
            // Any change to ItemsCount replaces Values with a new array of that length whose
            // entries are all null, which discards the old contents.
            UC.Values = new object[UC.ItemsCount];
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Runs the chart window over a ChartVM, which is its data context. Dropping a variable name on the
 * X or Y area ticks every matching item in that axis's list. The ticked items then become the axis
 * selection and the text shown in the axis box. Resizing rescales the chart, and closing asks the
 * view model to close Excel. Clicking an axis border opens that axis's popup together with its
 * combo box drop-down.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Drawing;
using Data_Viewer.ViewModels;
using CommonWPF.Views.Windows;
using ComboCheckBox;

namespace Data_Viewer.Views.Windows
{
    /// <summary>
    /// Interaction logic for Chart.xaml
    /// </summary>
    public partial class Chart : ChromeWindow
    {
        ChartVM cvm;
        /// <summary>
        /// Activated is copied onto the view model before it becomes the DataContext.
        /// </summary>
        public Chart(bool Activated)
        {
            InitializeComponent();
            cvm = new ChartVM();
            cvm.Activated = Activated;
            this.DataContext = cvm;
        }

        /// <summary>
        /// Only string payloads are handled; other drops still end with Handled set and no effect
        /// chosen.
        /// </summary>
        private void XCanvas_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                string variable = (string)e.Data.GetData(DataFormats.StringFormat);
                foreach (Item xVar in cvm.XAxisDataSource)
                {
                    if (xVar.Name == variable)
                    {
                        xVar.IsChecked = true;
                    }
                }
                // The X axis takes a single variable, the first ticked item, or null if none is
                // ticked.
                cvm.XAxisVariable = cvm.XAxisDataSource.Cast<Item>().Where(v => v.IsChecked).FirstOrDefault();
                // Assigning the source to itself runs its setter again, so whatever the setter
                // does now sees the newly ticked items.
                cvm.XAxisDataSource = cvm.XAxisDataSource;
                // The axis box shows the ticked names, as a tick in the combo box does.
                cvm.XText = string.Join(", ", cvm.XAxisDataSource.Cast<Item>().Where(v => v.IsChecked).Select(v => v.Name));
                // Holding Ctrl during the drop reports Copy to the drag source; otherwise it
                // reports Move.
                if (e.KeyStates.HasFlag(DragDropKeyStates.ControlKey))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                }
            }
            e.Handled = true;
        }

        private void YCanvas_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                string variable = (string)e.Data.GetData(DataFormats.StringFormat);
                foreach (Item yVar in cvm.YAxisDataSource)
                {
                    if (yVar.Name == variable)
                    {
                        yVar.IsChecked = true;
                    }
                }
                // Unlike the X axis, the Y axis keeps every ticked item as a fresh list.
                cvm.YAxisVariables = new List<Item>(cvm.YAxisDataSource.Cast<Item>().Where(v => v.IsChecked));
                cvm.YAxisDataSource = cvm.YAxisDataSource;
                cvm.YText = string.Join(", ", cvm.YAxisDataSource.Cast<Item>().Where(v => v.IsChecked).Select(v => v.Name));
                if (e.KeyStates.HasFlag(DragDropKeyStates.ControlKey))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// The fixed amounts taken off the window size leave room for the surrounding controls. For
        /// example, a 1072 × 837 window leaves 1000 × 600, so the chart becomes 700 × 390.
        /// </summary>
        private void ChromeWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = this.ActualWidth - 72;
            double height = this.ActualHeight - 237;

            cvm.ChartWidth = Math.Round(width * 0.7);
            cvm.ChartHeight = Math.Round(height * 0.65);
        }

        /// <summary>
        /// Any exception from CloseExcel is swallowed, so closing the window never fails because of
        /// it.
        /// </summary>
        private void ChromeWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                cvm.CloseExcel();
            }
            catch
            {

            }
        }

        private void XBorder_Click(object sender, MouseButtonEventArgs e)
        {
            xPopup.IsOpen = true;
            xcombo.DropDownOpen = true;
        }

        private void XCombo_LostFocus(object sender, RoutedEventArgs e)
        {
            // With StaysOpen false, the popup closes on the next click outside it.
            xPopup.StaysOpen = false;
        }

        private void YBorder_Click(object sender, MouseButtonEventArgs e)
        {
            yPopup.IsOpen = true;
            ycombo.DropDownOpen = true;
        }

        private void YCombo_LostFocus(object sender, RoutedEventArgs e)
        {
            yPopup.StaysOpen = false;
        }

        /// <summary>
        /// Ticking an item in the X combo closes its popup at once.
        /// </summary>
        private void Xcombo_Checked(object sender, RoutedEventArgs e)
        {
            xPopup.IsOpen = false;
            xPopup.StaysOpen = false;
        }
    }
}

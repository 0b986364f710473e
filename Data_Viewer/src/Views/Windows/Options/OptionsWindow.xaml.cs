using CommonWPF.Views.Messages;
using CommonWPF.Views.Windows;
using Data_Viewer.Properties;
using Data_Viewer.ViewModels.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Data_Viewer.Views.Windows.Options
{
    /// <summary>
    /// The user settings, and the file associations, context menu entries and PATH entry of
    /// Windows. Nothing changes until OK is pressed.
    /// </summary>
    public partial class OptionsWindow : ChromeWindow
    {
        /// <summary>
        /// The check boxes and radio buttons of the settings pages; each Tag names its setting.
        /// </summary>
        private IEnumerable<ToggleButton> SettingBoxes => GeneralPage.Children.OfType<ToggleButton>().Concat(DisplayPage.Children.OfType<ToggleButton>());

        public OptionsWindow()
        {
            InitializeComponent();

            foreach (ToggleButton box in SettingBoxes)
                box.IsChecked = (bool)Settings.Default[(string)box.Tag];
            ColorBox.SelectedValue = Settings.Default.DefaultColor;

            foreach (CheckBox box in AssociationBoxes.Children.OfType<CheckBox>())
                box.IsChecked = App.IsAssociated((string)box.Tag);
            foreach (CheckBox box in ContextMenuBoxes.Children.OfType<CheckBox>().Where(b => b.Tag != null))
                box.IsChecked = App.OpenWithContextMenuExists((string)box.Tag);
            DirectoryBox.IsChecked = App.DirectoryOpenWithContextMenuExists("Directory");
            PathBox.IsChecked = App.IsInEnvironmentalVariables();
        }

        /// <summary>
        /// Selects the clicked item alone and shows its page (named by the item's Tag).
        /// </summary>
        private void OptionsItem_Selected(object sender, EventArgs e)
        {
            foreach (OptionsItem item in Groups.Children.OfType<OptionsGroup>().SelectMany(g => ((Panel)g.Content).Children.OfType<OptionsItem>()))
            {
                item.IsSelected = item == sender;
                ((UIElement)FindName((string)item.Tag)).Visibility = item == sender ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            foreach (ToggleButton box in SettingBoxes)
                Settings.Default[(string)box.Tag] = box.IsChecked == true;
            if (ColorBox.SelectedValue != null)
            {
                Settings.Default.DefaultColor = (string)ColorBox.SelectedValue;
                MainWindowVM.Instance.RibbonBarVM.DefaultColor = (SolidColorBrush)new BrushConverter().ConvertFromString(Settings.Default.DefaultColor);
            }
            Settings.Default.Save();
            DatasetGrid.DataGrid.ReloadDataviewerSettings();

            // The registry and the machine PATH may refuse (rights); the settings above are kept.
            try
            {
                foreach (CheckBox box in AssociationBoxes.Children.OfType<CheckBox>())
                {
                    string extension = (string)box.Tag;
                    Apply(box.IsChecked == true, App.IsAssociated(extension), () => App.Associate(extension), () => App.Dissociate(extension));
                }
                foreach (CheckBox box in ContextMenuBoxes.Children.OfType<CheckBox>().Where(b => b.Tag != null))
                {
                    string extension = (string)box.Tag;
                    Apply(box.IsChecked == true, App.OpenWithContextMenuExists(extension), () => App.AddOpenWithContextMenu(extension), () => App.RemoveOpenWithContextMenu(extension));
                }
                Apply(DirectoryBox.IsChecked == true, App.DirectoryOpenWithContextMenuExists("Directory"), () => App.AddDirectoryOpenWithContextMenu("Directory"), () => App.RemoveDirectoryOpenWithContextMenu("Directory"));
                Apply(PathBox.IsChecked == true, App.IsInEnvironmentalVariables(), App.AddToEnvironmentalVariables, App.RemoveFromEnvironmentalVariables);
            }
            catch (Exception ex)
            {
                MessageDialog.Show("Options", null, "Some Windows settings could not be changed: " + ex.Message, "OK");
                return;
            }

            DialogResult = true;
        }

        /// <summary>
        /// Adds or removes an entry only when the wanted state differs from the present one.
        /// </summary>
        private static void Apply(bool wanted, bool present, Action add, Action remove)
        {
            if (wanted && !present)
                add();
            else if (!wanted && present)
                remove();
        }
    }
}

/*
 * Shared popup that lists the options of whichever selector block is assigned to SourceBlock.
 * Assigning a block closes any open sublists, clears the search text, places the popup under that
 * block, shows its options and opens it; assigning null empties and closes it. A click is raised
 * through OptionClicked first and then forwarded to the source block. Closing the popup tells the
 * block its list is no longer open, and option images are refreshed from the editor's image getter
 * on load and on every source change.
 */
using CommonWPF.Extensions;
using CommonWPF.Views;
using SQLEditor.Blocks;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace SQLEditor
{
    /// <summary>
    /// Interaction logic for OptionsPopup.xaml
    /// </summary>
    public partial class OptionsPopup : Popup
    {
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ObservableCollection<Object>), typeof(OptionsPopup));
        public ObservableCollection<Object> Items
        {
            get { return (ObservableCollection<Object>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }
        /// <summary>
        /// The change callback drives all showing and hiding, so switching the popup to another
        /// block is done by setting this property.
        /// </summary>
        public static readonly DependencyProperty SourceBlockProperty = DependencyProperty.Register("SourceBlock", typeof(BaseBlockSelector), typeof(OptionsPopup), new PropertyMetadata(null, SourceBlockPropertyChanged));
        public BaseBlockSelector SourceBlock
        {
            get { return (BaseBlockSelector)GetValue(SourceBlockProperty); }
            set { SetValue(SourceBlockProperty, value); }
        }
        public event RoutedEventHandler OptionClicked;

        public OptionsPopup()
        {
            InitializeComponent();
            Loaded += OptionsPopup_Loaded;
            
            Closed += OptionsPopup_Closed;
        }

        private void OptionsPopup_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateBlockOptionsImages();
        }

        private void ListOption_Click(object sender, RoutedEventArgs e)
        {
            // Make sure even though all ListOptions use the same click event, the page still responds properly.
            if (OptionClicked != null)
            {
                // Subscribers see the click before the source block applies the chosen option.
                OptionClicked(sender, e);
            }
            if (SourceBlock != null)
            {
                SourceBlock.OptionClicked((ListOption)sender);
            }
        }

        private void UpdateBlockOptionsImages()
        {
            // Without a source block or its editor, there is nothing to ask for images, so current
            // images are left unchanged.
            if (SourceBlock == null || SourceBlock.Editor == null)
            {
                return;
            }
            // Every item must be a BlockOption, or the cast throws.
            foreach (BlockOption Op in Items)
            {
                // With no image getter, every option's image is cleared rather than left stale.
                if (SourceBlock.Editor.BlockOptionImageGetter == null)
                {
                    Op.ImageSource = null;
                    continue;
                }
                Op.ImageSource = SourceBlock.Editor.BlockOptionImageGetter(Op);
            }
        }

        private void OptionsPopup_Opened(object sender, EventArgs e)
        {
            // The images are recomputed from the editor's getter whenever this handler runs.
            UpdateBlockOptionsImages();
        }

        private static void SourceBlockPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            OptionsPopup popup = (OptionsPopup)obj;
            // Make sure not to show inner lists
            foreach (Popup I in popup.OptionsL.SubLists)
            {
                I.IsOpen = false;
            }
            // Clearing the search makes the new block's list start unfiltered.
            popup.OptionsL.SearchText = string.Empty;
            if (popup.SourceBlock == null)
            {
                popup.Items = null;
                popup.IsOpen = false;
                return;
            }
            popup.PlacementTarget = popup.SourceBlock;
            popup.Placement = PlacementMode.Bottom;
            // The block's BlockOptions must actually be an ObservableCollection<object>, even
            // though the property is declared as IEnumerable, or the cast throws.
            popup.Items = (ObservableCollection<Object>)popup.SourceBlock.BlockOptions;
            popup.IsOpen = true;
            // Images are refreshed after Items is set, so the getter sees the new block's options.
            popup.UpdateBlockOptionsImages();
        }

        private void OptionsPopup_Closed(object sender, EventArgs e)
        {
            if (SourceBlock != null)
            {
                // Keeps the block's flag in step with the popup, whatever caused it to close.
                SourceBlock.IsOptionsListOpen = false;
            }
        }
    }
}

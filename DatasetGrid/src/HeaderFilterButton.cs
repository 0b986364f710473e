using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using CommonWPF.Extensions;

namespace DatasetGrid
{
    /// <summary>
    /// The value-filter toggle of a column header: while checked it shows a popup with the
    /// header's HeaderFiltersList.
    /// </summary>
    public class HeaderFilterButton : ToggleButton
    {
        private readonly HeaderFiltersList _list = new HeaderFiltersList();
        private readonly Popup _popup;

        public HeaderFilterButton()
        {
            Content = "\u25BE";
            Padding = new Thickness(3, 0, 3, 0);
            VerticalAlignment = VerticalAlignment.Center;

            _popup = new Popup
            {
                Child = _list,
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = false
            };
            _popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsChecked)) { Source = this, Mode = BindingMode.TwoWay });
        }

        /// <summary>
        /// The list gets the header's column before it opens, since it reads the column's values
        /// as soon as it is shown.
        /// </summary>
        protected override void OnToggle()
        {
            _list.Column = this.FindParent<ColumnHeader>().Column;
            base.OnToggle();
        }
    }
}

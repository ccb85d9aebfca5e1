/*
 * Stripes ListView items the same way: the item's index in its owning ListView gives LightBlue for
 * even positions, starting at index 0, and Beige for odd ones.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace KNXnetIPLittleHelper.Converter
{
    public sealed class ListViewBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a ListViewItem held by a ListView; otherwise the cast throws or lv
            // is null.
            ListViewItem item = (ListViewItem)value;
            ListView lv = ItemsControl.ItemsControlFromItemContainer(item)
                as ListView;
            int rowIndex = lv.ItemContainerGenerator.IndexFromContainer(item);
            if (rowIndex % 2 == 0)
            {
                return Brushes.LightBlue;
            }
            return Brushes.Beige;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

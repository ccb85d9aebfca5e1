/*
 * Stripes DataGrid rows. Bound to the row itself, it finds the owning grid and takes the row's
 * container index. Even indices get a light grey brush and odd ones get white, so the first row
 * (index 0) is grey.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace KNXnetIPLittleHelper.Converter
{
    public sealed class DataGridBackgroundConverter : IValueConverter
    {
        private SolidColorBrush evenRowBrush = new SolidColorBrush((Color)ColorConverter.
        ConvertFromString("#F8F8F8"));
        private SolidColorBrush oddRowBrush = Brushes.White;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DataGridRow row = (DataGridRow)value;
            DataGrid grid = ItemsControl.ItemsControlFromItemContainer(row)
                as DataGrid;
            // IndexFromContainer returns -1 when the row is not found; -1 % 2 is -1, so such a row
            // gets white.
            int rowIndex = grid.ItemContainerGenerator.IndexFromContainer(row);
            if (rowIndex % 2 == 0)
            {
                return evenRowBrush;
            }
            return oddRowBrush;
        }



        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

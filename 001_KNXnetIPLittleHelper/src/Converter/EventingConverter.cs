/*
 * Pass-through WPF converter that hands back the value untouched and raises Converted or
 * ConvertedBack each time a binding moves a value. This lets code subscribe to binding updates
 * without changing the data.
 */
using System;
using System.Windows.Data;

namespace KNXnetIPLittleHelper.Converter
{
    public class EventingConverter : System.Windows.Data.IValueConverter
    {
        public event EventHandler Converted;

        public event EventHandler ConvertedBack;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Handlers run synchronously, before the value is returned to the binding.
            if (this.Converted != null)
                this.Converted(this, System.EventArgs.Empty);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (this.ConvertedBack != null)
                this.ConvertedBack(this, System.EventArgs.Empty);
            return value;
        }
    }
}

/*
 * One-way WPF converter that turns an image file name into a BitmapImage. The image is loaded from
 * an Images folder under the process's current working directory, and that folder is read once
 * when the converter is created.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace KNXnetIPLittleHelper.Converter
{
    public class ImagePathConverter : IValueConverter
    {
        private string imageDirectory = Directory.GetCurrentDirectory() + "/Images/";

        public string ImageDirectory
        {
            get
            {
                return imageDirectory;
            }
            set
            {
                imageDirectory = value;
            }
        }

        /// <summary>
        /// The value must be a string or null; an empty or null name gives an empty BitmapImage.
        /// Path.Combine returns the value itself when it is already an absolute path, so
        /// ImageDirectory is then ignored.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrEmpty((string)value))
            {
                return new BitmapImage();
            }
            else
            {
                string path = Path.Combine(ImageDirectory, (string)value);
                return new BitmapImage(new Uri(path));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }
    }
}

/*
 * Turns a ConnectStateEnum into localized button text by reading a resource key through
 * ResxEdit.Lang. The text is looked up on each conversion, so it follows the language that was
 * active when the binding last re-evaluated.
 */
using KNXNetIPDeviceManager.Data;
using System;
using System.Globalization;
using System.Windows.Data;

namespace KNXnetIPLittleHelper.Converter
{
    /// <summary>
    /// 连接状态
    /// </summary>
    [ValueConversion(typeof(string), typeof(ConnectStateEnum))]
    public class ConnectStateEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The value must be a boxed ConnectStateEnum: null makes the unboxing cast throw, and
            // any state other than the three listed yields an empty string.
            ConnectStateEnum val = (ConnectStateEnum)value;
            string resStr = string.Empty;
            switch (val)
            {
                case ConnectStateEnum.Connected:
                    resStr = ResxEdit.Lang.ReadResxBystrKey("btnConnected");
                    break;
                case ConnectStateEnum.DisConnected:
                    resStr = ResxEdit.Lang.ReadResxBystrKey("btnDisconnected");
                    break;
                case ConnectStateEnum.Connecting:
                    resStr = ResxEdit.Lang.ReadResxBystrKey("btnConnecting");
                    break;
            }
            return resStr;

        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Turns a ConnectStateEnum into display text read from the language resources, and turns a string
 * back into the enum, for WPF bindings. Convert looks up one resource key per state, while
 * ConvertBack matches the English member names.
 */
using KNXNetIPDeviceManager.Data;
using System;
using System.Windows.Data;
using ResxEdit;
namespace KNXNetIPDeviceManager 
{
    /// <summary>
    /// 固定内容（切断/疎通/疎通中） 表示言語変換
    /// </summary> 
    [ValueConversion(typeof(string), typeof(ConnectStateEnum))]
    public class ConnectStateEnumConverter : IValueConverter
    {
        #region IValueConverter メンバ

        /// <summary>
        /// Casts value straight to ConnectStateEnum, so a null or non-enum value throws. A state
        /// outside the three cases yields an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ConnectStateEnum connectStateEnum = (ConnectStateEnum)value;
            string retValue = string.Empty;
            switch (connectStateEnum)
            {
                case ConnectStateEnum.DisConnected:
                    retValue = Lang.ReadResxBystrKey("btnDisconnected");
                    break;
                case ConnectStateEnum.Connected:
                    retValue = Lang.ReadResxBystrKey("btnConnected");
                    break;
                case ConnectStateEnum.Connecting:
                    retValue = Lang.ReadResxBystrKey("btnConnecting");
                    break;
            }
            return retValue;
        }

        /// <summary>
        /// Any string other than the three exact, case-sensitive member names falls through to
        /// DisConnected, including a localized label produced by Convert.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ConnectStateEnum connectStateEnum = ConnectStateEnum.DisConnected;
            string retValue = (string)value;
            switch (retValue)
            {
                case "DisConnected":
                    connectStateEnum = ConnectStateEnum.DisConnected;
                    break;
                case "Connected":
                    connectStateEnum = ConnectStateEnum.Connected;
                    break;
                case "Connecting":
                    connectStateEnum = ConnectStateEnum.Connecting;
                    break;
            }

            return connectStateEnum;
        }

        #endregion
    }
}

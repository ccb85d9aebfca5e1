/*
 * Maps LanguageTypeEnum values to the display names shown in a language picker and back again; the
 * two names match the Description attributes on the enum.
 */
using KNXnetIPLittleHelper.ComEnum;
using System;
using System.Globalization;
using System.Windows.Data;

namespace KNXnetIPLittleHelper.Converter
{
    [ValueConversion(typeof(string), typeof(LanguageTypeEnum))]
    public class LanguageTypeEnumConverter : IValueConverter
    {
        /// <summary>
        /// Null becomes an empty string, and so does any enum number other than ZH_CN (0) or EN_US
        /// (2).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;
            LanguageTypeEnum val = (LanguageTypeEnum)value;

            string resStr = string.Empty;
            switch (val)
            {
                case LanguageTypeEnum.ZH_CN: resStr = "简体中文"; break;
                case LanguageTypeEnum.EN_US: resStr = "English"; break;
            }
            return resStr;
        }
        /// <summary>
        /// Only an exact match of either display name yields a value; any other string, including
        /// one with different casing, returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LanguageTypeEnum? resEnum=null;

            switch((string)value)
            {
                case "简体中文": resEnum = LanguageTypeEnum.ZH_CN; break;
                case "English": resEnum = LanguageTypeEnum.EN_US; break;
            }
            return resEnum;
        }
    }
}

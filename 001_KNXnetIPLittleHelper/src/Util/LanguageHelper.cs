/*
 * Applies a language: Header.LanguageType, the UI culture that ResxEdit.Lang reads on every thread,
 * and the matching XAML string dictionary brought to the front of the application's resources.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using KNXnetIPLittleHelper.ComEnum;

namespace KNXnetIPLittleHelper.Util
{
    public class LanguageHelper
    {
        public void SetLanguage(LanguageTypeEnum language)
        {
            Header.LanguageType = language;
            CultureInfo culture = new CultureInfo(language == LanguageTypeEnum.ZH_CN ? "zh-CN" : "en-US");
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // The dictionary merged last wins a key lookup.
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            string source = @"Resources\Resource." + culture.Name + ".xaml";
            ResourceDictionary dictionary = dictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Equals(source));
            if (dictionary != null)
            {
                dictionaries.Remove(dictionary);
                dictionaries.Add(dictionary);
            }
        }

        /// <summary>
        /// Chinese for a Chinese system, English otherwise.
        /// </summary>
        public void InitLanguage()
        {
            SetLanguage(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh" ? LanguageTypeEnum.ZH_CN : LanguageTypeEnum.EN_US);
        }
    }
}

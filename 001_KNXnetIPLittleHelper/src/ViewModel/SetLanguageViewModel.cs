/*
 * Backs the language window: the language chosen there.
 */
using KNXnetIPLittleHelper.ComEnum;

namespace KNXnetIPLittleHelper.ViewModel
{
    public class SetLanguageViewModel : ViewModelBase
    {
        /// <summary>
        /// Null means no language has been chosen yet.
        /// </summary>
        private LanguageTypeEnum? languageType;

        public LanguageTypeEnum? LanguageType
        {
            get { return languageType; }
            set
            {
                languageType = value;
                // The literal name must match the property for bindings to read the new value.
                NotifyPropertyChange("LanguageType");
            }
        }
    }
}

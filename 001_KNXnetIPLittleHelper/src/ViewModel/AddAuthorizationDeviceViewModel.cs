/*
 * Holds an authorization code entered for a device and the text result of adding it; only
 * AddResult raises PropertyChanged, so it is the one value a bound view picks up when code changes
 * it.
 */
using System.ComponentModel;

namespace KNXnetIPLittleHelper.ViewModel
{
    public class AddAuthorizationDeviceViewModel : INotifyPropertyChanged
    {
        private string authorizationCode;

        public string AuthorizationCode
        {
            get { return authorizationCode; }
            set { authorizationCode = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }
        private string addResult;

        public string AddResult
        {
            get { return addResult; }
            set { addResult = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AddResult"));
            }
        }
    }
}

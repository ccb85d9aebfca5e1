/*
 * Raises PropertyChanged for the name a derived class passes to NotifyPropertyChange, so each view
 * model is spared its own event code.
 */
using System.ComponentModel;

namespace KNXnetIPLittleHelper.ViewModel
{
    public class ViewModelBase:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChange(string propertyName)
        {
            if(PropertyChanged!=null)
                PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Holds one Name string for binding; every assignment, even of an unchanged value, raises
 * PropertyChanged with the literal name "Name" so bound controls read it again.
 */
using KNXnetIPLittleHelper.ViewModel;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace KNXnetIPLittleHelper
{
    public class people : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("Name")); } }
        }
    }
}

/*
 * Holds the text and image path that a tip window shows. Tip, Title, Content and ImagePath each
 * raise PropertyChanged with their own name on every assignment, so bound controls update.
 */
using System.ComponentModel;

namespace KNXnetIPLittleHelper.ViewModel
{
    public class FrmTipViewModel : INotifyPropertyChanged
    {
        public FrmTipViewModel()
        {

        }
        private string tip;

        public string Tip
        {
            get { return tip; }
            set { tip = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Tip"));
            }
        }

        /// <summary>
        /// Title and Content use fields declared further down; the string passed to
        /// PropertyChangedEventArgs must match the property name exactly, or the binding will not
        /// refresh.
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Title"));
            }
        }

        public string Content
        {
            get { return content; }
            set { content = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Content"));
            }
        }

        private string title;
        private string content;
        private string imagePath;

        public string ImagePath
        {
            get { return imagePath; }
            set { imagePath = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ImagePath"));
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }
    }
}

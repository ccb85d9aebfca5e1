/*
 * Borderless account window that copies each of its three string properties straight into the
 * header, company and user labels when the property is assigned. It closes from its X button and
 * moves when dragged anywhere with the left mouse button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace KNXnetIPLittleHelper.Frm
{
    /// <summary>
    /// FrmAccount.xaml 的交互逻辑
    /// </summary>
    public partial class FrmAccount : Window
    {
        public FrmAccount()
        {
            InitializeComponent();
        }

        string titleStr;
        public string TitleStr
        {
            get { return titleStr; }
            // Assigning this property is the only code that fills lblTitle, so the label stays
            // empty until a caller sets it.
            set { titleStr = value; lblTitle.Content = titleStr; }
        }

        private string company;
        public string Company
        {
            get { return company; }
            set { company = value; lblCompany.Content =company; }
        }

        private string userName;
        public string UserName
        {
            get { return userName; }
            set { userName = value; lblUserName.Content = userName; }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
           
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no title bar, this handler is the only way to move the window.
            this.DragMove();
        }

        private void lblLink_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}

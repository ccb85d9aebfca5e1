/*
 * Shows a borderless about window with the program name and date read from the application's
 * config settings. The constructor stores both values in two dependency properties, and the
 * markup's text blocks bind to them by finding the enclosing Window, so a later set of SoftName or
 * SoftTime also updates the display. The title label is filled only through TitleStr, and the
 * hyperlink opens its target.
 */
using System.Windows;
using System.Windows.Documents;
using System.Diagnostics;

namespace KNXnetIPLittleHelper.Frm
{
    /// <summary>
    /// FrmAbout.xaml 的交互逻辑
    /// </summary>
    public partial class FrmAbout : Window
    {
        /// <summary>
        /// Both properties default to an empty string, so the bound text stays blank until the
        /// constructor assigns a value; the change callbacks do nothing.
        /// </summary>
        public static readonly DependencyProperty SoftNameProperty =
        DependencyProperty.RegisterAttached("SoftName", typeof(string), typeof(FrmAbout), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnSoftNamePropertyChanged)));
        public static readonly DependencyProperty SoftTimeProperty = DependencyProperty.RegisterAttached("SoftTime", typeof(string), typeof(FrmAbout), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnSoftTimePropertyChanged)));
            
        private string titleStr;
        /// <summary>
        /// 描述
        /// </summary>
        private string describeStr;

        public FrmAbout()
        {
            InitializeComponent();
            // AppSettings returns null when the key is absent, and the bound text block then shows
            // nothing.
            SoftName = System.Configuration.ConfigurationManager.AppSettings["SoftName"];
            SoftTime = System.Configuration.ConfigurationManager.AppSettings["SoftTime"];
        }
        private static void OnSoftNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private static void OnSoftTimePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }
        public string SoftName
        {
            get
            {
                return (string)this.GetValue(SoftNameProperty);
            }
            set
            {
                this.SetValue(SoftNameProperty, value);
            }
        }

        public string SoftTime
        {
            get
            {
                return (string)this.GetValue(SoftTimeProperty);
            }
            set
            {
                this.SetValue(SoftTimeProperty, value);
            }
        }

        /// <summary>
        /// The setter also writes the text into the title label, which has no binding of its own.
        /// </summary>
        public string TitleStr
        {
            get
            {
                return titleStr;
            }
            set
            {
                this.titleStr = value;
                lblTitle.Content = titleStr;
            }
        }
        /// <summary>
        /// 描述
        /// </summary>
        public string DescribeStr
        {
            get
            {
                return describeStr;
            }
            set
            {
                this.describeStr = value;
            }
        }
       
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            
        }
        /// <summary>
        /// DragMove needs the left button held down, which this event ensures; it lets the
        /// borderless window be moved.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Starts a process on the link's absolute URI, which the shell opens with the default
        /// handler for that scheme.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            Process.Start(new ProcessStartInfo(link.NavigateUri.AbsoluteUri));
        }


    }
}

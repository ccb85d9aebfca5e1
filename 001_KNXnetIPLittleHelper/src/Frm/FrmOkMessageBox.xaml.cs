/*
 * Shows a one-button message box bound to a FrmTipViewModel holding the header text, message and
 * image path. CreateInstance keeps one shared instance in a static field and builds a new one only
 * when the field is empty or the stored window is not active. The close and OK handlers clear the
 * field, so the next call starts fresh.
 */
using System.Windows;
using KNXnetIPLittleHelper.ViewModel;

namespace KNXnetIPLittleHelper.Frm
{
    /// <summary>
    /// FrmOkMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class FrmOkMessageBox : Window
    {
        public static FrmOkMessageBox FrmTipSinger;
        public FrmTipViewModel ViewModel { get { return viewModel; } }
        private FrmTipViewModel viewModel;
        public static FrmOkMessageBox CreateInstance(string tip, string msg, string path)
        {
            if (FrmTipSinger == null || !FrmTipSinger.IsActive)
            {
                FrmTipSinger = new FrmOkMessageBox(tip, msg, path);
            }
            return FrmTipSinger;
        }

        private FrmOkMessageBox(string tip, string msg,string path)
        {
            InitializeComponent();
            viewModel = new FrmTipViewModel();
            this.DataContext = viewModel;

            viewModel.Tip = tip;
            viewModel.Title = msg;
            viewModel.ImagePath = path;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            FrmTipSinger = null;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A caller that opened the box with ShowDialog receives true from that call.
            this.DialogResult = true;
            this.Close();
            FrmTipSinger = null;
        }
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void btnOK_Cancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }



    }
}

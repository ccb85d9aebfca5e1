/*
 * Shows a confirmation box with OK and Cancel, bound to a FrmTipViewModel for header, message and
 * image path. CreateInstance reuses the window kept in a static field while it is active and
 * otherwise builds a new one. OK sets DialogResult true and Cancel sets it false, so a ShowDialog
 * caller can tell them apart; the X button closes without setting either.
 */
using System.Windows;
using KNXnetIPLittleHelper.ViewModel;

namespace KNXnetIPLittleHelper.Frm
{
    /// <summary>
    /// FrmOkOrCancelMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class FrmOkOrCancelMessageBox : Window
    {
        public static FrmOkOrCancelMessageBox FrmTipSinger;
        public FrmTipViewModel ViewModel { get { return viewModel; } }
        private FrmTipViewModel viewModel;
        public static FrmOkOrCancelMessageBox CreateInstance(string tip, string msg, string path)
        {
            if (FrmTipSinger == null||!FrmTipSinger.IsActive)
            {
                FrmTipSinger = new FrmOkOrCancelMessageBox(tip, msg, path);
            }
            return FrmTipSinger;
        }

        private FrmOkOrCancelMessageBox(string tip, string msg,string path)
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

/*
 * Borderless prompt kept as one shared window in a static field. Both buttons close it and clear
 * that field, so the next CreateInstance call builds a fresh window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace KNXnetIPLittleHelper.Frm
{
    /// <summary>
    /// frmtiptockenout.xaml 的交互逻辑
    /// </summary>
    public partial class FrmTipTockenOut : Window
    {
        public static FrmTipTockenOut FrmTip;
        public static FrmTipTockenOut CreateInstance()
        {
            // A stored window that is not currently active is replaced by a new one rather than
            // reused.
            if (FrmTip == null || !FrmTip.IsActive) { FrmTip = new FrmTipTockenOut(); }
            return FrmTip;
        }

        private FrmTipTockenOut()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            FrmTip = null;
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            FrmTip = null;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}

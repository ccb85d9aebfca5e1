/*
 * Shows a notice window with a header, an image and a message bound to a FrmTipViewModel, shared
 * through one static instance. Each factory reuses the stored window while it is active and
 * otherwise creates a new one. The device factories fill in header, message and image only when
 * they make a new window, so a reused window keeps what it already shows. Both buttons close the
 * window and clear the static field.
 */
using System.Windows;
using KNXnetIPLittleHelper.ViewModel;

namespace KNXnetIPLittleHelper.Frm
{
    /// <summary>
    /// FrmTip.xaml 的交互逻辑
    /// </summary>
    public partial class FrmTip : Window
    {
        /// <summary>
        /// Image file names meant for ImagePath; the view binds its Image source to that value.
        /// </summary>
        public const string ImagePath_None = "";
        public const string ImagePath_断开连接 = "断开连接.png";
        public const string ImagePath_Warning = "感叹号.png";
        public const string ImagePath_Error = "网络异常.png";

        public static FrmTip FrmTipSinger;
        public FrmTipViewModel ViewModel { get { return viewModel; } }
        private FrmTipViewModel viewModel;
        public static FrmTip CreateInstance()
        {
            if (FrmTipSinger == null||!FrmTipSinger.IsActive)
            {
                FrmTipSinger = new FrmTip();
            }
            return FrmTipSinger;
        }
        /// <summary>
        /// 设备断开连接
        /// </summary>
        /// <returns></returns>
        public static FrmTip CreateInstance_DeviceDisconnect()
        {
            if (FrmTipSinger == null || !FrmTipSinger.IsActive)
            {
                FrmTipSinger = new FrmTip();
                // The header text comes from the language resources under the key btnDisconnect,
                // while the message is a fixed literal.
                FrmTipSinger.ViewModel.Title = ResxEdit.Lang.ReadResxBystrKey("btnDisconnect");
                FrmTipSinger.ViewModel.Content= "<设备名称>设备已断连";
                FrmTipSinger.ViewModel.ImagePath = ImagePath_断开连接;
            }
            return FrmTipSinger;
        }
        /// <summary>
        /// 设备连接中
        /// </summary>
        /// <returns></returns>
        public static FrmTip CreateInstance_DeviceConnecting()
        {
            if (FrmTipSinger == null || !FrmTipSinger.IsActive)
            {
                FrmTipSinger = new FrmTip();
                FrmTipSinger.ViewModel.Title = "设备连接中...";
                FrmTipSinger.ViewModel.Content = "";
                // Content and image path are set to empty strings, so only the header text is
                // filled.
                FrmTipSinger.ViewModel.ImagePath = "";
            }
            return FrmTipSinger;
        }

        private FrmTip()
        {
            InitializeComponent();
            viewModel = new FrmTipViewModel();
            this.DataContext = viewModel;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            FrmTipSinger = null;
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            FrmTipSinger = null;
        }
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

    }
}

/*
 * Backs the device window with bindable user name, search text and device-panel visibility, plus
 * three commands that act on the window passed in as the command parameter. Minimise and maximise
 * change the window state directly, while close hands off to the window's own RequireCloseMethod.
 * Every setter except ProjectId raises PropertyChanged with its property name.
 */
using KNXnetIPLittleHelper.Common;
using KNXnetIPLittleHelper.Frm;
using KNXnetIPLittleHelper.Util;
using KNXNetIPDeviceManager;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace KNXnetIPLittleHelper.ViewModel
{
    public class FrmDeviceViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null) PropertyChanged(this, e);
        }
        
        /// <summary>
        /// The device area starts hidden until something sets DeviceVisibility.
        /// </summary>
        private Visibility deviceVisibility = Visibility.Hidden;
        public Visibility DeviceVisibility
        {
            get { return deviceVisibility; }
            set { deviceVisibility = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DeviceVisibility"));
            }
        }
       
        /// <summary>
        /// All three commands are built here and can always execute; each expects the
        /// CommandParameter to be the window itself, because the parameter is cast with as and then
        /// used without a null check.
        /// </summary>
        public FrmDeviceViewModel()
        {
            MinWindowCommand = new CommandBase ();
            MinWindowCommand.DoExecute = (o) =>
            {

                (o as Window).WindowState = WindowState.Minimized;
            };
            MinWindowCommand.DoCanExecute = (o) =>
            {
                return true;
            };
            MaxWindowCommand = new CommandBase();
            // Acts as a toggle: a maximized window goes back to Normal; otherwise the maximum size
            // is capped at the primary screen's maximized dimensions before maximizing, so the
            // window fills that area instead of going beyond it.
            MaxWindowCommand.DoExecute = (o) => {
                Window mainWindow = o as Window;
                if (mainWindow.WindowState == WindowState.Maximized)
                {
                    mainWindow.WindowState = WindowState.Normal;
                }
                else
                {
                    mainWindow.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                    mainWindow.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
                    mainWindow.WindowState = WindowState.Maximized;
                }
            };
            MaxWindowCommand.DoCanExecute = (o) =>
            {
                return true;
            };
            CloseWindowCommand = new CommandBase ();
            CloseWindowCommand.DoExecute = (o) => {
                // Here the parameter must be an FrmDevice, not just any Window, because closing
                // goes through its RequireCloseMethod.
                FrmDevice mainWindow = o as FrmDevice;
                mainWindow.RequireCloseMethod();
            };
            CloseWindowCommand.DoCanExecute = (o) =>
            {
                return true;
            };
        }

        /// <summary>
        /// A plain auto-property that starts as null and raises no change notification.
        /// </summary>
        public int ? ProjectId { get; set; }
        private string userName;

        public string UserName
        {
            get { return userName; }
            set {
                userName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UserName"));
            }
        }
        private string searchInfo;

        public string SearchInfo
        {
            get { return searchInfo; }
            set { 
                searchInfo = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SearchInfo"));
            }
        }
        /// <summary>
        /// 添加的命令
        /// </summary>
        public CommandBase MinWindowCommand { get; set; }
        public CommandBase MaxWindowCommand { get; set; }
        public CommandBase CloseWindowCommand { get; set; }
    }
}

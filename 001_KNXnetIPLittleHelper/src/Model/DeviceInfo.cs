/*
 * Holds one scanned device's state for a data-grid row and notifies bindings through
 * PropertyChanged. Each notifying setter stores its field and then raises events for the property
 * and any properties computed from it. OnLineState, RemoteSwitchState and TempAuCode together
 * decide whether the connect command can run, and ConnectState decides whether the test command
 * can run. BtnActionStrInit turns the online and remote-switch values into a localized button
 * caption, but it runs only when the caller invokes it.
 */
using KNXNetIPDeviceManager.Data;
using ResxEdit;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace KNXnetIPLittleHelper.Model
{
	/// <summary>
	/// 扫描到的本地设备描述
	/// </summary>
	public class DeviceInfo : INotifyPropertyChanged
	{
		public DeviceInfo()
		{
			// Both commands are given this object's predicate methods, so whether a button is
			// enabled is read from this instance's fields each time a command is queried.
			this.TestButtonCommand = new RelayCommand(TestExecuteMethod, CanTestExecuteMethod);
			this.ConnecteButtonCommand = new RelayCommand(ConnecteExecuteMethod, CanConnecteExecuteMethod);
		}
        bool testCanExecute = false;
        /// <summary>
        /// 是否可执行点击事件
        /// </summary>
        public bool TestCanExecute
        {
            get
            {
                return testCanExecute;
            }
            set
            {
                // The setter only stores the value and raises no PropertyChanged. The test button
                // picks the value up through CanTestExecuteMethod when the command is next
                // queried.
                if (testCanExecute == value)
                    return;
                testCanExecute = value;
            }
        }
        ICommand testButtonCommand;
        public ICommand TestButtonCommand    //由命令发起者发布出去的.
        {
            get { return this.testButtonCommand; }
            set { testButtonCommand = value; }
        }
        /// <summary>
        /// 这个方法一定要记住返回的是一个Bool类型，如果你写的方法是 Void类型那肯定是有问题的
        /// 刚开始学习的时候一定要learn ,learn how to use the WPF Command Binding.
        /// 万能的微软告诉我们的命令
        /// </summary>
        private bool CanTestExecuteMethod(object obj)
        {
            // Returns the flag that the ConnectState setter maintains.
            return testCanExecute;   //表示当前这个命令可以执行（可以理解为按钮是使用还是不适用而表示出的的意义）
        }
        /// <summary>
        /// 这是个要执行的命令
        /// </summary>
        /// <param name="obj">从页面中传过来的值，使用时需要注意转换</param>
        public void TestExecuteMethod(object obj)   //命令触发操作.
        {
            // The command parameter must be a DataGrid, or the cast throws InvalidCastException.
            // The "as" cast gives null when ItemsSource is not an
            // ObservableCollection<DeviceInfo>.
            DataGrid dg = (DataGrid)obj;
            var dc = dg.ItemsSource as ObservableCollection<DeviceInfo>;
        }

        bool connecteCanExecute = true;
		/// <summary>
		/// 是否可执行点击事件
		/// </summary>
		public bool ConnecteCanExecute
        {
            get
            {
                return connecteCanExecute;
            }
            set
            {
                if (connecteCanExecute == value)
                    return;
                connecteCanExecute = value;
            }
        }
        ICommand connecteButtonCommand;
        public ICommand ConnecteButtonCommand    //由命令发起者发布出去的.
        {
            get { return this.connecteButtonCommand; }
            set { connecteButtonCommand = value; }
        }
        private bool CanConnecteExecuteMethod(object obj)
        {
            // A non-empty temporary code skips the offline and remote-switch checks. Example:
            // tempAuCode null, onLineState 1, remoteSwitchState 0 falls through and returns
            // connecteCanExecute, true by default. Null, onLineState 0 returns false. A code of
            // "x" with onLineState 0 also falls through.
            if (string.IsNullOrEmpty(tempAuCode)&&(onLineState.Equals(0)|| remoteSwitchState.Equals(1)))   //表示当前这个命令可以执行（可以理解为按钮是使用还是不适用而表示出的的意义）
            {
                return false;
            }
            return connecteCanExecute;
        }

        public void ConnecteExecuteMethod(object obj)   //命令触发操作.
        {
            DataGrid dg = (DataGrid)obj;
            var dc = dg.ItemsSource as ObservableCollection<DeviceInfo>;
        }
        /// <summary>
        /// Plain auto-properties like this one raise no change event, so a bound cell does not
        /// refresh when they are reassigned.
        /// </summary>
        [Description("设备描述")]
        public string DeviceDesc { get; set; }
		string tempAuCode;
		/// <summary>
		/// 临时授权码
		/// </summary>
		public string TempAuCode
		{
			get
			{
				return tempAuCode;
			}
			set
			{
				// The field is stored before the visibility update. Null or empty hides the
				// authorization marker, and any other text shows it. Each write raises two events:
				// IsAuthorizationDevice first, then TempAuCode.
				tempAuCode = value;
				if (string.IsNullOrEmpty(value))
				{
					IsAuthorizationDevice = Visibility.Hidden;
				}
				else
				{
					IsAuthorizationDevice = Visibility.Visible;
				}
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs(nameof(TempAuCode)));
				}
			}
		}

		/// <summary>
		/// Both the TempAuCode and bindType setters write this, so whichever was set last decides
		/// the marker. Writing the public field directly raises no event.
		/// </summary>
		public Visibility isAuthorizationDevice = Visibility.Hidden;
		/// <summary>
		/// 是授权设备
		/// </summary>
		public Visibility IsAuthorizationDevice
		{
			get
			{
				return isAuthorizationDevice;
			}
			set
			{
				isAuthorizationDevice = value;
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsAuthorizationDevice)));
				}
			}
		}
		[Description("ID")]
		public int ID { get; set; }
		[Description("设备识别码")]
		public string DeviceUid { get; set; }
		[Description("工程描述")]
		public string ProjectDesc { get; set; }
		[Description("公司描述")]
		public string CompanyDesc { get; set; }
		[Description("登陆时间")]
		public int nAliveTime { get; set; }
		int onLineState = 0;
		/// <summary>
		/// 0-离线，1-在线
		/// </summary>
		[Description("在线状态")]
		public int OnLineState
		{
			get
			{
				return onLineState;
			}
			set
			{
				onLineState = value;
				if (PropertyChanged != null)
				{
					// OnLineStateStr and OnLineStateVisibility are computed from onLineState and
					// have no setters, so they are announced here.
					PropertyChanged(this, new PropertyChangedEventArgs(nameof(OnLineState)));
					PropertyChanged(this, new PropertyChangedEventArgs(nameof(OnLineStateStr)));
					PropertyChanged(this, new PropertyChangedEventArgs(nameof(OnLineStateVisibility)));
				}
			}
		}
		/// <summary>
		/// 在线状态图标
		/// </summary>
		[Description("在线状态图标")]
		public Visibility OnLineStateVisibility
		{
			get
			{
				// Only 1 shows the icon. 0 and any other value hide it.
				if (onLineState==1)
				{
					return Visibility.Visible;
				}
				else
				{
					return Visibility.Hidden;
				}
			}
		}
		/// <summary>
		/// 在线状态
		/// </summary>
		public string OnLineStateStr
		{
			get
			{
				// Values other than 0 and 1 give an empty status text.
				if (onLineState == 0)
				{
					return "离线";
				}
				else if (onLineState == 1)
				{
					return "在线";
				}
				else
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Public field read by CanConnecteExecuteMethod and BtnActionStrInit. Assigning it
		/// directly skips the events raised by RemoteSwitchState.
		/// </summary>
		public int remoteSwitchState = 0;
		/// <summary>
		/// 远程设备服务器上的视频通道开关状态
		/// </summary>
		[Description("远程通道开关状态")]
		public int RemoteSwitchState
		{
			get
			{
				return remoteSwitchState;
			}
			set
			{
				remoteSwitchState = value;
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs(nameof(RemoteSwitchState)));
					PropertyChanged(this, new PropertyChangedEventArgs(nameof(RemoteSwitchStateVisibility)));
				}
			}
		}
		/// <summary>
		/// 远程设备服务器上的视频通道开关状态
		/// </summary>
		[Description("远程通道开关状态")]
		public Visibility RemoteSwitchStateVisibility
		{
			get
			{
				// This is the reverse of the online icon's rule: the icon is visible only for 0,
				// and 1 or any other value hides it.
				if (remoteSwitchState == 0)
				{
					return Visibility.Visible;
				}
				else
				{
					return Visibility.Hidden;
				}
			}
		}
		string remoteSwitchStateStr;
		public string RemoteSwitchStateStr
		{
			get
			{
				return remoteSwitchStateStr;
			}
			set
			{
				remoteSwitchStateStr = value;
				if (PropertyChanged != null)
				{
					// This caption is set from outside. Unlike BtnActionStr, nothing in this class
					// derives it from remoteSwitchState.
					PropertyChanged(this, new PropertyChangedEventArgs(nameof(RemoteSwitchStateStr)));
				}
			}
		}
		[Description("")]
		public string LoginIP { get; set; }


        ConnectStateEnum connectState = ConnectStateEnum.NoConnecte;
        public ConnectStateEnum ConnectState
        {
            get
            {
                return connectState;
            }
            set
            {
                connectState = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(ConnectState)));
                }
                // Only NoConnecte and Connecting disable the test command, and every other enum
                // value enables it. TestCanExecute is set after the ConnectState event has been
                // raised.
                if (connectState == ConnectStateEnum.NoConnecte|| connectState == ConnectStateEnum.Connecting)
                {
                    TestCanExecute = false;
                }
                else
                {
                    TestCanExecute = true;
                }
            }
        }
        string btnTestActionStr = "连接测试";
        public string BtnTestActionStr
        {
            get
            {
                return btnTestActionStr;
            }
            set
            {
                btnTestActionStr = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(BtnTestActionStr)));
                }
            }
        }

        /// <summary>
        /// Starts with the same caption as the online-and-free branch of BtnActionStrInit, whatever
        /// the initial state fields hold.
        /// </summary>
        string btnActionStr = Lang.ReadResxBystrKey("btnConnectedDevices");

        /// <summary>
        /// The OnLineState and RemoteSwitchState setters do not call this, so call it after
        /// changing either one or the caption goes stale.
        /// </summary>
        public void BtnActionStrInit()
        {
            // Branches are checked in order. Online 1 with switch 0 gives the connect caption, and
            // online 1 with switch 1 gives the busy caption. Online 0 gives the offline caption
            // whatever the switch holds. Any other mix, such as online 1 with switch 2 or online
            // 2, gives the unknown caption.
            if (onLineState.Equals(1) && remoteSwitchState.Equals(0))
            {
                BtnActionStr = Lang.ReadResxBystrKey("btnConnectedDevices");

            }
            else if (onLineState.Equals(1) && remoteSwitchState.Equals(1))
            {
                BtnActionStr = Lang.ReadResxBystrKey("btnDeviceBusy");

            }
            else if (onLineState.Equals(0))
            {
                BtnActionStr = Lang.ReadResxBystrKey("btnEquipmentOffline");
            }
            else
            {
                BtnActionStr = Lang.ReadResxBystrKey("btnUnknownState");
            }

        }
        public string BtnActionStr
        {
            get
            {
                return btnActionStr;
            }
            set
            {
                btnActionStr = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(BtnActionStr)));
                }
            }
        }

        /// <summary>
        /// Null while nothing is subscribed, which is why every setter checks it before raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// ping後的值
        /// </summary>
        string pingStr;
        public string PingStr
        {
            get
            {
                return pingStr;
            }
            set
            {
                pingStr = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PingStr)));
                }
            }
        }
        /// <summary>
        /// Red until a caller assigns another brush.
        /// </summary>
        Brush pingForeground = Brushes.Red;
        /// <summary>
        /// Ping值颜色
        /// </summary>
        public Brush PingForeground
        {
            get
            {
                return pingForeground;
            }
            set
            {
                pingForeground = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(PingForeground)));
                }
            }
        }

        public int bindStatus { get; set; }
        /// <summary>
        /// bindType has no storage of its own and reads and writes bindStatus. Only assigning
        /// through bindType updates IsAuthorizationDevice, showing it for 1 and hiding it for
        /// anything else. Setting bindStatus directly changes neither the marker nor any event.
        /// </summary>
        public int bindType { get { return bindStatus; }
            set {
                bindStatus = value;
                if (bindStatus ==1)
                {
                    IsAuthorizationDevice = Visibility.Visible;
                }
                else
                {
                    IsAuthorizationDevice = Visibility.Hidden;
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(bindType)));
                }
            }
        }

        /// <summary>
        /// Stored as plain strings with no parsing and no change notification.
        /// </summary>
        public string startTime { get; set; }
        public string endTime { get; set; }
    }
}

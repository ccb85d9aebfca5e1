/*
 * Runs the device window: it lists an engineer's gateways page by page, connects to one of them
 * through a message-queue client and relays local network traffic to it. A background thread loads
 * the projects and then the first page. go2Page queries the server, and flushDeviceMethod merges
 * online and binding state into the rows, which a one-shot timer repeats every 30 seconds.
 * Connecting fetches broker settings and a certificate, opens the queue client and a MyKnxudp
 * instance, then loops in IsConnectedCheck with heartbeats until isConnected drops. Local UDP,
 * multicast and TCP events are wrapped and sent to the queue, while
 * mMyRabbitMQ_OnQueuesDataInAsync decodes incoming frames and writes them to local sockets, with
 * shared counters and heartbeat queues touched from several threads.
 */
using KNXNetIPDeviceManager;
using KNXNetIPDeviceManager.Data;
using KNXnetIPLittleHelper.ComEnum;
using KNXnetIPLittleHelper.Command;
using KNXnetIPLittleHelper.DTO;
using KNXnetIPLittleHelper.Enum;
using KNXnetIPLittleHelper.Model;
using KNXnetIPLittleHelper.Service;
using KNXnetIPLittleHelper.Usercontrol;
using KNXnetIPLittleHelper.Util;
using KNXnetIPLittleHelper.ViewModel;
using ManagerCenter.Data;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DeviceInfo = KNXnetIPLittleHelper.Model.DeviceInfo;
using ProjectInfo = KNXnetIPLittleHelper.Model.ProjectInfo;

namespace KNXnetIPLittleHelper.Frm
{
    /// <summary>
    /// FrmDevice.xaml 的交互逻辑
    /// </summary>
    public partial class FrmDevice : Window
    {
        // 该变量决定是否发送心跳包测试
        public static bool TestHeartEnable = false;
        // 该变量决定是否发送心跳包超时测试
        public static bool TestHeartTimeOutEnable = false;
        /// <summary>
        /// When false, the constructor hides the status bar that holds the heartbeat, UDP and TCP
        /// counters; it is read from the TestTipEnable app setting.
        /// </summary>
        public static bool TestTipEnable = false;
        // 定义tcp接收时间间隔
        public static int TcpRxFrameMinTime = 10;

        /// <summary>
        /// Traffic counters shown in the status bar. ConnectDevice resets them to zero. Socket and
        /// queue callbacks increment them, and the labels are then updated through the dispatcher.
        /// mHeartPCToDeviceCnt also gates heartbeats: IsConnectedCheck sends one only while it is
        /// below 1, unless TestHeartEnable is set.
        /// </summary>
        int mHeartPCToDeviceCnt, mHeartPCFromDeviceCnt, mUdpPCToDeviceCnt, mUdpPCFromDeviceCnt, mTcpPCToDeviceCnt, mTcpPCFromDeviceCnt;
        int heartBeatTimer;
        bool mHBAckFlag;
        /// <summary>
        /// Created fresh for each connection by Init_knxnetip, and its events feed the queue
        /// client. disConnectDevice and the timeout path set it back to null, so the incoming-frame
        /// handler dereferences it only while a connection is live.
        /// </summary>
        private MyKnxudp myKnxUDP;  // 自定义的knxudp接口类
        /// <summary>
        /// Queue client for the connected device. It is non-null only between connect_to_device and
        /// close_AllConnection. BtnTestAction_Click compares its mDeviceUid with the clicked row to
        /// decide whether a test is allowed.
        /// </summary>
        private MqBase mMyRabbitMQ;
        /// <summary>
        /// Loaded in the constructor. ConnectDevice overwrites its mServerConfig with the broker
        /// host, port, credentials and certificate before every connection, and connect_to_device
        /// passes it on to MqFactory.
        /// </summary>
        private User_CONFIG mUserCfg;

        /// <summary>
        /// Time of the last TCP write from the queue to a local socket; tcpSleepMethod uses it to
        /// space consecutive writes.
        /// </summary>
        private DateTime tcpRxLastTime = DateTime.Now;
        /// <summary>
        /// Rows of the current page, rebuilt by go2Page. deviceGridBind copies the same DeviceInfo
        /// objects into a new collection for the grid, so changes made here through
        /// flushDeviceMethod show in the grid.
        /// </summary>
        private ObservableCollection<DeviceInfo> deviceList = new ObservableCollection<DeviceInfo>();
        /// <summary>
        /// Entry 0 is always a placeholder with ProjectId -1 that means no project filter; go2Page
        /// checks for that value.
        /// </summary>
        private List<ProjectInfo> projectInfos = new List<ProjectInfo>();
        /// <summary>
        /// Signalled by the incoming-frame handler when a heartbeat Response arrives. HeartCheck
        /// and the test button reset it before sending, then wait on it with a timeout.
        /// </summary>
        private AutoResetEvent au = new AutoResetEvent(false);
        /// <summary>
        /// The row being connected or already connected. ConnectDevice sets it only after the queue
        /// client is up. Every forwarding callback reads its DeviceUid to address outgoing
        /// messages, and so does the frame decoder.
        /// </summary>
        private DeviceInfo currentDevice;
        private FrmDeviceViewModel frmDeviceViewModel;
        private bool mDeviceAliveFlag = false;
        /// <summary>
        /// True from the end of ConnectDevice's setup until disConnectDevice. It is volatile
        /// because the IsConnectedCheck loops poll it while other code paths clear it.
        /// </summary>
        private volatile bool isConnected = false;
        /// <summary>
        /// One-shot timer that refreshes device state; TimerProc re-arms it after each run.
        /// </summary>
        private Timer timerQueryDevice;
        /// <summary>
        /// Shared across Connect clicks. The retry loop in BtnAction_ClickAsync stops once its
        /// Result is true, which happens only when ConnectDevice meets a device that is already
        /// connected.
        /// </summary>
        private ConnectMessage result = new ConnectMessage() { Result = false, isExitApp = false };
        /// <summary>
        /// 是否已经断开连接
        /// </summary>
        private bool disConnected = false;
        /// <summary>
        /// 记录应答当前应答心跳状态
        /// </summary>
        private Queue<double> sendHeartTimeList = new Queue<double>();
        /// <summary>
        /// Send time, in milliseconds, of the most recent heartbeat. Each send overwrites it, so a
        /// ping value is always the response time minus the latest send, even if the response
        /// belongs to an earlier heartbeat.
        /// </summary>
        private double nHeartStartStamp;
        /// <summary>
        /// Holds up to three receive times of heartbeat Response frames. IsConnectedCheck compares
        /// it with sendHeartTimeList to detect a timeout.
        /// </summary>
        private Queue<double> revHeartTimeList = new Queue<double>();
        /// <summary>
        /// Guards both heartbeat queues, which are written on the queue callback thread and on
        /// worker tasks and read by the UI loop.
        /// </summary>
        private readonly object heartListLock = new object();
        /// <summary>
        /// 更新界面的时候，界面中设备的信息比从后台中获取的信息快
        /// </summary>
        private TRespModel<List<EngineerDeviceListRespModel.RecordsInfo>> respDeviceObj;

        /// <summary>
        /// 工程ID和Comid
        /// </summary>
        private int engineerId = Convert.ToInt32(Header.engineerId);
        /// <summary>
        /// Copied from Header when the window is built; every EngineerService call sends these two
        /// values with Header.userId.
        /// </summary>
        private int CompanyId = Header.CompanyId;

        /// <summary>
        /// Builds the window, reads the app settings and user configuration, starts loading
        /// projects in the background and arms the 30-second state timer.
        /// </summary>
        public FrmDevice()
        {
            InitializeComponent();

            #region 动态调整设备对话框的大小
            //获取工作区域大小：
            double width = SystemParameters.WorkArea.Width;
            double heith = SystemParameters.WorkArea.Height;
            //获取整个屏幕工作区域大小：
            double sWidth = SystemParameters.PrimaryScreenWidth;
            double sHeith = SystemParameters.PrimaryScreenHeight;
            // Limits the maximized size of this borderless window to the system's maximized
            // primary-screen dimensions.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            this.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
            if(width> 1300)
            {
                this.Width = 1300;
            }
            #endregion

            #region 设置设备搜索框中的文本
            // The view model is declared as a window resource and used as the search box's binding
            // source. Taking it from that binding makes the DataContext, this field and the box
            // share one instance, so go2Page sees what the user typed.
            Binding bind = BindingOperations.GetBinding(txtSearchDeviceInfo, TextBox.TextProperty);
            FrmDeviceViewModel deviceViewModel = bind.Source as FrmDeviceViewModel;
            this.DataContext = deviceViewModel;
            this.frmDeviceViewModel = deviceViewModel;
            frmDeviceViewModel.UserName = Header.UserName;
            // Long user names are cut for the title combo: for a 14-character name the first 10
            // characters are kept and "..." is added.
            if (frmDeviceViewModel.UserName.Length > 10)
            {
                frmDeviceViewModel.UserName = frmDeviceViewModel.UserName.Substring(0, 10) + "...";
            }
            #endregion
            // The list is still empty at this point, so this shows the "No device" panel until the
            // first page arrives.
            deviceGridBind();

            var stTestHeartEnable = ConfigurationManager.AppSettings["TestHeartEnable"];
            // Only the value "true", in any letter case, turns a test flag on; a missing key or
            // any other value leaves it false.
            if (!string.IsNullOrWhiteSpace(stTestHeartEnable) && "true".Equals(stTestHeartEnable.ToLower()))
            {
                FrmDevice.TestHeartEnable = true;
            }
            var stTestHeartTimeOutEnable = ConfigurationManager.AppSettings["TestHeartTimeOutEnable"];
            if (!string.IsNullOrWhiteSpace(stTestHeartTimeOutEnable) && "true".Equals(stTestHeartTimeOutEnable.ToLower()))
            {
                FrmDevice.TestHeartTimeOutEnable = true;
            }
            var stTestTipEnable = ConfigurationManager.AppSettings["TestTipEnable"];
            if (!string.IsNullOrWhiteSpace(stTestTipEnable) && "true".Equals(stTestTipEnable.ToLower()))
            {
                FrmDevice.TestTipEnable = true;
            }
            var stTcpRxFrameMinTime= ConfigurationManager.AppSettings["TcpRxFrameMinTime"];
            int tcpRxFrameMinTime;
            // A missing or non-numeric TcpRxFrameMinTime keeps the default of 10.
            if (!string.IsNullOrWhiteSpace(stTcpRxFrameMinTime) && int.TryParse(stTcpRxFrameMinTime, out tcpRxFrameMinTime))
            {
                FrmDevice.TcpRxFrameMinTime = tcpRxFrameMinTime;
            }

            #region 读取配置
            mUserCfg = new User_CONFIG();
            if (mUserCfg.Json_ReadConfig())
            {
            }

            // If the server settings are missing, a prompt is shown, but construction goes on;
            // ConnectDevice later fills the broker settings from the server.
            if (!mUserCfg.serverReadConfig())
            {
                string lblPrompt = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                string configMissing = ResxEdit.Lang.ReadResxBystrKey("messageServerConfigurationMissing");
                FrmOkMessageBox frmOkMessageBox = FrmOkMessageBox.CreateInstance(lblPrompt, configMissing, "感叹号.png");
                frmOkMessageBox.ShowDialog();
            }
            #endregion

            var font = Application.Current.FindResource("IconFont") as FontFamily;

            deviceGridBind();

            // The project request runs on its own thread so the window can appear first;
            // initThread hands the results back to the UI thread.
            Thread thread = new Thread(initThread);

            thread.Start();

            // myPage calls this before it navigates, and a false return blocks paging while a
            // device is connected.
            myPage.CanClickEvent += MyPage_CanClickEvent;
            myPage.GotoEventWith += myPage_GotoEventWith;

            var dictionaryList = Application.Current.Resources.MergedDictionaries.ToList();
            //Need to do this to change the Tema
            string requestedCulture = @"Resources\Resource.en-US.xaml";
            var resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            if (resourceDictionary.Contains("lblSoftwareName"))
            {
                string cc = resourceDictionary["lblSoftwareName"].ToString();
            }

            this.Loaded += FrmDevice_Loaded;
            this.SizeChanged += FrmDevice_SizeChanged;
            if (!TestTipEnable)
            {
                gridStatus.Visibility = Visibility.Hidden;
            }
            // A due time of 30000 ms with period 0 fires once; TimerProc schedules the next run
            // itself.
            timerQueryDevice = new Timer(TimerProc);
            timerQueryDevice.Change(30000, 0);
        }

        #region 发送消息
        /// <summary>
        /// 连接中状态，需要将其他的连接按钮进行Disable;正常状态下，不能将自身的按钮Disable掉
        /// </summary>
        /// <param name="flag"></param>
        private void setOtherUICanOperate(bool flag)
        {
            // Only rows whose DeviceUid matches currentDevice are updated; other rows keep their
            // current enabled state.
            ObservableCollection<DeviceInfo> data = deviceGrid.ItemsSource as ObservableCollection<DeviceInfo>;
            List<DeviceInfo> deviceCollection = data.Where(d => d.DeviceUid == currentDevice?.DeviceUid).ToList();
            foreach (var item in deviceCollection)
            {
                // The button stays enabled only while its label is one of the connect, disconnect
                // or connecting texts. The check compares localized resource strings, so it works
                // in any UI language. BtnActionStrInit then recomputes the label from the row's
                // state.
                if (ResxEdit.Lang.ReadResxBystrKey("btnConnectedDevices") == item.BtnActionStr
                    || ResxEdit.Lang.ReadResxBystrKey("btnDisconnect") == item.BtnActionStr
                    || ResxEdit.Lang.ReadResxBystrKey("btnConnecting") == item.BtnActionStr)
                {
                    item.ConnecteCanExecute = true;
                }
                else
                {
                    item.ConnecteCanExecute = false;
                }
                item.BtnActionStrInit();
            }
            InvalidateVisual();
            // With flag false, the project combo, search, refresh and add buttons and the pager
            // are disabled while a device is connecting or connected. The grid itself stays
            // enabled so its Disconnect button can still be clicked.
            gridDevice.IsEnabled = flag;
            myPage.IsEnabled = flag;
        }
        /// <summary>
        /// DataGrid失去焦点
        /// </summary>
        private void deviceGridLostFocus()
        {
            this.txtSearchDeviceInfo.Focus();
        }
        /// <summary>
        /// 发送心跳(太耗时)
        /// </summary>
        /// <param name="state"></param>
        private void sendHeart(object o)
        {
            // Runs on a task-pool thread started by HeartCheck or the test button; a null or
            // non-DeviceInfo argument sends nothing.
            DeviceInfo device = o as DeviceInfo;
            if (device == null) return;
            // Builds a state-request frame, wraps it into a queue message addressed to
            // currentDevice and the engineer, and publishes it as UTF-8 bytes.
            DataModel da = new CommandHelper().PingDataDeal(Frame03StateMessageEnum.Req);
            string wrapMQMsgService = new WrapMQMsgService().MakeMsgReturnJson(da.SendData, currentDevice.DeviceUid, Header.engineerId);
            mMyRabbitMQ.SendBytesData(Encoding.UTF8.GetBytes(wrapMQMsgService));
            // Ticks converted to milliseconds give an absolute timestamp, comparable with the
            // receive times the frame handler records the same way.
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks);
            nHeartStartStamp = ts.TotalMilliseconds;
            mHeartPCToDeviceCnt++;

            // This runs off the UI thread, so the counter label is updated through the dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                txtHeartTxCnt.Text = "HTxCnt:" + mHeartPCToDeviceCnt.ToString();
            }));

            //将发送时间记录
            lock (heartListLock)
            {
                //确保队列中只有当前设备PING值
                if (sendHeartTimeList.Count >= 3)
                {
                    sendHeartTimeList.Dequeue();
                }
                sendHeartTimeList.Enqueue(nHeartStartStamp);
            }
            string str = string.Join(",", da.Data.Select(d => d.ToString("X2")).ToList());
            LogWrite.Add_log_mqtt($"转发测试设备的数据到MQ,Addr={device.DeviceUid.PadRight(21)},数据:{str}");
        }

        /// <summary>
        /// 如果网关设备是联通状态，则发送此函数
        /// </summary>
        /// <param name="state"></param>
        private async Task<bool> HeartCheck(DeviceInfo device)
        {
            // Reset comes before sending, so a signal left over from an earlier response is not
            // taken as the answer to this heartbeat.
            au.Reset();
            Task t = new Task(sendHeart, device);
            t.Start();
            // The continuation blocks for up to one second on au and yields true only if a
            // heartbeat Response arrives in that time; the sent frame's ping is then taken by the
            // caller.
            Task<bool> t2 = t.ContinueWith((a) =>
            {
                //当发送成功后才执行下面的代码                 
                bool status = au.WaitOne(TimeSpan.FromSeconds(1));
                return status;
            }, TaskContinuationOptions.ExecuteSynchronously);

            await t;
            await t2;
            return t2.Result;
        }
        #endregion


        #region 页面的显示和隐藏逻辑
        /// <summary>
        /// System.Threading.Timer invokes this on a thread-pool thread, not the UI thread.
        /// </summary>
        private void TimerProc(object state)
        {
            // The state object is the Timer object.
            Timer t = (Timer)state;

            // flushDeviceMethod returns true only when the server reports status 3001; the timer
            // is then not re-armed, so state polling stops.
            bool forceStop = flushDeviceMethod();

            if(!forceStop)
                timerQueryDevice.Change(30000, 0);
        }
        private void FrmDevice_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The grid is split into ten rows after 74 pixels for the header and margin. For
            // example, an ActualHeight of 474 gives 40 per row, while 300 gives 22.6, which is
            // raised to the 30-pixel minimum.
            double rowHeight = (deviceGrid.ActualHeight - 64 - 10) / 10;
            deviceGrid.RowHeight = rowHeight < 30 ? 30 : rowHeight;
        }

        private void FrmDevice_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion


        #region 设备界面逻辑
        
        /// <summary>
        /// 检查当前窗体是不是已经有设备连接成功
        /// </summary>
        /// <returns></returns>
        private bool MyPage_CanClickEvent()
        {
            // If a device is connected, the user is told which one and false is returned, so the
            // pager does not change pages.
            bool v = isHaveDeviceConnected();
            if (v)
            {
                string lblPrompt = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                string msg = string.Format(ResxEdit.Lang.ReadResxBystrKey("messageDevice_exit_tip_1"), currentDevice.DeviceUid);
                FrmOkMessageBox frmOkMessageBox = FrmOkMessageBox.CreateInstance(lblPrompt, msg, "感叹号.png");
                frmOkMessageBox.ShowDialog();
            }
            return !v;
        }
        /// <summary>
        /// 检查当前窗体是不是已经有设备连接成功
        /// </summary>
        /// <returns></returns>
        private bool isHaveDeviceConnected()
        {
            if (currentDevice != null && currentDevice.ConnectState == ConnectStateEnum.Connected)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 线程初始化项目列表和设备列表
        /// </summary>
        private void initThread()
        {
            string error;
            // Runs on the background thread started by the constructor. If the service reports an
            // error, neither the project list nor the device page is loaded.
            string result = new EngineerService().GetProjectList(engineerId, CompanyId, Header.userId, out error);
            Console.WriteLine(string.Format($"获取engineerId={engineerId}的工程列表结果:{result}"));
            if (string.IsNullOrEmpty(error))
            {
                //返回正常
                var respObj = JsonConvert.DeserializeObject<EngineerRespModel>(result);
                if (respObj != null && respObj.result != null)
                {
                    projectInfos.Clear();
                    // The placeholder with ProjectId -1 is added first, so index 0 means all
                    // projects; btnFlushDevice_Click selects it to clear the filter.
                    projectInfos.Add(new ProjectInfo()
                    {
                        ProjectId = -1,
                        ProjectName = ResxEdit.Lang.ReadResxBystrKey("messageSelectProject"),
                    });
                    foreach (var item in respObj.result)
                    {
                        projectInfos.Add(new ProjectInfo()
                        {
                            ProjectCode = item.projectCode,
                            ProjectId = item.projectId,
                            ProjectName = item.projectName
                        });
                    }
                }

                //界面中显示设备
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    cboProjectName.ItemsSource = projectInfos;

                    int pageIndex = myPage.Currentpage;
                    int pageSize = myPage.Numperpage;
                    go2Page(pageIndex, pageSize);
                }));
            }
        }
        /// <summary>
        /// 设备列表绑定
        /// </summary>
        private void deviceGridBind()
        {
            // Builds a new collection on every call and numbers the rows 1..n in the current
            // deviceList order, so the No. column restarts at 1 on each page.
            ObservableCollection<DeviceInfo> list = new ObservableCollection<DeviceInfo>();
            int index = 0;
            if (deviceList != null)
            {
                foreach (var item in deviceList)
                {
                    item.ID = ++index;
                    list.Add(item);
                }
            }
            // Tag keeps the same collection as ItemsSource.
            deviceGrid.ItemsSource = list;
            deviceGrid.Tag = list;
            // An empty page swaps the grid for the "No device" panel and sets the view model's
            // DeviceVisibility to match.
            if (list.Count > 0)
            {
                frmDeviceViewModel.DeviceVisibility = Visibility.Visible;
                gridDeviceList.Visibility = Visibility.Visible;
                gridNoDeviceList.Visibility = Visibility.Hidden;
            }
            else
            {
                frmDeviceViewModel.DeviceVisibility = Visibility.Hidden;
                gridDeviceList.Visibility = Visibility.Hidden;
                gridNoDeviceList.Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// 点击测试按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnTestAction_Click(object sender, RoutedEventArgs e)
        {
            //选择设备
            DataGrid dgv = deviceGrid;
            // The grid's CurrentItem is taken as the row whose Test button was clicked; with no
            // current row nothing happens.
            if (dgv.CurrentItem == null) return;
            DeviceInfo selectDevice = dgv.CurrentItem as DeviceInfo;

            // A test is possible only while a queue client exists and it belongs to the selected
            // device; otherwise a prompt explains why.
            if (mMyRabbitMQ == null)
            {
                string msg = ResxEdit.Lang.ReadResxBystrKey("messageEquipmentNotConnected");//"未建立设备连接，无法测试";
                string title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                FrmOkMessageBox frm = FrmOkMessageBox.CreateInstance(title, msg, "感叹号.png");
                frm.ShowDialog();
                return;
            }
            if (selectDevice.DeviceUid != mMyRabbitMQ.mDeviceUid)
            {
                string msg = ResxEdit.Lang.ReadResxBystrKey("messageEquipmentNotConnectedCannotTest");//"当前设备未建立连接，不能进行连接测试";
                string title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                FrmOkMessageBox frm = FrmOkMessageBox.CreateInstance(title, msg, "感叹号.png");
                frm.ShowDialog();
                return;
            }

            // Same pattern as HeartCheck, but it waits up to three seconds for the Response
            // signal.
            Func<DeviceInfo, Task<bool>> sendHeartAsync = async (device) =>
            {
                au.Reset();
                Task t = Task.Factory.StartNew(sendHeart, device);
                Task<bool> t2 = t.ContinueWith((a) =>
                {
                //当发送成功后才执行下面的代码                 
                bool answered = au.WaitOne(TimeSpan.FromSeconds(3));
                    return answered;
                }, TaskContinuationOptions.ExecuteSynchronously);

                await t2;
                return t2.Result;
            };

            // The ping cell shows a black "-" while waiting. On a timeout it stays "-", because
            // only a successful response writes a number.
            setDevicePingStrValue(selectDevice, "-");
            bool status = await sendHeartAsync(selectDevice);
            if (status)//连接有效
            {
                TimeSpan ts = new TimeSpan(DateTime.Now.Ticks);
                setDevicePingStrValue(selectDevice, ts.TotalMilliseconds - nHeartStartStamp);
            }
        }

        /// <summary>
        /// 设置PING值
        /// </summary>
        /// <param name="device"></param>
        /// <param name="time"></param>
        private void setDevicePingStrValue(DeviceInfo device, double time)
        {
            // Convert.ToInt32 rounds to the nearest integer, so 42.6 ms shows as a green "43" and
            // 999.7 shows as "1000". Any value above 1000, such as 1000.4, shows as a red ">1000".
            String value = (Convert.ToInt32(time)).ToString();
            if (time > 1000)
            {
                device.PingStr = ">1000";
                device.PingForeground = Brushes.Red;
            }
            else
            {
                device.PingStr = value;
                device.PingForeground = Brushes.Green;
            }
        }
        /// <summary>
        /// 设置PING值
        /// </summary>
        /// <param name="device"></param>
        /// <param name="time"></param>
        private void setDevicePingStrValue(DeviceInfo device, string s)
        {
            // Used for placeholder text such as "-" or an empty string, always in black.
            device.PingStr = s;
            device.PingForeground = Brushes.Black;
        }

        /// <summary>
        /// 断开设备连接
        /// </summary>
        /// <param name="selectDevice"></param>
        private void disConnectDevice(DeviceInfo selectDevice)
        {
            // The UI is reset first, and isConnected false makes IsConnectedCheck leave its loop
            // at its next poll. The server is then told the device went offline, and the queue
            // client and local sockets are disposed last. Exceptions are only logged, and the
            // run-state message appears either way.
            try
            {
                //删除PING 值
                setDevicePingStrValue(selectDevice, "");
                selectDevice.ConnectState = ConnectStateEnum.DisConnected;
                selectDevice.BtnActionStrInit();
                setOtherUICanOperate(true);
                isConnected = false;

                #region 取消订阅，修改Device的设备已经变为下线状态
                string error;
                string result = new EngineerService().DisableDeviceMessage(CompanyId, Header.userId, selectDevice.DeviceUid, out error);
                string msg = "DisableDeviceMessage DeviceUid=" + selectDevice.DeviceUid + "的结果:" + result;
                Console.WriteLine(msg);
                if (string.IsNullOrEmpty(error))
                {
                    var obj = JsonConvert.DeserializeObject<TRespModel<object>>(result);
                    if (obj != null)
                    {
                    }
                }
                #endregion
                close_AllConnection();//关闭之前的Mq操作
                myKnxUDP = null;
                mMyRabbitMQ = null;
            }
            catch(Exception e)
            {
                KNXNetIPDeviceManager.LogWrite.Add_log_unusual("断开设备连接异常:"+e.Message+ e.ToString());
            }
            showRunState($"已关闭设备连接!");
        }
        /// <summary>
        /// 设备列表-连接设备按钮
        /// 改变连接状态，需要禁止一系列操作
        /// 2022-07-31:当失去连接按键，修改后的属性值为：ConnectedDevices(已连接设备)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnAction_ClickAsync(object sender, RoutedEventArgs e)
        {

            //选择设备
            DataGrid dgv = deviceGrid;
            // Rows are found through the grid's CurrentItem, as for the Test button.
            if (dgv.CurrentItem == null) return;
            DeviceInfo selectDevice = dgv.CurrentItem as DeviceInfo;
            // Clicks count only while the label reads connect or disconnect. A click while the
            // label shows the connecting text is logged and ignored.
            if (selectDevice?.BtnActionStr!= ResxEdit.Lang.ReadResxBystrKey("btnConnectedDevices")
                &&ResxEdit.Lang.ReadResxBystrKey("btnDisconnect")!= selectDevice?.BtnActionStr)
            {
                LogWrite.Add_log_common("连接按钮事件,无效点击");
                return;
            }
            // A second click on a connected row disconnects it. disConnected false also ends a
            // retry loop still running from the first click.
            if (selectDevice.ConnectState == ConnectStateEnum.Connected)
            {
                disConnectDevice(selectDevice);
                disConnected = false;
                return;
            }

            // Marks an active connect loop. While it is true, flushDeviceMethod does not reset
            // button labels.
            disConnected = true;
            // ConnectDevice returns only after IsConnectedCheck ends, so a connection dropped by a
            // heartbeat timeout or by the server unbinding the device is attempted again a second
            // later. The loop stops when the user disconnects, when the shared result reports
            // success, or when an attempt fails with a prompt, which is then shown.
            while (!result.Result && disConnected)
            {
                // An attempt is made only if the last state response lists the device as online ==
                // 1 and bindStatus == 1. Otherwise, or with no state response yet, the loop keeps
                // waiting, and respDeviceObj changes only when flushDeviceMethod runs again.
                var device = respDeviceObj?.result?.Where(w => w.deviceId == selectDevice.DeviceUid && w.online==1 && w.bindStatus == 1).FirstOrDefault();
                if (device != null)
                {
                    result = await ConnectDevice(selectDevice);
                    if (result.Message != null)
                    {
                        disConnected = false;
                        var dr = FrmOkMessageBox.CreateInstance(result.Title, result.Message, result.TitleImage).ShowDialog();
                        // A sign-in conflict goes back to the login, as in flushDeviceMethod.
                        if (result.isExitApp && true.Equals(dr) && this.ExitEvent != null)
                        {
                            this.ExitEvent();
                        }
                    }
                }
                await Task.Delay(1000);
            }

        }

        /// <summary>
        /// 连接设备:检查占用情况、获取服务器地址和证书、订阅设备消息并建立MQ连接
        /// </summary>
        /// <param name="selectDevice"></param>
        /// <returns></returns>
        private async Task<ConnectMessage> ConnectDevice(DeviceInfo selectDevice)
        {
            // Returns a message with Result false and optional prompt texts on every failure. On
            // success it stays inside IsConnectedCheck for the whole connection and returns only
            // when that ends.
            LogWrite.Add_log_common("进入连接机制 -> 开始监控连接过程");
            ConnectMessage message = new ConnectMessage() { Result = false, isExitApp = false };
            if (selectDevice == null) return message;
            // Hitting an already connected device disconnects it and reports Result true, which
            // also stops the caller's retry loop.
            if (selectDevice.ConnectState == ConnectStateEnum.Connected)
            {
                LogWrite.Add_log_common("当前设备处于连接状态 -> 触发了断开连接");
                disConnectDevice(selectDevice);
                message.Result = true;
                return message;
            }
            // Only one device may be connected per window; a different connected device yields a
            // prompt naming it.
            if (isHaveDeviceConnected())
            {
                message.Message = string.Format(ResxEdit.Lang.ReadResxBystrKey("messageDevice_exit_tip_1"), currentDevice.DeviceUid);
                message.Title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                message.TitleImage = "感叹号.png";
                return message;
            }

            #region 检查设备是否被其他用户占用
            string occupiedError = null;
            // Task.Run keeps the HTTP call off the UI thread; the out value is captured through
            // the lambda's closure.
            string response = await Task.Run(() => new EngineerService().CheckDeviceIsOccupied(CompanyId, Header.userId, selectDevice.DeviceUid, out occupiedError));
            if (string.IsNullOrEmpty(occupiedError))
            {
                var occupiedObj = JsonConvert.DeserializeObject<TRespModel<bool>>(response);
                // A true result means another user holds the device, so the attempt stops here.
                if (occupiedObj != null && occupiedObj.result)
                {
                    message.Message = ResxEdit.Lang.ReadResxBystrKey("messageConnectFailAsOtherUsing");
                    message.Title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                    message.TitleImage = "感叹号.png";
                    return message;
                }
            }
            // The raw response is parsed again for status 3001, the signed-in-elsewhere code, and
            // isExitApp is set in that case.
            if (response != null)
            {
                var statusObj = JsonConvert.DeserializeObject<TRespModel<object>>(response);
                if (statusObj.statusCode == 3001)
                {
                    //已经被其他用户登录
                    message.Message = ResxEdit.Lang.ReadResxBystrKey("messageResp3001");
                    message.Title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                    message.TitleImage = "感叹号.png";
                    message.isExitApp = true;
                    return message;
                }
            }
            #endregion

            #region 获取设备可用的服务器地址
            string areaError = null;
            response = await Task.Run(() => new EngineerService().GetAvailableArea(CompanyId, Header.userId, selectDevice.DeviceUid, out areaError));
            if (!string.IsNullOrEmpty(areaError))
            {
                message.Message = areaError;
                message.Title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                message.TitleImage = "感叹号.png";
                return message;
            }
            var areaObj = JsonConvert.DeserializeObject<TRespModel<AvailableAreaRespModel>>(response);
            if (areaObj != null && areaObj.result != null)
            {
                // A URL of the form "host:8883" splits into serverUrl "host" and serverPort
                // "8883". Because empty parts are removed, ":8883" leaves one part and is
                // rejected.
                if (areaObj.result.url.Contains(":"))
                {
                    string[] arr = areaObj.result.url.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (arr.Length < 2)
                    {
                        message.Message = ResxEdit.Lang.ReadResxBystrKey("messageEquipmentConnectionAddressErrors");
                        message.Title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                        message.TitleImage = "感叹号.png";
                        return message;
                    }
                    mUserCfg.mServerConfig.serverUrl = arr[0];
                    mUserCfg.mServerConfig.serverPort = arr[1];
                }
                else
                {
                    // With no colon, only the host is replaced and serverPort keeps whatever value
                    // the configuration already had.
                    mUserCfg.mServerConfig.serverUrl = areaObj.result.url;
                }
                mUserCfg.mServerConfig.user = areaObj.result.username;
                mUserCfg.mServerConfig.password = areaObj.result.password;
                mUserCfg.mServerConfig.cafileMd5 = areaObj.result.cafileMd5;
                // TLS is turned off by default and turned on only when the area response has
                // sslStatus 1.
                mUserCfg.mServerConfig.tlsEnable = false;
                if (areaObj.result.sslStatus == 1)
                {
                    //启用SSL时优先使用本地缓存的证书
                    mUserCfg.mServerConfig.tlsEnable = true;
                    string sslContent = string.Empty;
                    // The certificate is cached under FileSslBasePath with cafileMd5 as its file
                    // name. IsPathInFolder rejects any name that would resolve outside that folder
                    // or into a subfolder.
                    string cafilePath = Header.FileSslBasePath + "/" + mUserCfg.mServerConfig.cafileMd5;
                    if (!IsPathInFolder(Header.FileSslBasePath, cafilePath))
                    {
                        message.Message = ResxEdit.Lang.ReadResxBystrKey("messageRequestCertificateFailed");
                        message.Title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                        message.TitleImage = "感叹号.png";
                        return message;
                    }
                    // A cached file is reused. Otherwise the certificate is downloaded, the folder
                    // is created if needed and the text is written to the cache for later
                    // connections.
                    if (File.Exists(cafilePath))
                    {
                        sslContent = File.ReadAllText(cafilePath);
                    }
                    else
                    {
                        sslContent = await Task.Run(() => WebPostGet.UrlGetData(areaObj.result.cafileUrl));
                        if (string.IsNullOrEmpty(sslContent))
                        {
                            message.Message = ResxEdit.Lang.ReadResxBystrKey("messageRequestCertificateFailed");
                            message.Title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                            message.TitleImage = "感叹号.png";
                            return message;
                        }
                        if (!Directory.Exists(Header.FileSslBasePath))
                        {
                            Directory.CreateDirectory(Header.FileSslBasePath);
                        }
                        File.WriteAllText(cafilePath, sslContent);
                    }
                    mUserCfg.mServerConfig.cafileName = areaObj.result.cafileName;
                    mUserCfg.mServerConfig.sslString = sslContent;
                    mUserCfg.mServerConfig.cafilePath = cafilePath;
                }
            }
            #endregion

            #region 订阅设备消息
            string subscribeError;
            // This call runs on the UI thread, unlike the two service calls above.
            response = new EngineerService().SubscribeDeviceMessage(CompanyId, Header.userId, selectDevice.DeviceUid, out subscribeError);
            if (!string.IsNullOrEmpty(subscribeError))
            {
                message.Message = subscribeError;
                message.Title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                message.TitleImage = "感叹号.png";
                return message;
            }
            #endregion

            // Start of the 30-second resubscribe window that IsConnectedCheck tracks.
            DateTime dtUpdateDevice = DateTime.Now;
            // Counters and their labels restart at zero for each connection, which also lets
            // IsConnectedCheck send its first heartbeat.
            mHeartPCToDeviceCnt = 0;
            mHeartPCFromDeviceCnt = 0;
            mUdpPCToDeviceCnt = 0;
            mUdpPCFromDeviceCnt = 0;
            mTcpPCToDeviceCnt = 0;
            mTcpPCFromDeviceCnt = 0;
            txtHeartTxCnt.Text = "HTxCnt:" + mHeartPCToDeviceCnt.ToString();
            txtHeartRxCnt.Text = "HRxCnt:" + mHeartPCFromDeviceCnt.ToString();
            txtUdpTxCnt.Text = "UdpTxCnt:" + mUdpPCToDeviceCnt.ToString();
            txtUdpRxCnt.Text = "UdpRxCnt:" + mUdpPCFromDeviceCnt.ToString();
            txtTcpTxCnt.Text = "TcpTxCnt:" + mTcpPCToDeviceCnt.ToString();
            txtTcpRxCnt.Text = "TcpRxCnt:" + mTcpPCFromDeviceCnt.ToString();

            // On failure no state has been changed yet, so the row keeps its connect label.
            if (!connect_to_device(selectDevice.DeviceUid))
            {
                message.Message = ResxEdit.Lang.ReadResxBystrKey("messageMQConnectionFailure");
                message.Title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                message.TitleImage = "网络异常.png";
                return message;
            }

            // currentDevice must be set before Init_knxnetip, because the socket callbacks wired
            // there read currentDevice.DeviceUid on every packet.
            currentDevice = selectDevice;
            selectDevice.BtnActionStr = ResxEdit.Lang.ReadResxBystrKey("btnConnecting");
            setDevicePingStrValue(selectDevice, "-");
            selectDevice.ConnectState = ConnectStateEnum.Connecting;
            setOtherUICanOperate(false);

            LogWrite.Add_log_common("初始化时 -> 清除连接");
            // This comes after connect_to_device, because the new socket event handlers publish
            // through mMyRabbitMQ.
            Init_knxnetip();

            //将本地IP地址发送给设备
            DataModel dataObj = new CommandHelper().IPAddressTransferDataDeal(myKnxUDP.localIPAddress, Frame05StatEnum.Ind);
            string json = new WrapMQMsgService().MakeMsgReturnJson(dataObj.SendData, currentDevice.DeviceUid, Header.engineerId);
            mMyRabbitMQ.SendBytesData(Encoding.UTF8.GetBytes(json));

            showRunState("设备连接已执行!");
            // The heartbeat queues are emptied so old timestamps from an earlier connection cannot
            // trigger or hide a timeout.
            isConnected = true;
            sendHeartTimeList.Clear();
            revHeartTimeList.Clear();
            await IsConnectedCheck(dtUpdateDevice);
            return message;
        }

        /// <summary>
        /// 判断文件路径是否位于指定目录之内
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static bool IsPathInFolder(string basePath, string filePath)
        {
            try
            {
                // The base path gets a trailing separator before normalizing. For example, base
                // "C:\ssl" with file "C:\ssl\abc" passes, while "C:\ssl\..\x", which normalizes to
                // "C:\x", and "C:\ssl\sub\abc" both fail.
                string baseFull = Path.GetFullPath(basePath + "/");
                string fileFull = Path.GetFullPath(filePath);
                // The file path must be longer than the folder, start with it ignoring case, and
                // contain no further separator after it, so only a file directly inside the folder
                // passes. Any exception from path parsing returns false.
                return fileFull.Length > baseFull.Length
                    && fileFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase)
                    && fileFull.IndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, baseFull.Length) < 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 连接期间循环检测心跳，定时续订设备消息，心跳超时时断开连接
        /// </summary>
        /// <param name="dtUpdateDevice"></param>
        /// <returns></returns>
        private async Task IsConnectedCheck(DateTime dtUpdateDevice)
        {
            string subscribeError;
            while (isConnected)
            {
                // After the first heartbeat, more are sent each round only when TestHeartEnable is
                // on. The ping cell is updated only when the response arrives within HeartCheck's
                // one second.
                if (TestHeartEnable || mHeartPCToDeviceCnt < 1)
                {
                    bool status = await HeartCheck(currentDevice);
                    if (status)
                    {
                        TimeSpan receiveTime = new TimeSpan(DateTime.Now.Ticks);
                        setDevicePingStrValue(currentDevice, receiveTime.TotalMilliseconds - nHeartStartStamp);
                    }
                }
                // This is a short pause of up to 500 ms in 100 ms steps, ended early if the
                // connection is dropped meanwhile.
                for (int i = 0; i < 5; i++)
                {
                    if (!isConnected)
                    {
                        break;
                    }
                    await Task.Delay(TimeSpan.FromMilliseconds(100));
                }

                //每30秒续订一次设备消息
                TimeSpan ts = DateTime.Now - dtUpdateDevice;
                // The server subscription is renewed once more than 30 seconds have passed since
                // the last one; the result is only logged.
                if (ts.TotalSeconds > 30)
                {
                    dtUpdateDevice = DateTime.Now;
                    string result = new EngineerService().SubscribeDeviceMessage(CompanyId, Header.userId, currentDevice.DeviceUid, out subscribeError);
                    LogWrite.Add_log_common("SubscribeDeviceMessage DeviceUid=" + currentDevice.DeviceUid + "的结果:" + result);
                }

                bool isTimeOut = false;
                lock (heartListLock)
                {
                    // A timeout is declared only when three sends are queued and no response came
                    // after the oldest of them. For example, with sends at 0, 10.5 and 21 s, a
                    // last response at 0.04 s is not a timeout, while no response at all is one.
                    if (sendHeartTimeList.Count >= 3)
                    {
                        double firstSendTime = sendHeartTimeList.ElementAt(0);
                        if (revHeartTimeList.Count == 0)
                        {
                            isTimeOut = true;
                        }
                        else
                        {
                            double lastRevTime = revHeartTimeList.ElementAt(revHeartTimeList.Count - 1);
                            if (lastRevTime < firstSendTime)
                            {
                                isTimeOut = true;
                            }
                        }
                    }
                }
                if (!isConnected)
                {
                    break;
                }
                if (isTimeOut)
                {
                    // A timeout disconnects only when TestHeartTimeOutEnable is set and the device
                    // is in the last state response. Otherwise the connection stays up.
                    if (TestHeartTimeOutEnable)
                    {
                        var device = respDeviceObj.result.Where(w => w.deviceId == currentDevice.DeviceUid).FirstOrDefault();
                        if (device != null)
                        {
                            currentDevice.BtnActionStrInit();
                            disConnectDevice(currentDevice);
                            LogWrite.Add_log_common("超时 -> 清除连接");
                            close_AllConnection();
                            myKnxUDP = null;
                            mMyRabbitMQ = null;
                            setOtherUICanOperate(true);
                        }
                    }
                }
                else
                {
                    // Any recorded response promotes the row from connecting to connected and
                    // switches its label to disconnect.
                    bool revFlag = false;
                    lock (heartListLock)
                    {
                        if (revHeartTimeList.Count > 0)
                        {
                            revFlag = true;
                        }
                    }
                    if (revFlag)
                    {
                        try
                        {
                            currentDevice.ConnectState = ConnectStateEnum.Connected;
                            setOtherUICanOperate(false);
                            currentDevice.BtnActionStr = ResxEdit.Lang.ReadResxBystrKey("btnDisconnect");
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Each round then waits about ten seconds in 500 ms steps, stopping early if the
                // connection ends.
                for (int i = 0; i < 20; i++)
                {
                    if (!isConnected)
                    {
                        break;
                    }
                    await Task.Delay(TimeSpan.FromMilliseconds(500));
                }
            }
        }

        /// <summary>
        /// MQ中的订阅过程
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private int mMyRabbitMQ_OnQueuesDataInAsync(byte[] arg)
        {
            try {
                // The ASCII text serves only for the console, the log and the short-message check;
                // payloads shorter than three characters are dropped.
                ASCIIEncoding asc = new ASCIIEncoding();
                string str = asc.GetString(arg);
                Console.Write(str);
                if (str.Length < 3)
                {
                    LogWrite.Add_log_mqtt($"收到无效mqtt的消息:{str}");
                    return 0;
                }

                String devUid;
                // The JSON envelope is unwrapped for currentDevice, and ParsingMessage yields a
                // frame whose byte 0 is the frame type that the switch below uses.
                byte[] rxDataBuf = new WrapMQMsgService().DeserializeMsg(Encoding.UTF8.GetString(arg), currentDevice.DeviceUid, out devUid);
                byte[] rxDataFrame = CommandHelper.ParsingMessage(rxDataBuf);
                LogWrite.Add_log_mqtt($"收到mqtt的消息:{str},十六进制数据:{string.Join(",", rxDataFrame.Select(d => d.ToString("X2")).ToList())}");

                // Network-operation frames are acted on only if their handle matches a still-open
                // local TCP socket; otherwise the frame is dropped and 0 is returned.
                if (rxDataFrame[0] == (byte)MessageTypeEnum.NetworkOptPacket)//网络操作帧需要检查对应的TCP连接是否存在
                {
                    Boolean connectValidFlag = false;
                    //访问所有TCP的Handler
                    foreach (Socket s in myKnxUDP.ClientTcpSockList)
                    {
                        WebMsgModel webMsg = (WebMsgModel)KNXnetIP.ByteToStruct(rxDataFrame, 1, typeof(WebMsgModel));
                        // The four address bytes are read little-endian as a socket handle. For
                        // example, bytes 0x10, 0x02, 0, 0 give 0x0210 = 528, which is compared
                        // with Socket.Handle.
                        int handle = webMsg.nIpAddrhtol[0] | (webMsg.nIpAddrhtol[1] << 8) | (webMsg.nIpAddrhtol[2] << 16) | (webMsg.nIpAddrhtol[3] << 24);
                        if (s.Handle.ToInt32() == handle)
                        {
                            connectValidFlag = true;
                            break;
                        }
                    }
                    if (!connectValidFlag)
                    {
                        //当前TCP的连接关闭了，则删除该帧数据
                        return 0;
                    }
                }

                //设备发送的数据
                switch (rxDataFrame[0])
                {
                    case 0x02://网络报文帧
                        {
                            LogWrite.Add_log_mqtt($"网络报文");
                            WebMsgModel webMsg = (WebMsgModel)KNXnetIP.ByteToStruct(rxDataFrame, 1, typeof(WebMsgModel));
                            // The length is little-endian, so bytes 0x05, 0x00 give 5, and the
                            // payload starts at frame offset 10.
                            int len = (webMsg.nLength[1] << 8) | webMsg.nLength[0];
                            LogWrite.Add_log_mqtt($"数据长度:{len}");
                            byte[] buf = new byte[len];
                            Array.Copy(rxDataFrame, 10, buf, 0, len);
                            String remoteAddr = string.Join(".", webMsg.nIpAddrhtol);
                            int remotePort = (webMsg.nIpPorthtol[0] | (webMsg.nIpPorthtol[1] << 8));
                            int handle = webMsg.nIpAddrhtol[0] | (webMsg.nIpAddrhtol[1] << 8) | (webMsg.nIpAddrhtol[2] << 16) | (webMsg.nIpAddrhtol[3] << 24);
                            // A TCP frame with port 0 carries a local socket handle in its address
                            // bytes. The payload is written to the matching connected socket, and
                            // a disconnected socket is only logged.
                            if (webMsg.nProtocolCode == (byte)NetProtocolTypeEnum.TCP && remotePort == 0)
                            {
                                LogWrite.Add_log_mqtt($"Handle={handle}");
                                foreach (Socket s in myKnxUDP.ClientTcpSockList)
                                {
                                    if (s.Handle.ToInt32() == handle)//IP地址正确
                                    {
                                        if (s.Connected)
                                        {
                                            // This may sleep on the queue callback thread before
                                            // writing, to space out consecutive TCP writes.
                                            tcpSleepMethod();
                                            s.Send(buf, 0, buf.Length, SocketFlags.None);
                                            string logMsg = string.Join(",", buf.Select(d => d.ToString("X2")).ToList());
                                            LogWrite.Add_log_tcp($"转发MQ的数据到Tcp,Handle={handle},Addr={s.RemoteEndPoint.ToString().PadRight(21)},数据:{logMsg}");

                                            mTcpPCFromDeviceCnt++;
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                            {
                                                txtTcpRxCnt.Text = "TcpRxCnt:" + mTcpPCFromDeviceCnt.ToString();
                                            }));
                                        }
                                        else
                                        {
                                            string logMsg = string.Join(",", buf.Select(d => d.ToString("X2")).ToList());
                                            LogWrite.Add_log_tcp($"转发MQ的数据到Tcp失败,Handle={handle},远程连接已断开,Addr={s.RemoteEndPoint.ToString().PadRight(21)},数据:{logMsg}");
                                        }
                                        break;
                                    }
                                }
                            }
                            else if (webMsg.nProtocolCode == (byte)NetProtocolTypeEnum.TCP && remotePort != 0)
                            {
                                string ipStr = string.Join(".", webMsg.nIpAddrhtol);
                                IPEndPoint localEP = (IPEndPoint)myKnxUDP.RemoteEP;
                                IPEndPoint remoteEP = (IPEndPoint)myKnxUDP.KNXnetIP.mRemoteIEP;
                                IPEndPoint EndPointIn = new IPEndPoint(IPAddress.Parse(ipStr), remotePort);
                                myKnxUDP.MulSendData(EndPointIn, buf);
                                LogWrite.Add_log_MultiUdp($"转发MQ的数据到组播Udp,To {EndPointIn} 长度:{buf.Length},数据:{string.Join(",", buf.Select(d => d.ToString("X2")).ToList())}");

                                mUdpPCFromDeviceCnt++;
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    txtUdpRxCnt.Text = "UdpRxCnt:" + mUdpPCFromDeviceCnt.ToString();
                                }));
                            }
                        }
                        break;
                    case 0x03://状态信息帧
                        {
                            // Byte 1 is the state command. The length in bytes 2 and 3 is read
                            // big-endian, unlike the network frames.
                            byte cmd = rxDataFrame[1];
                            int len = (rxDataFrame[2] << 8) | rxDataFrame[3];
                      
                            LogWrite.Add_log_mqtt($"收到状态报文");
                            // A request from the device is answered by copying the frame, changing
                            // only the command byte to Response and sending it back.
                            if (cmd == (byte)Frame03StateMessageEnum.Req)
                            {
                                byte[] buf = new byte[rxDataFrame.Length];
                                Array.Copy(rxDataFrame, 0, buf, 0, buf.Length);
                                buf[1] = (byte)Frame03StateMessageEnum.Response;
                                byte[] sendData = new CommandHelper().DataDeal(buf);
                                mMyRabbitMQ.SendBytesDataToDevice(sendData);
                                string logMsg = string.Join(",", buf.Select(d => d.ToString("X2")).ToList());
                                LogWrite.Add_log_mqtt($"应答状态请求的数据到MQ,数据:{logMsg}");
                            }
                            else if (cmd == (byte)Frame03StateMessageEnum.Response)
                            {
                                LogWrite.Add_log_mqtt($"MQ收到收到设备的应答信号");
                                TimeSpan ts = new TimeSpan(DateTime.Now.Ticks);
                                if (au != null)
                                {
                                    // Setting au wakes a waiting HeartCheck or test-button
                                    // continuation, so they see the response.
                                    au.Set();
                                }
                                //将发送时间记录
                                lock (heartListLock)
                                {
                                    //确保队列中只有3条数据
                                    if (revHeartTimeList.Count >= 3)
                                    {
                                        revHeartTimeList.Dequeue();
                                    }
                                    revHeartTimeList.Enqueue(ts.TotalMilliseconds);
                                }

                                mHeartPCFromDeviceCnt++;
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    txtHeartRxCnt.Text = "HRxCnt:" + mHeartPCFromDeviceCnt.ToString();
                                }));

                            }
                        }
                        break;
                    case 0x04://网络操作帧
                        {
                            LogWrite.Add_log_mqtt($"网络操作");
                            // A TCP network-operation frame tells this PC to close the local
                            // socket with that handle.
                            WebNetworkOptMsgModel webMsg = (WebNetworkOptMsgModel)KNXnetIP.ByteToStruct(rxDataFrame, 1, typeof(WebNetworkOptMsgModel));
                            String remoteAddr = string.Join(".", webMsg.nIpAddrhtol);
                            int handle = webMsg.nIpAddrhtol[0] | (webMsg.nIpAddrhtol[1] << 8) | (webMsg.nIpAddrhtol[2] << 16) | (webMsg.nIpAddrhtol[3] << 24);
                            if (webMsg.nProtocolCode == (byte)NetProtocolTypeEnum.TCP)//tcp协议额断开连接
                            {
                                byte[] oriData = new byte[rxDataFrame.Length];
                                Array.Copy(rxDataFrame, 0, oriData, 0, oriData.Length);

                                LogWrite.Add_log_mqtt("收到关闭TCP报文");
                                myKnxUDP.CloseTcpSocket(handle);
                            }
                        }
                        break;

                    default:
                        {
                            LogWrite.Add_log_unusual($"未知报文:{str},十六进制数据:{string.Join(",", rxDataFrame.Select(d => d.ToString("X2")).ToList())}");
                        }
                        break;
                }
                // Returns 0 for handled and dropped frames alike, and -1 only when an exception
                // occurred.
                return 0;
            }
            catch (Exception e)
            {
                LogWrite.Add_log_unusual("MQ消息处理异常:" + e.Message + e.ToString());
                return -1;
            }
        }

        private void tcpSleepMethod()
        {
            // The setting is in milliseconds. With the default of 10, writes 3 ms apart sleep 7 ms,
            // and writes 10 ms or more apart do not sleep.
            DateTime now = DateTime.Now;
            var diff = now - tcpRxLastTime;
            if (diff.TotalMilliseconds > 0 && diff.TotalMilliseconds < FrmDevice.TcpRxFrameMinTime)
            {
                Thread.Sleep(FrmDevice.TcpRxFrameMinTime- (int)diff.TotalMilliseconds);
            }
            tcpRxLastTime = now;
        }
        /// <summary>
        /// 建立Tcp连接信息成功
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        private bool MyKnxUDP_TcpConnectedEvent(Socket socket)
        {
            try
            {
                LogWrite.Add_log_tcp("Tcp建立连接,Addr=" + socket.RemoteEndPoint.ToString().PadRight(21));
                // Connect and close events use the same frame builder and differ only in the last
                // argument: 1 here and 2 in MyKnxUDP_TcpCloseEvent.
                DataModel model = new CommandHelper().TcpCloseOrConnecteDataDeal(socket, Frame04StatEnum.RevRemoteInd, 1);
                var wrapJson = new WrapMQMsgService().MakeMsgReturnJson(model.SendData, currentDevice.DeviceUid, Header.engineerId);
                mMyRabbitMQ.SendBytesData(Encoding.UTF8.GetBytes(wrapJson));
                string logMsg = string.Join(",", model.Data.Select(d => d.ToString("X2")).ToList());
                LogWrite.Add_log_mqtt($"转发Tcp被连接到MQ,Addr={socket.RemoteEndPoint.ToString().PadRight(21)},数据:{logMsg}");
                return true;
            }
            catch (Exception ep)
            {
                LogWrite.Add_log_unusual("MyKnxUDP_TcpReceiveEvent处理异常," + ep.Message + ep.ToString());
                return false;
            }
        }
        /// <summary>
        /// Tcp关闭的时候需要向网关上发送网络操作数据
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        private bool MyKnxUDP_TcpCloseEvent(Socket socket)
        {
            try
            {
                DataModel model = new CommandHelper().TcpCloseOrConnecteDataDeal(socket, Frame04StatEnum.RevRemoteInd, 2);
                var wrapJson = new WrapMQMsgService().MakeMsgReturnJson(model.SendData, currentDevice.DeviceUid, Header.engineerId);
                mMyRabbitMQ.SendBytesData(Encoding.UTF8.GetBytes(wrapJson));
                string logMsg = string.Join(",", model.Data.Select(d => d.ToString("X2")).ToList());
                LogWrite.Add_log_mqtt($"转发Tcp被关闭到MQ,Addr={socket.Handle.ToString().PadRight(21)},数据:{logMsg}");
                return true;
            }
            catch (Exception ep)
            {
                LogWrite.Add_log_unusual("MyKnxUDP_TcpReceiveEvent处理异常," + ep.Message + ep.ToString());
                return false;
            }
        }
        /// <summary>
        /// 收到组播数据
        /// </summary>
        /// <param name="_KnxMulticastSocket"></param>
        /// <param name="RemoteEP"></param>
        /// <param name="revData"></param>
        /// <returns></returns>
        private bool MyKnxUDP_On_KnxMulticastDataInEvent(Socket _KnxMulticastSocket, EndPoint RemoteEP, byte[] revData)
        {
            try
            {
                // With OnlyLocalUdpData2MQ on, only datagrams whose sender address equals this
                // PC's local IP are forwarded; others return false.
                if (Header.OnlyLocalUdpData2MQ)//是否只有UDP本地数据发送
                {
                    if (!((IPEndPoint)RemoteEP).Address.ToString().Equals(myKnxUDP.localIPAddress.ToString()))
                    {
                        return false;
                    }
                }
                LogWrite.Add_log_MultiUdp($"From {RemoteEP.ToString().PadRight(21)} 长度:{revData.Length} 组播数据接收 ,数据:{string.Join(",", revData.Select(d => d.ToString("X2")).ToList())}");

                // The datagram is wrapped with its sender end point into a network-packet frame,
                // sent to the queue and counted as UDP sent.
                DataModel model = new CommandHelper().MulticastDataDeal(RemoteEP, Frame02NetworkPacketEnum.RevRemoteInd, revData);
                //送给通讯模块数据
                var wrapMq = new WrapMQMsgService().MakeMsgReturnJson(model.SendData, currentDevice.DeviceUid, Header.engineerId);
                mMyRabbitMQ.SendBytesData(Encoding.UTF8.GetBytes(wrapMq));

                string logMsg = string.Join(",", model.Data.Select(d => d.ToString("X2")).ToList());
                LogWrite.Add_log_mqtt($"转发组播数据到MQ,Addr={RemoteEP.ToString().PadRight(21)},数据:{logMsg}");

                mUdpPCToDeviceCnt++;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    txtUdpTxCnt.Text = "UdpTxCnt:" + mUdpPCToDeviceCnt.ToString();
                }));

                return true;
            }
            catch (Exception e)
            {
                LogWrite.Add_log_unusual("MyKnxUDP_On_KnxMulticastDataInEvent处理异常," + e.Message + e.ToString());
                return false;
            }
        }
        /// <summary>
        /// 收到Tcp的数据
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="revData"></param>
        /// <returns></returns>
        private bool MyKnxUDP_TcpReceiveEvent(Socket socket, byte[] revData)
        {
            try
            {
                string str = string.Join(",", revData.Select(d => d.ToString("X2")).ToList());
                LogWrite.Add_log_tcp("收到 " + socket.RemoteEndPoint.ToString().PadRight(21) + ",数据:" + str);
                // Each received TCP chunk is wrapped with its socket into a network-packet frame
                // and published; the device can then answer by handle.
                DataModel model = new CommandHelper().TcpDataDeal(socket, Frame02NetworkPacketEnum.RevRemoteInd, revData);
                var wrapJson = new WrapMQMsgService().MakeMsgReturnJson(model.SendData, currentDevice.DeviceUid, Header.engineerId);
                mMyRabbitMQ.SendBytesData(Encoding.UTF8.GetBytes(wrapJson));
                string logMsg = string.Join(",", model.Data.Select(d => d.ToString("X2")).ToList());
                LogWrite.Add_log_mqtt($"转发Tcp的数据到MQ,Addr={socket.RemoteEndPoint.ToString().PadRight(21)},数据:{logMsg}");


                mTcpPCToDeviceCnt++;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    txtTcpTxCnt.Text = "TcpTxCnt:" + mTcpPCToDeviceCnt.ToString();
                }));

                return true;
            }
            catch (Exception e)
            {
                LogWrite.Add_log_unusual("MyKnxUDP_TcpReceiveEvent处理异常," + e.Message + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 收到Udp的单播和广播数据
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="revData"></param>
        /// <returns></returns>
        private int MyKnxUDP_On_DataInEvent(EndPoint endPoint, byte[] revData)
        {
            // Returns 1 for a filtered datagram, 0 when there is no queue client or it has a
            // non-zero ErrorCode, and 1 after forwarding.
            if (Header.OnlyLocalUdpData2MQ)//是否只有UDP本地数据发送
            {
                if (!((IPEndPoint)endPoint).Address.ToString().Equals(myKnxUDP.localIPAddress.ToString()))
                {
                    return 1;
                }
            }
            if (mMyRabbitMQ == null)
            {

                return 0;
            }

            if (mMyRabbitMQ.ErrorCode != 0)
            {
                return 0;
            }

            // The sender's address and port go into the frame, so replies from the device can be
            // sent back to that end point.
            byte[] sendData = new CommandHelper().UdpDataDeal(((IPEndPoint)endPoint).Address.ToString(), ((IPEndPoint)endPoint).Port
                , Frame02NetworkPacketEnum.RevRemoteInd, revData);

            var wrapJson = new WrapMQMsgService().MakeMsgReturnJson(sendData, currentDevice.DeviceUid, Header.engineerId);
            mMyRabbitMQ.SendBytesData(Encoding.UTF8.GetBytes(wrapJson));
            string logMsg = string.Join(",", sendData.Select(d => d.ToString("X2")).ToList());
            LogWrite.Add_log_mqtt($"转发单播UDP的数据到MQ,Addr={endPoint.ToString().PadRight(21)},数据:{logMsg}");

            mUdpPCToDeviceCnt++;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                txtUdpTxCnt.Text = "UdpTxCnt:" + mUdpPCToDeviceCnt.ToString();
            }));

            return 1;
        }
        #endregion

        #region DataRride发送数据
        private bool connect_to_device(string pDeviceUid)
        {
            //查看连接到相同的设备，则不需要重新建立mq 连接
            if (mMyRabbitMQ != null)
            {
                // A healthy client for the same device is kept. A client for another device, or
                // one with an error, is disposed before a new one is made.
                if (mMyRabbitMQ.ErrorCode == 0 && mMyRabbitMQ.mDeviceUid == pDeviceUid)
                {
                    RemoteDeviceTestSpeed(pDeviceUid);
                    return true;
                }
                mMyRabbitMQ.Dispose();
            }

            try
            {
                string deviceUid = pDeviceUid;
                int id = engineerId;
                // The factory reports URI or connection errors through ErrorCode rather than
                // exceptions, and both lead to false.
                mMyRabbitMQ = MqFactory.CreatInstance(deviceUid, mUserCfg.mServerConfig);
                if (mMyRabbitMQ.ErrorCode == (int)ErrorCodeMQ.URI_Error)
                {
                    return false;
                }
                else if (mMyRabbitMQ.ErrorCode == (int)ErrorCodeMQ.Connect_Error)
                {
                    return false;
                }

                // The routing names depend on the engineer id. With id 57, the client receives on
                // "device.shadow.et.pc.57" through queue "device.et.pc.57" and sends on
                // "device.shadow.control".
                mMyRabbitMQ.MExChangeName = "device.shadow.topic";
                mMyRabbitMQ.MSendRoutingKey = "device.shadow.control";
                mMyRabbitMQ.MRecvRoutingKey = $"device.shadow.et.pc.{id}";
                mMyRabbitMQ.QueueName = $"device.et.pc.{id}";
                LogWrite.Add_log_mqtt("MExChangeName=" + mMyRabbitMQ.MExChangeName + ";MSendRoutingKey=" + mMyRabbitMQ.MSendRoutingKey + ";MRecvRoutingKey=" + mMyRabbitMQ.MRecvRoutingKey + ";QueueName=" + mMyRabbitMQ.QueueName);

                // Any exception during Init is treated as a failed connection.
                mMyRabbitMQ.Init();
            }
            catch (Exception)
            {
                return false;
            }
            if (mMyRabbitMQ.ErrorCode == 0)
            {
                // add event
                mMyRabbitMQ.OnQueuesDataIn += mMyRabbitMQ_OnQueuesDataInAsync;
                Thread.Sleep(300);
                heartBeatTimer = 0;
                mHBAckFlag = false;
            }
            else
            {
                return false;
            }


            RemoteDeviceTestSpeed(pDeviceUid);

            return true;

        }

        private void RemoteDeviceTestSpeed(string pDeviceUid)
        {
        }
        #endregion


        #region BmcDevice的连接管理
        private void Init_knxnetip()
        {
            // An earlier instance is disposed before it is replaced, so only one set of local
            // sockets raises events.
            if (myKnxUDP != null)//login now init
            {
                myKnxUDP.Dispose();
            }

            myKnxUDP = new MyKnxudp();
            myKnxUDP.On_KnxUdpDataInEvent += MyKnxUDP_On_DataInEvent;
            myKnxUDP.On_KnxMulticastDataInEvent += MyKnxUDP_On_KnxMulticastDataInEvent;
            // The status bar shows the new instance's ConnectMsg right after creation.
            tssl_KnxUdpStatus.Text = myKnxUDP.ConnectMsg;
            myKnxUDP.TcpReceiveEvent += MyKnxUDP_TcpReceiveEvent;
            myKnxUDP.TcpCloseEvent += MyKnxUDP_TcpCloseEvent;
            myKnxUDP.TcpConnectedEvent += MyKnxUDP_TcpConnectedEvent;

            txtUdpTxCnt.Text = "UdpTxCnt:0";
            txtUdpRxCnt.Text = "UdpRxCnt:0";
        }
        private void close_AllConnection()
        {
            // The queue client is disposed and nulled here. myKnxUDP is only disposed, so callers
            // set it to null themselves.
            if (mMyRabbitMQ != null)
            {
                mMyRabbitMQ.Dispose();
                mMyRabbitMQ = null;
            }

            if (myKnxUDP != null)
            {
                myKnxUDP.Dispose();
            }
        }
        #endregion






        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            //提示用户选择连接设备
            bool v = isHaveDeviceConnected();
            // Searching is refused while a device is connected, and the prompt names that device.
            if (v)
            {
                string msg = string.Format(ResxEdit.Lang.ReadResxBystrKey("messageDevice_exit_tip_1"), currentDevice.DeviceUid);
                string lblPrompt = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                FrmOkMessageBox frmOkMessageBox = FrmOkMessageBox.CreateInstance(lblPrompt, msg, "感叹号.png");
                frmOkMessageBox.ShowDialog();
                return;
            }
            int pageIndex = myPage.Currentpage;
            int pageSize = myPage.Numperpage;
            go2Page(pageIndex, pageSize);                  
        }

        private void showRunState(string msg)
        {
            this.txtRunTips.Text = msg;
        }

        /// <summary>
        /// 以每页Numperpage个的大小刷新DataGrid的内容
        /// </summary>
        /// <param name="currentpage"></param>
        private void go2Page(int pageIndex, int pageSize)
        {
            // The view model comes from the search box binding, the same instance the constructor
            // stored.
            Binding bind = BindingOperations.GetBinding(txtSearchDeviceInfo, TextBox.TextProperty);
            FrmDeviceViewModel viewModel = bind.Source as FrmDeviceViewModel;
            // The project filter is cleared first. It is set only for a real selection, since the
            // placeholder's value is -1.
            viewModel.ProjectId = null;
            if (cboProjectName.SelectedValue != null && !cboProjectName.SelectedValue.Equals(-1))
            {
                viewModel.ProjectId = (int)cboProjectName.SelectedValue;
            }

            EngineerDeviceListParam param = new EngineerDeviceListParam()
            {
                engineerId = engineerId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                info = viewModel.SearchInfo,
            };
            if (viewModel.ProjectId != null)
            {
                param.projectId = viewModel.ProjectId.Value;
            }
            
            // A synchronous HTTP call on the UI thread; a null result means the request itself
            // failed.
            string result = new EngineerService().GetDeviceList(CompanyId, Header.userId, param);
            Console.WriteLine(string.Format($"获取engineerId={engineerId}的设备列表结果:{result}"));
            LogWrite.Add_log_common($"获取engineerId={engineerId}的设备列表结果:{result}");

            if(result == null)
            {
                //接口请求失败
                string str = ResxEdit.Lang.ReadResxBystrKey("messageFailedGetDataFromServer");//"从服务器中获取数据失败!";
                showRunState(str);
                LogWrite.Add_log_unusual(result);
                string title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                FrmOkMessageBox frm = FrmOkMessageBox.CreateInstance(title, str, "感叹号.png");
                frm.ShowDialog();
            }
            else
            {
                var respObj = JsonConvert.DeserializeObject<EngineerDeviceListRespModel>(result);
                // Status 3001 means the account is signed in elsewhere. ExitEvent is raised only
                // if the prompt dialog returns true.
                if(respObj.statusCode == 3001)
                {
                    //已经被其他用户登录
                    string str = ResxEdit.Lang.ReadResxBystrKey("messageResp3001");
                    showRunState(str);
                    LogWrite.Add_log_unusual(result);
                    string title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                    var frm = FrmOkMessageBox.CreateInstance(title, str, "感叹号.png");
                    var dr = frm.ShowDialog();
                    if(true.Equals(dr))
                    {
                        if (this.ExitEvent != null)
                        {
                            this.ExitEvent();
                        }
                    }
                }
                else if (respObj.statusCode != 200)
                {
                    string str = ResxEdit.Lang.ReadResxBystrKey("messageExceptionGetDataFromServer");//"从服务器中获取数据异常!";
                    showRunState(str);
                    LogWrite.Add_log_unusual(result);
                    string title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                    FrmOkMessageBox frm = FrmOkMessageBox.CreateInstance(title, str, "感叹号.png");
                    frm.ShowDialog();
                }
                else
                {
                    // A fresh collection replaces the old rows, and each row's button label is set
                    // from its initial state.
                    deviceList = new ObservableCollection<DeviceInfo>();
                    if (respObj.result != null)
                    {
                        if(respObj.result.records != null)
                        {
                            foreach (EngineerDeviceListRespModel.RecordsInfo deviceModel in respObj.result.records)
                            {
                                var dm = new DeviceInfo()
                                {
                                    DeviceUid = deviceModel.deviceId,
                                    DeviceDesc = deviceModel.deviceName,
                                    CompanyDesc = deviceModel.company,
                                    OnLineState = deviceModel.online,
                                    ProjectDesc = deviceModel.projectName,
                                    remoteSwitchState = deviceModel.tunnelStatus//1:开启，2关闭
                                };
                                dm.BtnActionStrInit();
                                deviceList.Add(dm);
                            }

                            myPage.Totalrecord = respObj.result.total;
                            // The server's current page is accepted only when it does not exceed
                            // the page count. For example, current 3 of 2 pages leaves myPage on
                            // its old page.
                            if (!(respObj.result.current > respObj.result.pages))
                            {
                                myPage.Currentpage = respObj.result.current;
                            }
                        }
                    }

                    // State is merged before binding, so the new rows already show online and
                    // binding details when they appear.
                    flushDeviceMethod();
                    deviceGridBind();
                }
            }
        }
        private void btnETSConnectTest_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void txtSearchDeviceInfo_GotFocus(object sender, RoutedEventArgs e)
        {
            // The gray "Search" text is a placeholder under the transparent box; it shows again on
            // blur only if the box is empty.
            this.tbSearchDeviceInfo.Visibility = Visibility.Hidden;
        }

        private void txtSearchDeviceInfo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.txtSearchDeviceInfo.Text))
            {
                this.tbSearchDeviceInfo.Visibility = Visibility.Visible;
            }
        }

        private void cboProjectNameSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new project filter always starts from page 1.
            int pageIndex = 1;
            int pageSize = myPage.Numperpage;
            go2Page(pageIndex, pageSize);
        }

        private void cboProjectNamePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //提示用户选择连接设备
            bool v = isHaveDeviceConnected();
            // Marking the click handled stops the project drop-down from opening while a device is
            // connected.
            if (v)
            {
                e.Handled = true;//就是将这个事件设置为已经处理过的，这样就不会继续传递
                string msg = string.Format(ResxEdit.Lang.ReadResxBystrKey("messageDevice_exit_tip_1"), currentDevice.DeviceUid);
                string lblPrompt = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                FrmOkMessageBox frmOkMessageBox = FrmOkMessageBox.CreateInstance(lblPrompt, msg, "感叹号.png");
                frmOkMessageBox.ShowDialog();
                return;
            }
        }

        private void btnAddAuDevice_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal and owned by this window; the authorization code comes back
            // through AddDeviceEvent.
            FrmAddAuthorizationDevice frm = new FrmAddAuthorizationDevice();
            frm.Owner = this;
            frm.AddDeviceEvent += Frm_AddDeviceEvent;
            frm.ShowDialog();
        }

        private bool Frm_AddDeviceEvent(FrmAddAuthorizationDevice frm, string authorizationCode)
        {
            string error;
            int comid = CompanyId;
            int userId = Header.userId;
            string result = new EngineerService().GetDeviceByTempAuCode(comid, userId, authorizationCode, out error);

            Console.WriteLine("获取code=" + authorizationCode + "的授权设备的结果:" + result);
            if (string.IsNullOrEmpty(error))
            {
                var respObj = JsonConvert.DeserializeObject<QueryTempAuCodeRespModel>(result);
                // Status 200 refreshes the list and returns true. Status 500 means no device
                // matches the code.
                if(respObj.statusCode == 200)
                {
                    btnFlushDevice_Click(null, null);
                    return true;
                }
                else if(respObj.statusCode == 500)
                {
                    Console.WriteLine("获取code=" + authorizationCode + "的授权设备不存在");
                    frm.ShowReslut(false, ResxEdit.Lang.ReadResxBystrKey("messageAuthorizedEquipmentNotExist"));
                    return false;
                }
                else if (respObj.statusCode != 0)
                {
                    string str = "";
                    var dic=ManagerCenter.Data.EnumHelper<DescriptionAttribute>.GetDescriptionDictionary<RespTypeEnum>();
                    if (dic.ContainsKey(respObj.statusCode))
                    {
                        str = ResxEdit.Lang.ReadResxBystrKey(dic[respObj.statusCode]);
                    }
                    else
                    {
                        str = ResxEdit.Lang.ReadResxBystrKey("messageUnknownErrorCode") + respObj.statusCode;
                    }
                    Console.WriteLine("获取code=" + authorizationCode + "的授权设备发生异常,异常信息:" + str);
                    frm.ShowReslut(false, str??"");
                    return false;
                }
                // Status 0 with no error text matches none of the branches above and throws.
                throw new ArgumentException("Unknown error");
            }
            else
            {
                frm.ShowReslut(false, error??"");
                return false;
            }
        }

        private void devicePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With WindowStyle None there is no title bar, so pressing the left button on the
            // background drags the window.
            DragMove();
            e.Handled = true;
        }

        private void myPage_GotoEventWith(MyPage myPage, int currentpage)
        {
            int pageIndex = currentpage;
            int pageSize = myPage.Numperpage;
            go2Page(pageIndex, pageSize);
        }

        // 点击deviceGrid的某一行
        private void deviceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        // 点击deviceGrid的某一行
        private void deviceGrid_BeginningEdit(object sender, DataGridCellEditEndingEventArgs e)
        {
        }
        // 点击deviceGrid的某一行
        private void deviceGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
        }

        /// <summary>
        /// 可视化树查找符合条件的自控件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            // A depth-first search that returns the first descendant of type T, checking each
            // child before its own subtree, or default when none exists.
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }
        /// <summary>
        /// Raised for sign-in conflicts, language changes and confirmed exit. What happens
        /// afterwards depends on the subscriber.
        /// </summary>
        public event Func<bool> ExitEvent;

        #region 窗体大小变化事件
        private void _StateChanged(object sender, EventArgs e)
        {
            if (
                  this.WindowState == System.Windows.WindowState.Maximized
               )
            {
            }
        }
        #endregion

        private void myPage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(sender is Button || sender is ComboBox)
            {
                Console.WriteLine(sender);
            }
        }


        private void btnFlushDevice_Click(object sender, RoutedEventArgs e)
        {
            // Setting SelectedIndex to 0 raises cboProjectNameSelectionChanged if the index
            // changes, which loads page 1 too. The search then loads the page, and the state
            // refresh runs after it.
            myPage.Currentpage = 1;
            this.cboProjectName.SelectedIndex = 0;
            this.frmDeviceViewModel.SearchInfo = string.Empty;
            btnSearch_Click(null, null);

            //2022-07-17:没有必要单独获取当前页中设备的状态，可以使用刷新设备列表的方式
            flushDeviceMethod();
        }

        /// <summary>
        /// 刷新设备列表:流程只能断开设备测试
        /// </summary>
        private bool flushDeviceMethod()
        {
            try
            {
                //统一查询是否设备在线
                var deviceUidList = deviceList.Select(d => d.DeviceUid).ToList();
                // With no rows there is nothing to query, and false keeps the timer running.
                if(deviceUidList.Count == 0)
                {
                    return false;
                }
                string error;
                string result = new EngineerService().QueryDeviceState(CompanyId, Header.userId, deviceUidList, out error);
                LogWrite.Add_log_common("刷新设备列表结果:" + result);

                if (string.IsNullOrEmpty(error))
                {
                    // The parsed response is stored in respDeviceObj, because the connect retry
                    // loop reads it to decide whether a device is online and bound.
                    respDeviceObj = JsonConvert.DeserializeObject<TRespModel<List<EngineerDeviceListRespModel.RecordsInfo>>>(result);
                    if (respDeviceObj != null)
                    {
                        foreach (var item in respDeviceObj.result)
                        {
                            var device = deviceList.Where(d => d.DeviceUid.Equals(item.deviceId)).FirstOrDefault();
                            if (device != null)
                            {
                                //如果存在设备申请中的设备时
                                device.bindStatus = item.bindStatus;
                                // Names, online flag and tunnel state are copied only for devices
                                // that are bound (bindStatus 1).
                                if (item.bindStatus == 1)
                                {
                                    device.CompanyDesc = item.company;
                                    device.ProjectDesc = item.projectName;
                                    device.DeviceDesc= item.deviceName;
                                    device.OnLineState = item.online;
                                    device.remoteSwitchState = item.tunnelStatus;
                                    device.bindType = item.bindType;
                                    device.startTime = item.startTime;
                                    device.endTime = item.endTime;
                                    
                                }
                                if (!disConnected)
                                    device.BtnActionStrInit();
                                // A connected device that the server reports as unbound
                                // (bindStatus 0) is disconnected, on the UI thread, since the
                                // 30-second timer runs this off it.
                                if (device.ConnectState == ConnectStateEnum.Connected && item.bindStatus == 0)
                                {
                                    this.Dispatcher.Invoke(new Action(() => disConnectDevice(device)));
                                }
                            }
                        }
                    }
                    return false;
                }
                else
                {
                    //获取数据异常
                    if (result != null)
                    {
                        var obj = JsonConvert.DeserializeObject<TRespModel<object>>(result);
                        // This can run on the timer's thread, so the prompt and disconnect are
                        // marshalled to the UI thread with a blocking Invoke.
                        if (obj.statusCode == 3001)
                        {
                            //已经被其他用户登录
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                string str = ResxEdit.Lang.ReadResxBystrKey("messageResp3001");
                                string title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                                var frm = FrmOkMessageBox.CreateInstance(title, str, "感叹号.png");
                                var device = deviceList.Where(d => d.ConnectState.Equals(ConnectStateEnum.Connected)).FirstOrDefault();
                                if (device != null)
                                {
                                    disConnectDevice(device);
                                }
                                var dr = frm.ShowDialog();
                                if (true.Equals(dr))
                                {
                                    if (this.ExitEvent != null)
                                    {
                                        this.ExitEvent();
                                    }
                                }
                            }));
                            // True tells TimerProc not to re-arm the timer after a sign-in
                            // conflict.
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWrite.Add_log_unusual("刷新设备列表异常:" + e.Message + e.ToString());
            }
            return false;
        }

        private void cboAboutPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void cboAboutSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 below fires this handler again, and the -1 check ends
            // that second call.
            if (cboAbout.SelectedIndex == -1) return;
            // Indexes 0 to 3 match the Account, Language, About and Exit items in the combo.
            if (cboAbout.SelectedIndex == 0)
            {
                FrmAccount frmAccount = new FrmAccount();
                frmAccount.UserName = Header.UserName;
                frmAccount.Company = Header.CompanyName;
                frmAccount.ShowDialog();
            }
            else if (cboAbout.SelectedIndex == 1)
            {
                LanguageTypeEnum temp = Header.LanguageType;
                FrmSetLanguage frmSetLanguage = new FrmSetLanguage();
                frmSetLanguage.ViewModel.LanguageType = Header.LanguageType;
                frmSetLanguage.ShowDialog();
                if (frmSetLanguage.ViewModel.LanguageType.HasValue)
                {
                    LogWrite.Add_log_common($"保存语言参数{(int)frmSetLanguage.ViewModel.LanguageType.Value}");
                    // The chosen language is saved as its integer value to the language file
                    // before it is applied.
                    File.WriteAllText(Header.FileLanguagePath, ((int)frmSetLanguage.ViewModel.LanguageType.Value).ToString());
                    new LanguageHelper().SetLanguage(frmSetLanguage.ViewModel.LanguageType.Value);
                    // If Header.LanguageType differs from the value captured before the dialog,
                    // the user is asked to restart and ExitEvent is raised.
                    if(temp.Equals(Header.LanguageType))
                    {
                        //不需要重新启动
                    }
                    else
                    {
                        string title = ResxEdit.Lang.ReadResxBystrKey("lblPrompt");
                        string str = ResxEdit.Lang.ReadResxBystrKey("messageLanguageChangesRestartSoftware");
                        FrmOkMessageBox frmOkMessage = FrmOkMessageBox.CreateInstance(title, str, "感叹号.png");
                        frmOkMessage.ShowDialog();
                        ExitEvent?.Invoke();
                        //关闭当前之后应用程序回到登录界面
                    }
                }
            }
            else if (cboAbout.SelectedIndex == 2)
            {
                FrmAbout frmAbout = new FrmAbout();
                frmAbout.ShowDialog();
            }
            else if (cboAbout.SelectedIndex == 3)
            {
                this.RequireCloseMethod();
            }
            
            // Clearing the selection lets the same item be chosen again. The text is set back to
            // the full user name, not the shortened form.
            cboAbout.SelectedIndex = -1;
            cboAbout.Text = Header.UserName;
        }

        public void RequireCloseMethod()
        {
            string title = ResxEdit.Lang.ReadResxBystrKey("lblCloseSoftware");
            string msg = ResxEdit.Lang.ReadResxBystrKey("messageSureExit");
            FrmOkOrCancelMessageBox frmOkOrCancelMessageBox = FrmOkOrCancelMessageBox.CreateInstance(title, msg, "感叹号.png");
            var dia = frmOkOrCancelMessageBox.ShowDialog();
            // ExitEvent is raised only when the confirmation dialog returns true.
            if (true.Equals(dia))
            {
                if (ExitEvent != null)
                {
                    ExitEvent();
                }
            }
        }

        private void Window_Closed(object sender, RoutedEventArgs e)
        {
            // The Close button's Click uses this overload; it disposes the queue client and the
            // local sockets.
            if (mMyRabbitMQ != null)
            {
                mMyRabbitMQ.Dispose();
                mMyRabbitMQ = null;
            }
            if (myKnxUDP != null)
            {
                myKnxUDP.Dispose();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {

        }

        private void txtSearchDeviceInfo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The search button's border is highlighted while the box has non-blank text and
            // returns to its normal background otherwise.
            if (!string.IsNullOrWhiteSpace(txtSearchDeviceInfo.Text))
            {
                BrushConverter converter = new BrushConverter();
                borderSearchDeviceInfo.Background = (Brush)converter.ConvertFrom("#FF3E7FFF");

            }
            else
            {

                BrushConverter converter = new BrushConverter();
                borderSearchDeviceInfo.Background = (Brush)converter.ConvertFrom("#FFF6F6FB");

            }
        }

        private void btnTest1Click(object sender, RoutedEventArgs e)
        {
            gridDeviceList.IsEnabled = true;
            gridDevice.IsEnabled = true;
            myPage.IsEnabled = true;
        }

        private void btnTest2Click(object sender, RoutedEventArgs e)
        {
            gridDeviceList.IsEnabled = false;
            gridDevice.IsEnabled = false;
            myPage.IsEnabled = false;
        }

        /// <summary>
        /// 连接设备的结果信息
        /// </summary>
        private class ConnectMessage
        {
            /// <summary>
            /// Set when the server reports a sign-in conflict during connection; the connect loop
            /// then returns to the login after the prompt.
            /// </summary>
            public bool isExitApp { get; set; }
            public bool Result { get; set; }
            public string Title { get; set; }
            public string Message { get; set; }
            public string TitleImage { get; set; }
        }
    }
}

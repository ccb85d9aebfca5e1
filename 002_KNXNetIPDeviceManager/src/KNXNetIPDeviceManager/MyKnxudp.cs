/*
 * Runs a KNXnet/IP endpoint on this machine: the constructor picks a local IPv4 address and a free
 * port, then starts three background threads. They are a blocking multicast receiver on UDP 3671,
 * an asynchronous unicast UDP receiver on 9991, and a TCP listener on 3671. Unicast datagrams are
 * parsed by the shared KNXnetIP object, which returns an optional reply plus an endpoint type that
 * decides where the reply goes. Multicast data, tunnel data and TCP traffic reach subscribers
 * through events. A frame written to the tunnel client is kept and resent once by a 50 ms timer
 * unless an acknowledgement clears it first, and Dispose stops the timer before closing the
 * sockets and threads.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Linq;
using System.Net.NetworkInformation;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Configuration;

namespace KNXNetIPDeviceManager
{
    /// <summary>
    /// KNXNetIP协议
    /// </summary>
    public class MyKnxudp : IDisposable
    {
        
        /// <summary>
        /// 本机连接信息
        /// </summary>
        private string connectMsg = null;
        /// <summary>
        /// Holds "address:port" of the chosen endpoint after a successful start, or the failure
        /// text set by Start_KnxTunnel when no endpoint could be found.
        /// </summary>
        public string ConnectMsg
        {
            get { return connectMsg; }
            set { connectMsg = value; }
        }
        /// <summary>
        /// 广播Udp
        /// </summary>
        private Socket _KnxMulticastSocket = null;

        /// <summary>
        /// 检查服务器传输状态
        /// </summary>
        public bool IsServerRun = false;

        /// <summary>
        /// 本地IP地址
        /// </summary>
        public IPAddress localIPAddress = null;
        /// <summary>
        /// KNXnetIP
        /// </summary>
        private KNXnetIP _KNXnetIP = null;
        /// <summary>
        /// KNXNetIP收到Unicast隧道数据的可响应事件.
        /// </summary>
        public event Func<EndPoint, Byte[], Int32> On_KnxUdpDataInEvent;
        /// <summary>
        /// KNXNetIP收到Mult数据请求的可响应事件.
        /// </summary>
        public event Func<Socket, EndPoint, Byte[], bool> On_KnxMulticastDataInEvent;

        public event Action<string> On_GetDataDemo;
       
        /// <summary>
        /// Makes Dispose run its body at most once, whether it is called directly or from the
        /// finalizer.
        /// </summary>
        private bool isDisposed = false;
        #region unicast变量
        /// <summary>
        /// 登陆连接会话时用于管理Timer
        /// </summary>
        private System.Windows.Forms.Timer TunnelRepeatTimer;
        /// <summary>
        /// 待重发给隧道客户端的数据
        /// </summary>
        private Byte[] mTunnelDataToClient = null;

        //- Properties ------------------------------------------------------------------

        /// <summary>
        /// 多播重发计数器
        /// </summary>
        private System.Windows.Forms.Timer mRepeatTimer = null;
        /// <summary>
        /// 多播重发计数器
        /// </summary>
        private int mRepeatTimerCnt = 0;
        /// <summary>
        /// 多播重发计数标志
        /// false:计数开始 true:计数结束
        /// </summary>
        private Boolean mRepeatSendFlag = false;
        /// <summary>
        /// knxnetip 接收EndPoint
        /// </summary>
        private IPEndPoint mServerIEP = null;
        /// <summary>
        /// 获取KNXNetIP协议体
        /// </summary>
        public KNXnetIP KNXnetIP
        {
            get
            {
                return _KNXnetIP;
            }
            set
            {
                _KNXnetIP = value;
            }
        }
        #endregion

        //- Constructors ----------------------------------------------------------------
        /// <summary>
        /// 构造函数
        /// </summary>
        public MyKnxudp()
        {
            // The protocol object must exist before Start_KnxTunnel, which stores the chosen
            // endpoint in it.
            _KNXnetIP = new KNXnetIP();
          
            // When no address or free port is found, Start_KnxTunnel returns without starting any
            // thread, but the resend timer below is still created and started.
            Start_KnxTunnel();
            mRepeatTimer = new System.Windows.Forms.Timer();
            mRepeatTimer.Tick += new EventHandler(mRepeatTimer_Tick);
            // With a 50 ms tick and a countdown of 4 set by WriteDataToTunnelClient, the single
            // resend happens on the fourth tick, roughly 200 ms after the first send. Because this
            // is a Windows Forms timer, Tick is raised through the message loop of the creating
            // thread, so that thread must pump messages.
            mRepeatTimer.Interval = 50;
            mRepeatTimer.Start();
        }
        /// <summary>
        /// The finalizer reuses Dispose, so the timer and sockets are released even if the owner
        /// never disposes explicitly.
        /// </summary>
        ~MyKnxudp()
        {
            if (!isDisposed)
            {
                Dispose();
            }
        }
        /// <summary>
        /// The timer is disposed first, so no resend tick fires while ThreadShutDown is closing the
        /// unicast socket it would send on.
        /// </summary>
        public void Dispose()
        {
            if (!isDisposed)
            {
                mRepeatTimer.Dispose();
                ThreadShutDown();
                isDisposed = true;
                if (_KNXnetIP != null)
                {
                    _KNXnetIP = null;
                }
            }
        }
        /// <summary>
        /// 多播发送数据
        /// </summary>
        /// <param name="RemoteEP"></param>
        /// <param name="nTxBuffer"></param>
        public void MulSendData(EndPoint RemoteEP, byte[] nTxBuffer)
        {
            // Uses the socket created by the multicast thread; before that thread has run, or
            // after shutdown, the field is null and the call throws.
            _KnxMulticastSocket.SendTo(nTxBuffer, RemoteEP);

        }

        #region Timer事件
        /// <summary>
        /// 多播重发计时器计时操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mRepeatTimer_Tick(object sender, EventArgs e)
        {
            // A count below 1 means no frame is waiting for a resend, so the tick does nothing.
            if (mRepeatTimerCnt < 1) return; //NG
            // Only the tick that brings the count to zero resends. Example: from 4, ticks leave 3,
            // 2 and 1 and return early; the fourth tick reaches 0 and calls the resend.
            mRepeatTimerCnt--;

            if (mRepeatTimerCnt > 0) return;
            mRepeatSendFlag = true;
            ReapeatWriteDataToTunnelClient();
        }
        #endregion

        /// <summary>
        /// 端口是否被占用,返回True（没被占用）返回False（被占用）
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        private bool portUdpIsAvailable(Int32 port)
        {
            // A port counts as available unless it appears in the list from portIsUdpUsed, so the
            // result is true for any port not found there.
            bool flag = true;
            IList list = portIsUdpUsed();
            foreach (int tmp in list)
            {
                if (tmp == port)
                {
                    flag = false;
                    break;
                }
            }
            return flag;
        }

        /// <summary>
        /// 获取正在使用的端口，每次调用产生大概有一个2-3M空间的内存需要手工回收，因此需要多次查询时应重复利用或者使用其它方法替代
        /// </summary>
        /// <returns></returns>
        private IList portIsUdpUsed()
        {
            // The returned list holds boxed ints: each active UDP listener port plus the local
            // port of each active TCP connection, with duplicates allowed.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] tcpConnListeners = ipGlobalProperties.GetActiveTcpListeners();
            IPEndPoint[] udpConnListeners = ipGlobalProperties.GetActiveUdpListeners();
            TcpConnectionInformation[] tcpTable = ipGlobalProperties.GetActiveTcpConnections();
            IList list = new ArrayList();
            foreach (IPEndPoint ie in udpConnListeners)
                list.Add(ie.Port);
            foreach (TcpConnectionInformation con in tcpTable)
                list.Add(con.LocalEndPoint.Port);
            return list;
        }
        /// <summary>
        /// Returns the first IPv4 address found by the adapter scan below, or null when none
        /// qualifies or the scan throws.
        /// </summary>
        public IPAddress GetLocalIP()
        {
            return GetRealtekLocalIp();
        }

        /// <summary>
        /// Only logs each IPv4 address that DNS returns for the host name; the method returns null
        /// on every path, and any lookup error is logged.
        /// </summary>
        public IPAddress GetLocalAllIP()
        {
            try
            {
                IPAddress[] addressList;
                IPAddress retIp = null;
                //获取本地所有IP地址 
                addressList = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (IPAddress ipa in addressList)
                {
                    if (AddressFamily.InterNetwork.Equals(ipa.AddressFamily))
                    {
                        LogWrite.Add_log_common(string.Format("本地IP地址:{0}", ipa));
                    }
                }

            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual(string.Format("获取本地所有IP失败：{0}", ex));
            }

            return null;
        }

        /// <summary>
        /// An adapter qualifies only if it has at least one gateway and is wireless or Ethernet;
        /// its first IPv4 unicast address is returned, so the adapter order reported by the system
        /// decides which address wins.
        /// </summary>
        private IPAddress GetRealtekLocalIp()
        {
            try
            {
                NetworkInterface[] AllNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface adapter in AllNetworkInterfaces)
                {
                    var firstGatewayAddress = adapter
                    .GetIPProperties()
                    .GatewayAddresses
                    .FirstOrDefault();
                    if (firstGatewayAddress != null)
                    {
                        if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            Console.WriteLine(adapter.Name);
                            foreach (var ip in adapter.GetIPProperties().UnicastAddresses)
                            {
                                if (ip.Address.AddressFamily == AddressFamily.InterNetwork)  //IPv4
                                {
                                    Console.WriteLine(ip.Address.ToString());
                                    LogWrite.Add_log_common(string.Format("启用IP:{0}", ip.Address));
                                    return ip.Address;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual(string.Format("获取非虚拟IP失败：{0}", ex));
            }

            return null;
        }

        /// <summary>
        /// 获取未使用EndPoint
        /// </summary>
        /// <returns>未使用IEP</returns>
        private IPEndPoint getLocalFreeIEP()
        {
            IPEndPoint retIEP;
            // Candidates are tried in this order and the first one not in use is taken. Example:
            // if 3671 is held by another UDP listener but 9991 is free, the endpoint gets port
            // 9991.
            Int32[] testPort = new Int32[] { 3671, 9991, 9992, 9993, 9994, 9995 };

            try
            {
                localIPAddress = GetLocalIP();
                // Without a local address there is nothing to bind, so null signals failure to
                // Start_KnxTunnel.
                if (localIPAddress == null) return null;
                #region 使用端口
                //found empty port
                Int32 port = 0;
                for (int i = 0; i < testPort.Length; i++)
                {
                    if (portUdpIsAvailable(testPort[i]))
                    {
                        port = testPort[i];
                        break;
                    }
                }
                // A port still at 0 means all six candidates were in use.
                if (port == 0) return null;
                #endregion
                retIEP = new IPEndPoint(localIPAddress, port);
            }
            catch
            {
                // Any exception from the address or port queries is turned into the same null
                // failure result.
                return null;
            }
            return retIEP;
        }

        #region KNXnetIP ThreadStart
        /// <summary>
        /// KnxTunnel服务启动
        /// </summary>
        private void Start_KnxTunnel()
        {
            // The chosen endpoint is handed to the protocol object before any thread starts, so
            // received packets can already use it.
            mServerIEP = getLocalFreeIEP();
            if (mServerIEP == null)
            {
                connectMsg = "KNXNetIP创建失败";
                LogWrite.Add_log_common("KNXNetIP创建失败");
                return;
            }
            connectMsg = mServerIEP.Address.ToString()+":"+ mServerIEP.Port.ToString();
            _KNXnetIP.mServerIEP = mServerIEP;
            // All three threads are background threads, so they do not keep the process alive on
            // exit.
            nMultiUdpThread = new Thread(new ThreadStart(KNXnetIP_MultiRxThread));
            nMultiUdpThread.IsBackground = true;
            nMultiUdpThread.Priority = ThreadPriority.Highest;
            nMultiUdpThread.Start();

            nUnicastUdpThread = new Thread(new ThreadStart(KNXnetIP_UnicastRTxThread));
            nUnicastUdpThread.IsBackground = true;
            nUnicastUdpThread.Priority = ThreadPriority.Highest;
            nUnicastUdpThread.Start();


            mTcpServerThread = new Thread(new ThreadStart(KNXnetIP_TcpServerRTxThread));
            mTcpServerThread.IsBackground = true;
            mTcpServerThread.Priority = ThreadPriority.Highest;
            mTcpServerThread.Start();
            
        }
        private Thread nMultiUdpThread = null;
        private Thread nUnicastUdpThread = null;
        /// <summary>
        /// 关闭连接
        /// </summary>
        private void ThreadShutDown()
        {
            // The multicast thread blocks in ReceiveFrom, so it is aborted and its socket closed.
            // For unicast the socket is closed and the field nulled, which stops ReceiveDataAsync
            // from re-arming its receive.
            LogWrite.Add_log_common("调用了 ThreadShutDown 方法中断线程");
            if (nMultiUdpThread != null)
            {
                if (nMultiUdpThread.IsAlive)
                    nMultiUdpThread.Abort();
                if (_KnxMulticastSocket != null)
                {
                    _KnxMulticastSocket.Close();
                    _KnxMulticastSocket = null;
                }

            }
            if (nUnicastUdpThread != null)
            {

                if (_KnxUnicastSocket != null)
                {
                    _KnxUnicastSocket.Close();
                    Thread.Sleep(10);
                    _KnxUnicastSocket = null;
                }
                if (nUnicastUdpThread.IsAlive)
                    nUnicastUdpThread.Abort();
            }

           

            if (mTcpServerThread != null)
            {
                // Client sockets are closed and the list cleared under the same lock the accept
                // loop and receive callbacks use, so the list is not changed while it is being
                // enumerated.
                lock (ClientTcpSockListLock)
                {
                    foreach (var tcp in ClientTcpSockList)
                    {
                        tcp.Close();
                    }
                    ClientTcpSockList.Clear();
                }
                if (mTcpServerThread.IsAlive)
                {   
                    // The flag is read only between Accept calls; closing the listening socket
                    // below makes the blocked Accept throw, which ends tcpRecvaccept through its
                    // catch.
                    mTcpServerThreadCancelFlag = true;
                }
                if (_KnxTcpServerSocket != null)
                {
                    _KnxTcpServerSocket.Close();
                    Thread.Sleep(10);
                    _KnxTcpServerSocket = null;
                }
            }
        }
        /// <summary>
        /// Mutl数据报接收线程
        /// </summary>
        public EndPoint RemoteEP;
        private void KNXnetIP_MultiRxThread()
        {
            try
            {
                _KnxMulticastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                IPEndPoint RemoteIPEndPoint = new IPEndPoint(IPAddress.Any, 3671);
                // RemoteEP is public and is overwritten by every ReceiveFrom with the sender of
                // that datagram; the same object is passed to the handler.
                RemoteEP = RemoteIPEndPoint;
                _KnxMulticastSocket.Bind(RemoteIPEndPoint);
                _KnxMulticastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse("224.0.23.12")));
                Byte[] data = new Byte[1024];

                //data receive
                while (true)
                {
                    try
                    {
                        int length = _KnxMulticastSocket.ReceiveFrom(data,ref RemoteEP);
                        // The shared 1024-byte buffer is reused for every datagram, so the handler
                        // gets its own copy trimmed to the received length.
                        byte[] dataOrg = new byte[length];
                        Array.Copy(data, 0, dataOrg, 0, length);
                        if (On_KnxMulticastDataInEvent != null)
                        {
                            On_KnxMulticastDataInEvent(_KnxMulticastSocket, RemoteEP, dataOrg);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one datagram is logged and the loop keeps receiving.
                        LogWrite.Add_log_unusual(ex.Message + ex.ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors in socket creation, bind or group join are logged and end the thread
                // without a retry.
                LogWrite.Add_log_unusual(ex.Message + ex.ToString());
            }
        }
        /// <summary>
        ///写入数据到回复给客户端.手工发送
        /// </summary>
        /// <param name="pData"></param>
        public bool WriteDataToTunnelClient(Byte[] pData)
        {
            // Wraps the cEMI frame with BuildTunnelFromcEMI, sends it to the tunnel data endpoint,
            // then keeps the frame and sets the countdown to 4 so the timer resends it unless an
            // acknowledgement clears it first. Each missing piece returns false before anything is
            // sent or stored.
            if (_KNXnetIP == null) return false;

            Byte[] DataIn = _KNXnetIP.BuildTunnelFromcEMI(pData);

            if (DataIn == null) return false;
            if (_KnxUnicastSocket == null) return false;

            System.Net.IPEndPoint pDataTo = _KNXnetIP.GetTunnelDataEP();

            if (pDataTo == null) return false;
            _KnxUnicastSocket.SendTo(DataIn, DataIn.Length, SocketFlags.None, pDataTo);
            //保持数据，未收到确认时重发
            mTunnelDataToClient = DataIn;
            mRepeatTimerCnt = 4;

            LogWrite.Add_log_mqtt(string.Format("To {0} 长度:{1} WriteDataToTunnelClient(byte[] pData) ,数据:{2}", pDataTo, DataIn.Length, string.Join(",",DataIn.Select(d=>d.ToString("X2")).ToList())));
            return true;
        }
        /// <summary>
        /// 重发数据到回复给客户端。Timer发送
        /// </summary>
        public void ReapeatWriteDataToTunnelClient()
        {
            // The field is read once into a local because the acknowledgement path in
            // ReceiveDataAsync can null it on another thread; the local keeps this send
            // consistent.
            Byte[] DataIn = mTunnelDataToClient;   //收到确认时该字段可能同时被清除
            if (DataIn == null)
                return;
            if (_KnxUnicastSocket == null)
                return;
            System.Net.IPEndPoint pDataTo = _KNXnetIP.GetTunnelDataEP();

            _KnxUnicastSocket.SendTo(DataIn, DataIn.Length, SocketFlags.None, pDataTo);

            LogWrite.Add_log_common(string.Format("To {0} 长度:{1} ReapeatWriteDataToTunnelClient() ,数据:{2}", pDataTo, DataIn.Length, string.Join(",", DataIn.Select(d => d.ToString("X2")).ToList())));

            // Clearing the frame after sending limits each written frame to a single resend.
            mTunnelDataToClient = null;
        }

        /// <summary>
        /// Unicast Udp
        /// </summary>
        private Socket _KnxUnicastSocket = null;

        /// <summary>
        /// Unicast接收线程
        /// </summary>
        private void KNXnetIP_UnicastRTxThread()
        {
            try
            {
                 // The socket binds port 9991 on all interfaces, independent of the port chosen by
                 // getLocalFreeIEP.
                 _KnxUnicastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                 IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, 9991); 

                _KnxUnicastSocket.Bind(ipEndPoint);

                // ReceiveDataAsync works through this field rather than the async state, so the
                // null state passed to the first BeginReceiveFrom does not affect it.
                knxUnicastRecvState = new AsyncSocketUDPState();
                knxUnicastRecvState.workSocket = _KnxUnicastSocket;

                _KnxUnicastSocket.BeginReceiveFrom(knxUnicastRecvState.buffer, 0, knxUnicastRecvState.buffer.Length, SocketFlags.None, ref knxUnicastRecvState.remote,
                    new AsyncCallback(ReceiveDataAsync), null);

            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual(ex.Message+ex.ToString());
            }
        }
        /// <summary>
        /// udp发送数据
        /// </summary>
        /// <param name="address"></param>
        /// <param name="port"></param>
        /// <param name="data"></param>
        public void UdpSendData(string address, int port, byte[] data)
        {
            // IPAddress.Parse throws FormatException on text that is not an IP address; sending
            // needs the unicast socket to exist.
            IPEndPoint retGateIpPort = new IPEndPoint(IPAddress.Parse(address), port);
            _KnxUnicastSocket.SendTo(data, retGateIpPort);
        }
        /// <summary>
        /// 基于Unicast异步接收数据
        /// </summary>
        /// <param name="ar">IAsyncResult变量</param>
        private void ReceiveDataAsync(IAsyncResult ar)
        {
            // One receive is outstanding at a time: the datagram is parsed, the reply destination
            // is chosen from the endpoint type, the reply is sent, and only then does the finally
            // block start the next receive.
            AsyncSocketUDPState state = ar.AsyncState as AsyncSocketUDPState;
            int recvBytes = -1;

            try
            {
                // Client has shutdown.
                if (_KnxUnicastSocket == null) return;

                // EndReceiveFrom fills remote with the sender, which is stored in the protocol
                // object before parsing so it can act on the current peer.
                recvBytes = _KnxUnicastSocket.EndReceiveFrom(ar, ref knxUnicastRecvState.remote);
                _KNXnetIP.mRemoteIEP = knxUnicastRecvState.remote;

                Byte[] DataOut;
                // The default type sends any reply back to the sender unless the parser reports a
                // different endpoint type.
                EPType aEPType = EPType.EP_TYPE_REMOTE;
                EndPoint pDataTo = knxUnicastRecvState.remote;

                // The parser returns a reply frame or null and sets the endpoint type through the
                // ref argument.
                DataOut = _KNXnetIP.mUnicastDataIn(knxUnicastRecvState.buffer, recvBytes, ref aEPType);

                if (knxUnicastRecvState.buffer != null)
                {
                    byte[] tBuf = new byte[recvBytes];
                    Array.Copy(knxUnicastRecvState.buffer, 0, tBuf, 0, recvBytes);

                    LogWrite.Add_log_common(string.Format("From {0} 长度:{1} Method=ReceiveDataAsync,数据:{2}", knxUnicastRecvState.remote, recvBytes, string.Join(",", tBuf.Select(d => d.ToString("X2")).ToList()))); 
                }
                // The endpoint type chooses where the reply goes; management and tunnel types use
                // endpoints held by the protocol object.
                switch (aEPType)
                {
                    
                    case EPType.EP_TYPE_MGM_CONTROL:
                        pDataTo = _KNXnetIP.GetMgmControlEP();
                        break;
                    case EPType.EP_TYPE_MGM_DATA:
                        pDataTo = _KNXnetIP.GetMgmDataEP();
                        break;
                    case EPType.EP_TYPE_TUNNEL_CONTROL:
                        pDataTo = _KNXnetIP.GetTunnelControlEP();
                        break;
                    case EPType.EP_TYPE_TUNNEL_DATA:
                        // Tunnel data is passed to subscribers as mDataToRemote from the parser,
                        // not as the raw datagram.
                        if (On_KnxUdpDataInEvent != null)
                        {
                            On_KnxUdpDataInEvent(knxUnicastRecvState.remote, _KNXnetIP.mDataToRemote);
                        }
                        pDataTo = _KNXnetIP.GetTunnelDataEP();
                        break;
                    case EPType.EP_TYPE_ACK:
                        // An acknowledgement cancels the pending resend only when the protocol
                        // object's mDataRepeatFlag is false; otherwise the timer countdown
                        // continues.
                        if (_KNXnetIP.mDataRepeatFlag == false)
                        {
                            mTunnelDataToClient = null;
                            mRepeatTimerCnt = 0;
                        }
                        break;
                    default:
                        break;
                }

                // Nothing is sent when the parser produced no reply; for an acknowledgement the
                // destination stays the sender.
                if (DataOut != null)
                {
                    _KnxUnicastSocket.SendTo(DataOut, DataOut.Length, SocketFlags.None, pDataTo);

                    LogWrite.Add_log_common(string.Format("To {0} 长度:{1} Method=ReceiveDataAsync,数据:{2}", pDataTo, DataOut.Length, string.Join(",", DataOut.Select(d => d.ToString("X2")).ToList())));
                }

               
            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual("ReceiveDataAsync异常"+ex.Message + ex.ToString());
            }
            finally
            {
                // Re-arming in finally keeps reception going after a bad datagram or a handler
                // exception; once shutdown has nulled the socket field, no new receive is started.
                try
                {
                    if (_KnxUnicastSocket != null)
                    {
                        _KnxUnicastSocket.BeginReceiveFrom(knxUnicastRecvState.buffer, 0, knxUnicastRecvState.buffer.Length, SocketFlags.None, ref knxUnicastRecvState.remote,
                  new AsyncCallback(ReceiveDataAsync), knxUnicastRecvState);
                    }
                }
                catch (Exception ex)
                {
                    LogWrite.Add_log_unusual("ReceiveDataAsync finally异常" + ex.Message + ex.ToString());
                }
                
            }
        }
        #endregion


        #region tcp接受连接

        /// <summary>
        /// TcpReceiveEvent gets each received chunk, and TcpCloseEvent fires when a read returns
        /// zero bytes.
        /// </summary>
        public event Func<Socket, byte[], bool> TcpReceiveEvent;
        public event Func<Socket, bool> TcpCloseEvent;
        /// <summary>
        /// 客户端连接后触发
        /// </summary>
        public event Func<Socket, bool> TcpConnectedEvent;
        /// <summary>
        /// Tcp接受连接
        /// </summary>
        private Thread mTcpServerThread = null;


        /// <summary>
        /// KNXnetIP 监听Tcp
        /// </summary>
        private Socket _KnxTcpServerSocket;
        /// <summary>
        /// The single receive state is shared across datagrams, which works because the next
        /// receive starts only after the current one is processed.
        /// </summary>
        private AsyncSocketUDPState knxUnicastRecvState;
        //客户端tcpsocketlist
        private List<Socket> clientTcpSockList;

        /// <summary>
        /// This lock guards the client list between the accept thread, receive callbacks,
        /// CloseTcpSocket and shutdown.
        /// </summary>
        private readonly object ClientTcpSockListLock = new object();

        /// <summary>
        /// Returns the live list, not a copy; it is null until the TCP thread has started.
        /// </summary>
        public List<Socket> ClientTcpSockList
        {
            get { return clientTcpSockList; }
        }

        private bool mTcpServerThreadCancelFlag = false;
        /// <summary>
        /// 监听所有入tcp请求
        /// </summary>
        private void KNXnetIP_TcpServerRTxThread()
        {
            // The list is created on the TCP thread itself, before the bind can fail, so it exists
            // even when listening never starts.
            clientTcpSockList = new List<Socket>();

            try
            {
                IPEndPoint myEndPoint = new IPEndPoint(IPAddress.Any, 3671);
                _KnxTcpServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                //服务端监听IP和端口
                _KnxTcpServerSocket.Bind(myEndPoint);
                //最多阻塞10个连接请求
                _KnxTcpServerSocket.Listen(10);
            }
            catch (Exception ex)
            {
                //端口被占用时不再监听Tcp
                LogWrite.Add_log_unusual("KNXnetIP_TcpServerRTxThread异常" + ex.Message + ex.ToString());
                // If bind or listen fails, for example because the port is already in use, the
                // thread ends without accepting any client.
                return;
            }
            tcpRecvaccept();
            
        }
        /// <summary>
        /// 监听客户端请求连接
        /// </summary>
        private void tcpRecvaccept()
        {
            try
            {
                while (!mTcpServerThreadCancelFlag)
                {
                    //会阻塞当前线程，直到有一个tcp连接
                    {
                        // Accept blocks until a client connects. A connection is kept only if its
                        // remote address equals the address in mServerIEP; others are closed at
                        // once.
                        Socket clientSock = this._KnxTcpServerSocket.Accept();


                        /*过滤掉一些客户端，限定客户端*/
                        if (!((IPEndPoint)clientSock.RemoteEndPoint).Address.ToString().Equals(mServerIEP.Address.ToString()))
                        {
                            LogWrite.Add_log_common("只处理本IP的数据 -> " + mServerIEP.Address.ToString());
                            clientSock.Close();
                            continue;
                        }



                        lock (ClientTcpSockListLock)
                        {
                            clientTcpSockList.Add(clientSock);
                        }
                        if (TcpConnectedEvent!=null)
                        {
                            TcpConnectedEvent(clientSock);
                        }
                        // A missing setting converts to 0, giving no delay; a non-numeric value
                        // throws, and the catch below then ends the accept loop. During the sleep
                        // no further clients are accepted.
                        int TcpConnectDelayTime =Convert.ToInt32(ConfigurationManager.AppSettings["TcpConnectDelayTime"]);
                        Thread.Sleep(TcpConnectDelayTime);
                        //每个客户端使用自己的接收缓存
                        byte[] tcpBuffer = new byte[65535];
                        // Each client gets its own 65535-byte buffer, captured by the lambda so
                        // the whole receive chain for that client reuses it; the socket travels as
                        // the async state.
                        clientSock.BeginReceive(tcpBuffer, 0, tcpBuffer.Length, SocketFlags.None, ar => tcpReceiveCallback(ar, tcpBuffer),
                            clientSock);
                    }
                }
            }
            catch (Exception ex)
            {

                LogWrite.Add_log_unusual("tcpRecvaccept异常" + ex.Message + ex.ToString());
            }
        }
        /// <summary>
        /// 接受客户端数据
        /// </summary>
        /// <param name="ar"></param>
        /// <param name="tcpBuffer">该客户端的接收缓存</param>
        private void tcpReceiveCallback(IAsyncResult ar, byte[] tcpBuffer)
        {
            try
            {
                //接受客户端消息
                Socket sock = (Socket)ar.AsyncState;
                SocketError error;
                // The overload with an out SocketError reports socket errors through the error
                // value instead of throwing, and a count of 0 is treated as a disconnect, covering
                // both a graceful close and a reset.
                int count = sock.EndReceive(ar, out error);
                if (count == 0)//这中情况就是和客户端断开了（含连接被重置）
                {
                    if (TcpCloseEvent!=null)
                    {
                        TcpCloseEvent(sock);
                    }

                    LogWrite.Add_log_tcp(string.Format("{0}客户端断开", sock.RemoteEndPoint));
                    lock (ClientTcpSockListLock)
                    {
                        clientTcpSockList.Remove(sock);
                    }
                    sock.Close();
                    return;
                }

                // The handler gets a copy because the client's buffer is overwritten by the next
                // receive.
                byte[] receData = new byte[count];
                Array.Copy(tcpBuffer, 0, receData, 0, receData.Length);

                if (TcpReceiveEvent != null)
                {
                    TcpReceiveEvent(sock, receData);
                }
                // The next receive starts only after the handler returns, so one client's data is
                // delivered to the handler in order, one call at a time.
                sock.BeginReceive(tcpBuffer, 0, tcpBuffer.Length, SocketFlags.None, a => tcpReceiveCallback(a, tcpBuffer),
                    sock);
            }
            catch (Exception ex)
            {

                // An exception here ends this client's receive chain; the socket stays in the
                // client list.
                LogWrite.Add_log_unusual("tcpReceiveCallback异常\r\n" + ex.Message + "\r\n" + ex.ToString());
            }
            
        }

        #endregion

        /// <summary>
        /// Finds the client by its integer socket handle; the socket is closed only if still
        /// connected but is removed from the list either way, and an unknown handle does nothing.
        /// </summary>
        public void CloseTcpSocket(int handle)
        {
            lock (ClientTcpSockListLock)
            {
                Socket s = ClientTcpSockList.Where(d => d.Handle.ToInt32() == handle).FirstOrDefault();
                if(s!=null)
                {
                    if (s.Connected)
                    {
                        s.Close();
                    }
                    ClientTcpSockList.Remove(s);
                }
            }
        }
    }
}

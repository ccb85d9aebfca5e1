/*
 * Runs a KNXnet/IP server endpoint over UDP on two background threads. The constructor picks the
 * first local IPv4 address and the first free port from 9991 to 9995. It then starts one thread
 * that answers multicast requests on port 3671 and one that owns the unicast socket, and finally
 * starts a 50 ms timer. The KNXnet/IP object parses incoming unicast frames and decides each reply
 * and its destination, while tunnel data is handed to On_KnxDataIn. A frame queued for a client is
 * sent, kept in mTunnelDataToClient, and resent once by the timer-driven repeat unless an ACK
 * clears it first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using KNXNetIPDeviceManager.Model;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace KNXNetIPDeviceManager
{
    public class Knxudp
    {
        # region 定義

        public bool IsServerRun = false;
        public IPAddress localIPAddress;
        private KNXnetIP _KNXnetIP;
        private Timer TunnelRepeatTimer;

        /// <summary>
        /// Frame last sent to a tunnel client that is still awaiting acknowledgement. Null means
        /// nothing is pending, which lets the unicast thread fetch the next frame.
        /// </summary>
        private byte[] mTunnelDataToClient = null;


        private Timer mRepeatTimer;
        /// <summary>
        /// Remaining 50 ms ticks before a repeat. It is set to 4 after a send and reset to 0 by an
        /// ACK.
        /// </summary>
        private int mRepeatTimerCnt;
        /// <summary>
        /// Raised by the timer when the count runs out, and consumed by the unicast thread to
        /// trigger one resend.
        /// </summary>
        private bool mRepeatSendFlag;

        IPEndPoint mServerIEP;
        Thread nMultiUdpThread;
        Thread nUnicastUdpThread;

        /// <summary>
        /// Shared by both threads: the multicast thread receives into it, and the unicast thread
        /// initially points it at the server endpoint.
        /// </summary>
        public EndPoint RemoteEP = null;

        Socket _KnxMulticastSocket;
        Socket _KnxUnicastSocket;

        /// <summary>
        /// Buffer and sender endpoint reused by every asynchronous receive on the unicast socket.
        /// </summary>
        AsyncSocketUDPState knxUnicastRecvState;

        #endregion

        //要发送的数据
        public event Func<byte[], int> On_KnxDataIn;
        public event Action<string> On_GetDataDemo;
        private string connectMsg = null;
        /// <summary>
        /// Holds "address:port" of the chosen server endpoint, or a failure message when no
        /// endpoint could be chosen.
        /// </summary>
        public string ConnectMsg { get { return connectMsg; } set { connectMsg = value; } }

        /// <summary>
        /// Start_KnxTunnel runs before the repeat timer exists. The timer is a WinForms timer, so
        /// its ticks run through the message loop of the thread that created it.
        /// </summary>
        public Knxudp()
        {
            _KNXnetIP = new KNXnetIP();
            Start_KnxTunnel();

            mRepeatTimer = new Timer();
            mRepeatTimer.Tick += mRepeatTimer_Tick;
            mRepeatTimer.Interval = 50;
            mRepeatTimer.Start();
        }


        /// <summary>
        /// Once _KNXnetIP is nulled, WriteDataToTunnelClient returns false. ThreadShutDown then
        /// aborts the threads and closes both sockets.
        /// </summary>
        public void Dispose()
        {
            if (_KNXnetIP != null)
            {
                _KNXnetIP = null;
            }

            mRepeatTimer.Dispose();
            ThreadShutDown();
        }


        #region サーバ設定

        /// <summary>
        /// Example: after a send sets the count to 4, ticks move it to 3, 2, 1 and then 0, and only
        /// that fourth tick (about 200 ms) raises mRepeatSendFlag. A count already at 0 leaves the
        /// flag alone.
        /// </summary>
        private void mRepeatTimer_Tick(object sender, EventArgs e)
        {
            if (mRepeatTimerCnt < 1)
                return;

            mRepeatTimerCnt--;
            if (mRepeatTimerCnt > 0)
                return;
            mRepeatSendFlag = true;
        }


        //判断某个端口是否被占用
        private bool portUdpIsAvailable(int port)
        {
            bool flag = true;
            // A port counts as taken if it appears in the used list. An empty list means every
            // port is reported free.
            IList usedList = portIsUdpUsed();

            foreach (int item in usedList)
            {
                if (item == port)
                {
                    flag = false;
                    break;
                }
            }
            return flag;
        }


        //检测计算机上所有被使用的端口
        private IList portIsUdpUsed()
        {
            //获取本地计算机上的网络连接信息
            IPGlobalProperties ipp = IPGlobalProperties.GetIPGlobalProperties();
            //获取活动的TCP连接
            IPEndPoint[] tcpConnListeners = ipp.GetActiveTcpListeners();
            //获取活动的UDP连接
            IPEndPoint[] udpConnListeners = ipp.GetActiveUdpListeners();
            //获取活动 TCP 连接的信息
            TcpConnectionInformation[] tcpTable = ipp.GetActiveTcpConnections();
            //存储所有被使用端口号
            IList allPorts = new ArrayList();

            // The list mixes UDP listener ports with the local ports of active TCP connections, so
            // a port used by either is reported as taken.
            foreach (IPEndPoint item in udpConnListeners) allPorts.Add(item.Port);

            foreach (TcpConnectionInformation info in tcpTable) allPorts.Add(info.LocalEndPoint.Port);

            return allPorts;
        }


        //获取本机IPV4地址
        public IPAddress GetLocalIP()
        {
            try
            {
                IPAddress[] IpAddr;
                IPAddress localIpAddr = null;
                // Returns the first IPv4 address the host name resolves to. With none, or on any
                // exception, the result is null.
                IpAddr = Dns.GetHostAddresses(Dns.GetHostName());

                foreach (IPAddress ip in IpAddr)
                {
                    if (AddressFamily.InterNetwork.Equals(ip.AddressFamily))
                    {
                        LogWrite.Add_log_common(String.Format("本地IP地址:{0}", ip));
                        return ip;
                    }
                }
            }
            catch (Exception)
            {
             
            }
            return null;
        }


        /// <summary>
        /// Returns null when no IPv4 address is found, when all five candidate ports are taken, or
        /// on any exception. Otherwise the first free port in list order wins; for example, 9992 if
        /// only 9991 is in use.
        /// </summary>
        private IPEndPoint getLocalFreeIEP()
        {
            try
            {
                localIPAddress = GetLocalIP();
                if (localIPAddress == null)
                    return null;

                IPEndPoint iep;
                int[] portslist = { 9991, 9992, 9993, 9994, 9995 };

                int port = 0;
                for (int i = 0; i < portslist.Length; i++)
                {
                    if (portUdpIsAvailable(portslist[i]) == true)
                    {
                        port = portslist[i];
                        break;
                    }
                }

                if (port == 0)
                    return null;

                iep = new IPEndPoint(localIPAddress, port);
                return iep;
            }
            catch
            {
                return null;
            }
        }

        #endregion


        # region バスモニター (Bus Monitor)

        //バスモニタ開始
        private void Start_KnxTunnel()
        {
            // On failure no thread starts, so both sockets stay null and the send methods return
            // false.
            mServerIEP = getLocalFreeIEP();
            if (mServerIEP == null)
            {
                connectMsg = "KNXNetIP创建失败";
                LogWrite.Add_log_common("KNXNetIP创建失败");
            }
            else
            {
                connectMsg = mServerIEP.Address.ToString()+":"+ mServerIEP.Port.ToString();
                // Passes the chosen endpoint to the KNXnet/IP object before either thread starts.
                _KNXnetIP.mServerIEP = mServerIEP;
                nMultiUdpThread = new Thread(new ThreadStart(KNXnetIP_MultiRxThread));
                nMultiUdpThread.IsBackground = true;
                nMultiUdpThread.Start();

                nUnicastUdpThread = new Thread(new ThreadStart(KNXnetIP_UnicastRTxThread));
                nUnicastUdpThread.IsBackground = true;
                nUnicastUdpThread.Start();
            }
        }



        /// <summary>
        /// Each socket is closed only if its thread was created. Nulling _KnxUnicastSocket stops
        /// ReceiveDataAsync from starting another receive.
        /// </summary>
        private void ThreadShutDown()
        {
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
                if (nUnicastUdpThread.IsAlive)
                    nUnicastUdpThread.Abort();

                if (_KnxUnicastSocket != null)
                {
                    _KnxUnicastSocket.Close();
                    _KnxUnicastSocket = null;
                }
            }

        }


        //マルチキャスト受信スレッド
        private void KNXnetIP_MultiRxThread()
        {
            try
            {
                _KnxMulticastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                IPEndPoint multicastIEP = new IPEndPoint(IPAddress.Any, 3671);
                RemoteEP = multicastIEP;

                _KnxMulticastSocket.Bind(multicastIEP);
                _KnxMulticastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse("224.0.23.12")));

                byte[] data;
                byte[] buffer = new byte[1024];

                while (true)
                {
                    //データ受信
                    int length = _KnxMulticastSocket.ReceiveFrom(buffer, ref RemoteEP);

                    byte[] receivedData = new byte[length];
                    Array.Copy(buffer, 0, receivedData, 0, length);
                    LogWrite.Add_log_MultiUdp(String.Format("From {0} 长度:{1} 组播数据接收 ,数据:{2}", RemoteEP, receivedData.Length, string.Join(",", receivedData.Select(d => d.ToString("X2")).ToList())));

                    //データ送信
                    data = _KNXnetIP.mScanReqIn(buffer);
                    // mScanReqIn returns a reply frame or null; null skips straight to the next
                    // receive.
                    if (data == null)
                    {
                        continue;
                    }

                    _KnxMulticastSocket.SendTo(data, RemoteEP);
                    LogWrite.Add_log_MultiUdp(String.Format("To {0} 长度:{1} 组播数据发送 ,数据:{2}", RemoteEP, data.Length, string.Join(",", data.Select(d => d.ToString("X2")).ToList())));

                }

            }
            catch (Exception ex)
            {
                // Any socket error, including the close done by ThreadShutDown, is logged and ends
                // the loop and the thread.
                LogWrite.Add_log_unusual(ex.Message + ex.ToString());
            }
        }


        /// <summary>
        /// Wraps a cEMI frame into a tunnelling frame and sends it once to the tunnel data
        /// endpoint. Returns false if the KNXnet/IP object, the built frame, the socket or the
        /// endpoint is missing. The frame is not kept for repeats.
        /// </summary>
        public bool WriteDataToTunnelClient(byte[] pData)
        {
            if (_KNXnetIP == null)
                return false;

            byte[] data = _KNXnetIP.BuildTunnelFromcEMI(pData);
            if (data == null)
                return false;

            if (_KnxUnicastSocket == null)
                return false;

            IPEndPoint iep = _KNXnetIP.GetTunnelDataEP();

            if(iep == null)
                return false;

            _KnxUnicastSocket.SendTo(data, data.Length, SocketFlags.None, iep);
            LogWrite.Add_log_mqtt(String.Format("To {0} 长度:{1} WriteDataToTunnelClient(byte[] pData) ,数据:{2}", iep, data.Length, string.Join(",", data.Select(d => d.ToString("X2")).ToList())));
            return true;
        }

        /// <summary>
        /// Resends the pending client frame to the tunnel data endpoint, then clears it so the
        /// unicast thread fetches the next one.
        /// </summary>
        public void ReapeatWriteDataToTunnelClient()
        {
            if (mTunnelDataToClient == null)
                return;

            if (_KnxUnicastSocket == null)
                return;

            IPEndPoint iep = _KNXnetIP.GetTunnelDataEP();

            _KnxUnicastSocket.SendTo(mTunnelDataToClient, mTunnelDataToClient.Length, SocketFlags.None, iep);
            LogWrite.Add_log_common(String.Format("To {0} 长度:{1} ReapeatWriteDataToTunnelClient() ,数据:{2}", iep, mTunnelDataToClient.Length, string.Join(",", mTunnelDataToClient.Select(d => d.ToString("X2")).ToList())));
            mTunnelDataToClient = null;
        }



        //ユニキャスト受信スレッド
        private void KNXnetIP_UnicastRTxThread()
        {
            //一次接卸 UDP
            try
            {
                _KnxUnicastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Listens on every local address at the chosen server port, so clients reach it at
                // the address reported in ConnectMsg.
                IPEndPoint unicastIEP = new IPEndPoint(IPAddress.Any, mServerIEP.Port);
                RemoteEP = mServerIEP;

                _KnxUnicastSocket.Bind(unicastIEP);

                knxUnicastRecvState = new AsyncSocketUDPState();
                knxUnicastRecvState.workSocket = _KnxUnicastSocket;

                // Starts the receive chain; each completion in ReceiveDataAsync starts the next
                // receive.
                _KnxUnicastSocket.BeginReceiveFrom(knxUnicastRecvState.buffer, 0, knxUnicastRecvState.buffer.Length, SocketFlags.None, ref knxUnicastRecvState.remote, ReceiveDataAsync, null);

                // Reused for every fetched frame. It keeps the last frame and endpoint for the
                // repeat branch.
                DataToClient mTunnelRepeatData = new DataToClient();

                // Each pass either fetches and sends a new frame when none is pending, or waits
                // for the repeat flag to resend the pending one.
                while (true)
                {
                    //サーバー全体の送信データ確認

                    if (mTunnelDataToClient == null)    //クライアント（TunnelClientModelMap.cs）向け送信あり確認
                    {
                        // GetDataToClient fills mTunnelRepeatData and returns true when a frame is
                        // queued for a client.
                        if (_KNXnetIP.GetDataToClient(ref mTunnelRepeatData))
                        {
                            if (mTunnelRepeatData.nIEP != null)
                            {
                                //データ保持
                                mTunnelDataToClient = mTunnelRepeatData.nData;
                                _KnxUnicastSocket.SendTo(mTunnelRepeatData.nData, mTunnelRepeatData.nIEP);
                                LogWrite.Add_log_common(String.Format("To {0} 长度:{1} mTunnelDataToClient==null ,数据:{2}", mTunnelRepeatData.nIEP, mTunnelRepeatData.nData.Length, string.Join(",", mTunnelRepeatData.nData.Select(d => d.ToString("X2")).ToList())));
                                Thread.Sleep(20);

                                //リピート設定
                                mRepeatSendFlag = false;
                                // Clears the flag first so a stale tick cannot trigger an
                                // immediate repeat, then arms a 4-tick countdown.
                                mRepeatTimerCnt = 4;
                            }
                        }


                    }
                    else                                //クライアント向け送信あり
                    {
                        // Reached only while a frame is pending. An ACK handled in
                        // ReceiveDataAsync can clear the frame first and so cancel the repeat.
                        if (mRepeatSendFlag == true)	// 規定時間経過--> 自動リピート
                        {
                            mRepeatSendFlag = false;

                            //リピート送信
                            if (mTunnelRepeatData.nIEP != null)
                            {
                                //データ保持
                                mTunnelDataToClient = mTunnelRepeatData.nData;
                                _KnxUnicastSocket.SendTo(mTunnelRepeatData.nData, mTunnelRepeatData.nIEP);
                                LogWrite.Add_log_common(String.Format("To {0} 长度:{1} mRepeatSendFlag ,数据:{2}", mTunnelRepeatData.nIEP, mTunnelRepeatData.nData.Length, string.Join(",", mTunnelRepeatData.nData.Select(d => d.ToString("X2")).ToList())));
                                Thread.Sleep(20);
                                // After the one repeat the frame is dropped, so each frame goes
                                // out at most twice through this loop.
                                mTunnelDataToClient = null;
                            }
                        }



                    }
                }
            }
            catch (Exception ex)
            {
               
                LogWrite.Add_log_unusual(ex.Message + ex.ToString());
            }
        }

        /// <summary>
        /// Runs for every unicast datagram and works through the knxUnicastRecvState field.
        /// mUnicastDataIn parses the frame, returns a reply or null, and sets eptype. The reply
        /// goes to the sender by default, or to an endpoint the KNXnet/IP object names for that
        /// frame type.
        /// </summary>
        private void ReceiveDataAsync(IAsyncResult ar)
        {
            AsyncSocketUDPState state = ar.AsyncState as AsyncSocketUDPState;
            int byteLen = -1;



            try
            {
                byteLen = _KnxUnicastSocket.EndReceiveFrom(ar, ref knxUnicastRecvState.remote);

                // Set before parsing so the KNXnet/IP object knows who sent this frame.
                _KNXnetIP.mRemoteIEP = knxUnicastRecvState.remote;

                byte[] data;
                EPType eptype = EPType.EP_TYPE_REMOTE;
                EndPoint destEndPoint = knxUnicastRecvState.remote;
                data = _KNXnetIP.mUnicastDataIn(knxUnicastRecvState.buffer, byteLen, ref eptype);

                if (knxUnicastRecvState.buffer != null)
                {
                    byte[] receivedData = new byte[byteLen];
                    Array.Copy(knxUnicastRecvState.buffer, 0, receivedData, 0, byteLen);
                    LogWrite.Add_log_common(String.Format("From {0} 长度:{1} Method=ReceiveDataAsync,数据:{2}", knxUnicastRecvState.remote, byteLen, string.Join(",", receivedData.Select(d => d.ToString("X2")).ToList())));
                }

                switch (eptype)
                {
                    case EPType.EP_TYPE_MGM_CONTROL:
                        destEndPoint = _KNXnetIP.GetMgmControlEP();
                        break;

                    case EPType.EP_TYPE_MGM_DATA:
                        destEndPoint = _KNXnetIP.GetMgmDataEP();
                        break;

                    case EPType.EP_TYPE_TUNNEL_CONTROL:
                        destEndPoint = _KNXnetIP.GetTunnelControlEP();
                        break;


                    case EPType.EP_TYPE_TUNNEL_DATA:
                        if(On_KnxDataIn != null)
                        {
                            // The handler's return value is ignored. It receives whatever the
                            // KNXnet/IP object exposes in mDataToRemote after parsing.
                            On_KnxDataIn(_KNXnetIP.mDataToRemote);
                        }


                        destEndPoint = _KNXnetIP.GetTunnelDataEP();

                        break;

                    case EPType.EP_TYPE_ACK:
                        // An ACK cancels the pending frame and its repeat, unless the KNXnet/IP
                        // object asks for a repeat through mDataRepeatFlag.
                        if (_KNXnetIP.mDataRepeatFlag == false)
                        {
                            mTunnelDataToClient = null;
                            mRepeatTimerCnt = 0;
                        }
                        break;
                }

                // When mUnicastDataIn returns null, no reply is sent.
                if (data != null)
                {
                    _KnxUnicastSocket.SendTo(data, data.Length, SocketFlags.None, destEndPoint);
                    LogWrite.Add_log_common(String.Format("To {0} 长度:{1} Method=ReceiveDataAsync,数据:{2}", destEndPoint, data.Length, string.Join(",", data.Select(d => d.ToString("X2")).ToList())));
                }




            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual(ex.Message + ex.ToString());
            }
            finally
            {
                //このメソッドを呼んで、再度受信を開始する。
                try
                {
                    // Re-arms the receive even after an exception, as long as ThreadShutDown has
                    // not closed the socket.
                    if (_KnxUnicastSocket != null)
                    {
                        _KnxUnicastSocket.BeginReceiveFrom(knxUnicastRecvState.buffer, 0, knxUnicastRecvState.buffer.Length, SocketFlags.None, ref knxUnicastRecvState.remote, ReceiveDataAsync, knxUnicastRecvState);
                    }
                }
                catch (Exception ex)
                {
                    LogWrite.Add_log_unusual(ex.Message + ex.ToString());
                }
            }
        }

        #endregion





    }
}

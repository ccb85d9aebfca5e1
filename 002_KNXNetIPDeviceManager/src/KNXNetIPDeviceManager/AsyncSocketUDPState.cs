/*
 * State of one asynchronous UDP receive: the socket, the buffer it fills and the sender's end
 * point, which BeginReceiveFrom and EndReceiveFrom take by ref.
 */
using System.Net;
using System.Net.Sockets;

namespace KNXNetIPDeviceManager
{
    public class AsyncSocketUDPState
    {
        /// <summary>
        /// 接收的Socket
        /// </summary>
        public Socket workSocket = null;
        /// <summary>
        /// 接收缓冲区
        /// </summary>
        public byte[] buffer = new byte[1024];
        /// <summary>
        /// 发送方地址
        /// </summary>
        public EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
    }
}

/*
 * Builds and unpacks the frames that carry local traffic over the message broker. Each builder
 * writes a type byte from MessageTypeEnum, then a subtype byte and a fixed little-endian header,
 * then any payload, into a MemoryStream. The raw bytes are then base64-encoded and wrapped as
 * *...#. Most builders return both forms in a DataModel, while UdpDataDeal returns only the
 * wrapped bytes. ParsingMessage undoes the wrapping for exactly one received frame and returns the
 * raw frame bytes.
 */
using KNXnetIPLittleHelper.Common;
using KNXnetIPLittleHelper.Model;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace KNXnetIPLittleHelper.Command
{
    /// <summary>
    /// MQTT报文处理类
    /// </summary> 
    public class CommandHelper
    {
        /// <summary>
        /// 广播通信组装
        /// </summary>
        /// <param name="remoteEP"> 远程设备EP</param>
        /// <param name="sendRemoteReq"> 发送请求类型</param>
        /// <param name="data"> 发送的数据</param>
        /// <returns> MQTT组装报文</returns>
        public DataModel MulticastDataDeal(EndPoint remoteEP, Frame02NetworkPacketEnum sendRemoteReq, byte[] data)
        {
            // Frame layout is type 2, subtype, 4 address bytes, port low then high, payload length
            // low then high, then the payload, giving a 10-byte header. The cast requires an
            // IPEndPoint, and IPAddress.Address throws for IPv6 addresses.
            var ep = (IPEndPoint)remoteEP;
            byte[] ipAddr = BitConverter.GetBytes(ep.Address.Address);
            int port = ep.Port;
            MemoryStream ms = new MemoryStream();
            ms.WriteByte((byte)MessageTypeEnum.NetworkPacket);
            byte[] bytes = new byte[1 + 4 + 2 + 2];
            int i = 0;
            bytes[i++] = (byte)sendRemoteReq;
            bytes[i++] = ipAddr[0];
            bytes[i++] = ipAddr[1];
            bytes[i++] = ipAddr[2];
            bytes[i++] = ipAddr[3];
            // Port 50000 (0xC350) is written as 0x50 then 0xC3.
            bytes[i++] = Convert.ToByte((port & 0xff));
            bytes[i++] = Convert.ToByte((port >> 8) & 0xff);
            // Only the low 16 bits of the length are stored, so for a payload over 65535 bytes the
            // field holds the length modulo 65536 while the whole payload is still appended.
            // Example: a 20-byte payload makes a 30-byte frame, whose base64 form is 40
            // characters, sent as 42 bytes with the markers.
            bytes[i++] = Convert.ToByte((data.Length & 0xff));
            bytes[i++] = Convert.ToByte((data.Length >> 8) & 0xff);
            //内存流写入协议码 2
            //内存流写入命令吗 4：发送远程请求
            //内存流写入ip，port
            ms.Write(bytes, 0, bytes.Length);
            //内存流写入数据长度
            ms.Write(data, 0, data.Length);
            //内存流写入数据

            var recByte = ms.ToArray();

            //转base64加 * # 防止粘包
            var sendByte = Byte2Base642Byte(recByte);

            //返回报文
            return new KNXnetIPLittleHelper.Model.DataModel { Data = recByte, SendData = sendByte };
        }
        /// <summary>
        /// TCP通信组装
        /// </summary>
        /// <param name="socket"> 远程TCP地址</param>
        /// <param name="sendRemoteReq">发送请求类型</param>
        /// <param name="data"> 发送数据</param>
        /// <returns> MQTT组装报文</returns>
        public DataModel TcpDataDeal(Socket socket, Frame02NetworkPacketEnum sendRemoteReq, byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte((byte)MessageTypeEnum.NetworkPacket);
            // Same layout as MulticastDataDeal, except that the socket's handle fills the four
            // address bytes, low byte first, and the port field is always zero, so the frame names
            // a local TCP connection rather than an address.
            int port = 0;
            byte[] bytes = new byte[1 + 4 + 2 + 2];
            int i = 0;
            bytes[i++] = (byte)sendRemoteReq;
            // Handle.ToInt32 throws OverflowException for a handle outside the int range, and
            // Convert.ToUInt32 throws for a negative value.
            bytes[i++] = Convert.ToByte((Convert.ToUInt32(socket.Handle.ToInt32()) & 0xff));
            bytes[i++] = Convert.ToByte((Convert.ToUInt32(socket.Handle.ToInt32()) >> 8 & 0xff));
            bytes[i++] = Convert.ToByte((Convert.ToUInt32(socket.Handle.ToInt32()) >> 16 & 0xff));
            bytes[i++] = Convert.ToByte((Convert.ToUInt32(socket.Handle.ToInt32()) >> 24 & 0xff));
            bytes[i++] = Convert.ToByte((port & 0xff));
            bytes[i++] = Convert.ToByte((port >> 8) & 0xff);
            bytes[i++] = Convert.ToByte((data.Length & 0xff));
            bytes[i++] = Convert.ToByte((data.Length >> 8) & 0xff);
            //内存流写入协议码 2
            //内存流写入命令吗 4：发送远程请求
            //内存流写入ip，port
            ms.Write(bytes, 0, bytes.Length);
            //内存流写入数据长度
            ms.Write(data, 0, data.Length);
            //内存流写入数据

            var recByte = ms.ToArray();

            //转base64加 * # 防止粘包
            var sendByte = Byte2Base642Byte(recByte);

            //返回报文
            return new KNXnetIPLittleHelper.Model.DataModel { Data = recByte, SendData = sendByte };
        }
        /// <summary>
        /// client请求服务
        /// </summary>
        /// <param name="sendRemoteReq">请求类型</param>
        /// <returns>请求MQTT报文</returns>
        public DataModel PingDataDeal(Frame03StateMessageEnum sendRemoteReq)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte((byte)MessageTypeEnum.StatusPacket);
            // Status frame is type 3, the subtype, then six zero bytes, 8 bytes in all; base64
            // makes that 12 characters, and 14 bytes with the markers.
            byte[] bytes = new byte[1 + 6];
            int i = 0;
            bytes[i++] = (byte)sendRemoteReq;
            bytes[i++] = 0;
            bytes[i++] = 0;
            bytes[i++] = 0;
            bytes[i++] = 0;
            bytes[i++] = 0;
            bytes[i++] = 0;
            //内存流写入协议码 3
            //内存流写入命令吗 
            ms.Write(bytes, 0, bytes.Length);

            var recByte = ms.ToArray();

            //转base64加 * # 防止粘包
            var sendByte = Byte2Base642Byte(recByte);

            //返回报文
            return new KNXnetIPLittleHelper.Model.DataModel { Data = recByte, SendData = sendByte };

        }
        /// <summary>
        /// tcp关闭报文组装
        /// </summary>
        /// <param name="socket"> 远程TCP地址</param>
        /// <param name="sendRemoteReq">发送请求类型</param>
        /// <param name="stat"> 设备通讯状态</param>
        /// <returns> MQTT组装报文</returns>
        public DataModel TcpCloseOrConnecteDataDeal(Socket socket, Frame04StatEnum sendRemoteReq, int stat)
        {
            var ms = new MemoryStream();
            ms.WriteByte((byte)MessageTypeEnum.NetworkOptPacket);
            // Channel frame is type 4, the subtype, the socket handle low byte first, then stat as
            // one byte, 7 bytes in all; Convert.ToByte throws OverflowException if stat is outside
            // 0 to 255.
            byte[] bytes = new byte[1 + 5];
            int i = 0;
            bytes[i++] = (byte)sendRemoteReq;
            bytes[i++] = Convert.ToByte((Convert.ToUInt32(socket.Handle.ToInt32()) & 0xff));
            bytes[i++] = Convert.ToByte((Convert.ToUInt32(socket.Handle.ToInt32()) >> 8 & 0xff));
            bytes[i++] = Convert.ToByte((Convert.ToUInt32(socket.Handle.ToInt32()) >> 16 & 0xff));
            bytes[i++] = Convert.ToByte((Convert.ToUInt32(socket.Handle.ToInt32()) >> 24 & 0xff));
            bytes[i++] = Convert.ToByte(stat);
            ms.Write(bytes, 0, bytes.Length);

            var recByte = ms.ToArray();

            //转base64加 * # 防止粘包
            var sendByte = Byte2Base642Byte(recByte);

            //返回报文
            return new KNXnetIPLittleHelper.Model.DataModel { Data = recByte, SendData = sendByte };
        }
        /// <summary>
        /// IP地址传递组装
        /// </summary>
        /// <param name="iPAddress"> 本地IP地址</param>
        /// <param name="sendRemoteReq"> 请求类型</param>
        /// <returns> MQTT组装报文</returns>
        public DataModel IPAddressTransferDataDeal(IPAddress iPAddress, Frame05StatEnum sendRemoteReq)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte((byte)MessageTypeEnum.RemoteConfig);
            byte[] ipAddr = BitConverter.GetBytes(iPAddress.Address);
            // Config frame is type 5, the subtype, an address length fixed at 4 and written low
            // byte first (4, 0), then the address octets in the same order as in
            // MulticastDataDeal, 8 bytes in all. An IPv6 address throws from IPAddress.Address.
            byte[] bytes = new byte[1 + 2 + 4];
            int i = 0;
            bytes[i++] = (byte)sendRemoteReq;
            var ipLeng = 4;
            bytes[i++] = Convert.ToByte((ipLeng & 0xff));
            bytes[i++] = Convert.ToByte((ipLeng >> 8) & 0xff);
            bytes[i++] = ipAddr[0];
            bytes[i++] = ipAddr[1];
            bytes[i++] = ipAddr[2];
            bytes[i++] = ipAddr[3];
            //内存流写入协议码 5
            //内存流写入命令吗 
            //内存流写入ip长度，ip
            ms.Write(bytes, 0, bytes.Length);

            var recByte = ms.ToArray();

            //转base64加 * # 防止粘包
            var sendByte = Byte2Base642Byte(recByte);

            //返回报文
            return new KNXnetIPLittleHelper.Model.DataModel { Data = recByte, SendData = sendByte };
        }

        /// <summary>
        /// Builds the same frame as MulticastDataDeal from an address string and a port, and
        /// returns only the wrapped bytes. IPAddress.Parse throws FormatException for a malformed
        /// string, and IPv6 text parses but then throws on Address.
        /// </summary>
        public byte[] UdpDataDeal(string addr, int port, Frame02NetworkPacketEnum sendRemoteReq, byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte((byte)MessageTypeEnum.NetworkPacket);
            byte[] ipAddr = BitConverter.GetBytes(IPAddress.Parse(addr).Address);
            byte[] bytes = new byte[1 + 4 + 2 + 2];
            int i = 0;
            bytes[i++] = (byte)sendRemoteReq;
            bytes[i++] = ipAddr[0];
            bytes[i++] = ipAddr[1];
            bytes[i++] = ipAddr[2];
            bytes[i++] = ipAddr[3];
            bytes[i++] = Convert.ToByte((port & 0xff));
            bytes[i++] = Convert.ToByte((port >> 8) & 0xff);
            bytes[i++] = Convert.ToByte((data.Length & 0xff));
            bytes[i++] = Convert.ToByte((data.Length >> 8) & 0xff);
            //内存流写入协议码 2
            //内存流写入命令吗 4：发送远程请求
            //内存流写入ip，port
            ms.Write(bytes, 0, bytes.Length);
            //内存流写入数据长度
            ms.Write(data, 0, data.Length);
            //内存流写入数据

            var recByte = ms.ToArray();

            //转base64加 * # 防止粘包
            var sendByte = Byte2Base642Byte(recByte);
            return sendByte;
        }

        /// <summary>
        /// Byte送 转base64 添加*#防止粘包
        /// </summary>
        /// <param name="arr"> 发送报文</param>
        /// <returns>添加*#的报文byte[]</returns>
        private static byte[] Byte2Base642Byte(byte[] arr)
        {
            // Base64 uses only letters, digits, '+', '/' and '=', so '*' and '#' never appear
            // inside the body and can mark where a frame starts and ends. Example: the bytes 2, 4
            // become "AgQ=" and are sent as "*AgQ=#".
            string str = "*" + Convert.ToBase64String(arr) + "#";
            byte[] resByte = Encoding.UTF8.GetBytes(str);
            return resByte;
        }

        /// <summary>
        /// 发送到DataDeal处理前的格式化
        /// </summary>
        /// <param name="data"> 发送报文</param>
        /// <returns>添加*#的报文byte[]</returns>
        public byte[] DataDeal(byte[] data)
        {
            // Wraps bytes that already form a complete frame; it adds no type or header bytes.
            byte[] arr = Byte2Base642Byte(data);
            return arr;
        }

        /// <summary>
        /// 为了解决粘包，抓取字符串操作，*[string]#
        /// 
        /// </summary>
        /// <param name="arr">*[string]#</param>
        /// <returns>byte[]</returns>
        public static byte[] ParsingMessage(byte[] arr)
        {
            try
            {
                // Expects exactly one whole frame, and "*#" gives an empty array. Two frames
                // received together, such as "*AgQ=#*AgQ=#", pass the marker check, but the inner
                // text "AgQ=#*AgQ=" is not valid base64, so the call fails.
                string str = System.Text.Encoding.UTF8.GetString(arr);
                if (str.StartsWith("*") && str.EndsWith("#"))
                {
                    string src = str.Substring(1, str.Length - 2);
                    byte[] resByte = Convert.FromBase64String(src);
                    return resByte;
                }
                else
                {
                    throw new ArgumentException("解析MQ报文个数错误,数据=" + str);
                }
            }
            catch (Exception)
            {
                // Every failure, including the marker check above and invalid base64, leaves as an
                // ArgumentException with this same short message, without the received data or the
                // original exception.
                throw new ArgumentException("解析MQ报文个数错误");
            }
        }

    }
}

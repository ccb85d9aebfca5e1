/*
 * KNXnet/IP server logic over the structs of DataStructure.cs. It answers search and description
 * requests, keeps one tunnelling and one device-management connection, acknowledges their frames,
 * answers M_PropRead through a queue of frames to the client and builds tunnelling requests from
 * cEMI frames. Knxudp and MyKnxudp own the sockets; this class only turns datagrams into answers
 * and tells them where each answer goes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using KNXNetIPDeviceManager.Data;

namespace KNXNetIPDeviceManager
{
    public class KNXnetIP
    {
        #region 定義
        private const ushort SEARCH_REQUEST = 0x0201;
        private const ushort SEARCH_RESPONSE = 0x0202;
        private const ushort DESCRIPTION_REQUEST = 0x0203;
        private const ushort DESCRIPTION_RESPONSE = 0x0204;
        private const ushort CONNECT_REQUEST = 0x0205;
        private const ushort CONNECT_RESPONSE = 0x0206;
        private const ushort CONNECTIONSTATE_REQUEST = 0x0207;
        private const ushort CONNECTIONSTATE_RESPONSE = 0x0208;
        private const ushort DISCONNECT_REQUEST = 0x0209;
        private const ushort DISCONNECT_RESPONSE = 0x020A;
        private const ushort DEVICE_CONFIGURATION_REQUEST = 0x0310;
        private const ushort DEVICE_CONFIGURATION_ACK = 0x0311;
        private const ushort TUNNELLING_REQUEST = 0x0420;
        private const ushort TUNNELLING_ACK = 0x0421;

        private const byte DEVICE_MGMT_CONNECTION = 0x03;
        private const byte TUNNEL_CONNECTION = 0x04;

        private const byte E_NO_ERROR = 0x00;
        private const byte E_CONNECTION_ID = 0x21;
        private const byte E_CONNECTION_TYPE = 0x22;
        private const byte E_NO_MORE_CONNECTIONS = 0x24;

        private const byte M_PropRead_req = 0xFC;
        private const byte M_PropRead_con = 0xFB;
        /// <summary>
        /// cEMI error code of a negative M_PropRead.con: the property does not exist.
        /// </summary>
        private const byte E_VOID_DP = 0x07;

        /// <summary>
        /// Slot 0 holds the tunnelling connection (channel 1), slot 1 the device-management
        /// connection (channel 2); a CommunicationId of 0 marks a free slot.
        /// </summary>
        private const int TunnelSlot = 0;
        private const int MgmSlot = 1;

        /// <summary>
        /// Individual addresses of this server (15.15.255) and of its tunnel (15.15.250).
        /// </summary>
        private static readonly byte[] ServerAddress = { 0xFF, 0xFF };
        private static readonly byte[] TunnelAddress = { 0xFF, 0xFA };
        private static readonly byte[] SerialNumber = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x01 };
        private const string FriendlyName = "KNXnet/IP Little Helper";

        /// <summary>
        /// Properties an M_PropRead may read, by object type, instance-free, and property id:
        /// (objectType &lt;&lt; 8) | pid. Device object: serial number, manufacturer, max APDU length;
        /// cEMI server object: medium type (TP1) and communication mode (data link layer).
        /// </summary>
        private static readonly Dictionary<int, byte[]> Properties = new Dictionary<int, byte[]>
        {
            { (0x0000 << 8) | 11, SerialNumber },
            { (0x0000 << 8) | 12, new byte[] { 0x00, 0x00 } },
            { (0x0000 << 8) | 56, new byte[] { 0x00, 0xFE } },
            { (0x0008 << 8) | 51, new byte[] { 0x00, 0x02 } },
            { (0x0008 << 8) | 52, new byte[] { 0x00 } },
        };

        /// <summary>
        /// 本服务器的地址，写入每个HPAI
        /// </summary>
        public IPEndPoint mServerIEP;
        /// <summary>
        /// 最后收到的数据的发送方
        /// </summary>
        public EndPoint mRemoteIEP;
        /// <summary>
        /// 隧道客户端发来的cEMI帧
        /// </summary>
        public byte[] mDataToRemote;
        /// <summary>
        /// True while a frame handed out by GetDataToClient waits for its acknowledgement.
        /// </summary>
        public bool mDataRepeatFlag = false;

        private ClientInformation[] mClients = new ClientInformation[2];
        private ConcurrentQueue<DataToClient> mDataToClient = new ConcurrentQueue<DataToClient>();
        private int mWaitAckSlot = -1;
        #endregion

        /// <summary>
        /// A SEARCH_REQUEST gets the SEARCH_RESPONSE; anything else null.
        /// </summary>
        public byte[] mScanReqIn(byte[] buf)
        {
            if (!IsHeaderValid(buf, buf.Length) || ServiceType(buf) != SEARCH_REQUEST)
                return null;
            return Describe(SEARCH_RESPONSE, true);
        }

        /// <summary>
        /// Answers one unicast datagram; type tells the caller where the answer goes.
        /// </summary>
        public byte[] mUnicastDataIn(byte[] buf, int len, ref EPType type)
        {
            type = EPType.EP_TYPE_REMOTE;
            if (!IsHeaderValid(buf, len) || ((buf[4] << 8) | buf[5]) != len)
                return null;

            switch (ServiceType(buf))
            {
                case DESCRIPTION_REQUEST:
                    return Describe(DESCRIPTION_RESPONSE, false);
                case CONNECT_REQUEST:
                    return len < 24 ? null : Connect(buf, ref type);
                case CONNECTIONSTATE_REQUEST:
                    return ConnectionState(buf, ref type);
                case DISCONNECT_REQUEST:
                    return Disconnect(buf);
                case TUNNELLING_REQUEST:
                    return TunnelRequest(buf, len, ref type);
                case DEVICE_CONFIGURATION_REQUEST:
                    return ConfigurationRequest(buf, len, ref type);
                case TUNNELLING_ACK:
                case DEVICE_CONFIGURATION_ACK:
                    type = EPType.EP_TYPE_ACK;
                    int slot = Slot(buf[7]);
                    if (slot >= 0 && slot == mWaitAckSlot && buf[8] == mClients[slot].WaitAckTxSeq)
                    {
                        mDataRepeatFlag = false;
                        mWaitAckSlot = -1;
                    }
                    return null;
            }
            return null;
        }

        public IPEndPoint GetTunnelControlEP()
        {
            return mClients[TunnelSlot].nControlEP;
        }

        public IPEndPoint GetTunnelDataEP()
        {
            return mClients[TunnelSlot].nDataEP;
        }

        public IPEndPoint GetMgmControlEP()
        {
            return mClients[MgmSlot].nControlEP;
        }

        public IPEndPoint GetMgmDataEP()
        {
            return mClients[MgmSlot].nDataEP;
        }

        /// <summary>
        /// A TUNNELLING_REQUEST carrying the cEMI frame on the open tunnel; null with no tunnel.
        /// </summary>
        public byte[] BuildTunnelFromcEMI(byte[] cEMI)
        {
            if (mClients[TunnelSlot].CommunicationId == 0)
                return null;
            byte seq = mClients[TunnelSlot].TxSequence++;
            tag_KNXnetIP_TunnelReq req = new tag_KNXnetIP_TunnelReq
            {
                nHeader = Header(TUNNELLING_REQUEST, 10 + cEMI.Length),
                nConnHeader = ConnHeader(mClients[TunnelSlot].CommunicationId, seq, E_NO_ERROR)
            };
            return Concat(StructToByte(req), cEMI);
        }

        /// <summary>
        /// Takes the next frame queued for a client, which then waits for its acknowledgement;
        /// false when none is queued.
        /// </summary>
        public bool GetDataToClient(ref DataToClient pData)
        {
            DataToClient data;
            if (!mDataToClient.TryDequeue(out data))
                return false;
            pData = data;
            mWaitAckSlot = data.nIsTunnel ? TunnelSlot : MgmSlot;
            mClients[mWaitAckSlot].WaitAckTxSeq = data.nTxSeqNo;
            mDataRepeatFlag = true;
            return true;
        }

        /// <summary>
        /// Marshals the bytes at offset into a struct of the type; fields past the end of the
        /// bytes are zero, so a network-operation frame can be read with the longer WebMsgModel.
        /// </summary>
        public static object ByteToStruct(byte[] bytes, int offset, Type type)
        {
            int size = Marshal.SizeOf(type);
            byte[] data = new byte[size];
            Array.Copy(bytes, offset, data, 0, Math.Min(size, bytes.Length - offset));
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(data, 0, ptr, size);
                return Marshal.PtrToStructure(ptr, type);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        private static byte[] StructToByte(object structure)
        {
            int size = Marshal.SizeOf(structure);
            byte[] bytes = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structure, ptr, false);
                Marshal.Copy(ptr, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }

        #region 应答
        private byte[] Describe(ushort service, bool withControlHPAI)
        {
            byte[] name = new byte[30];
            Encoding.ASCII.GetBytes(FriendlyName, 0, FriendlyName.Length, name, 0);
            tag_KNXnetIP_DIB_DEVINFO devInfo = new tag_KNXnetIP_DIB_DEVINFO
            {
                nLength = 54,
                nDescType = 0x01,
                nKnxMedium = 0x02,
                nDevPhysHi = ServerAddress[0],
                nDevPhysLo = ServerAddress[1],
                nDevSerialNo = SerialNumber,
                nDevMultAddrltoh = new byte[] { 224, 0, 23, 12 },
                nDevMACAddrltoh = new byte[6],
                mDevFriendlyName = name
            };
            // Supported service families: core, device management, tunnelling, each version 1.
            byte[] families = { 8, 0x02, 0x02, 0x01, 0x03, 0x01, 0x04, 0x01 };
            byte[] body = Concat(StructToByte(devInfo), families);
            if (withControlHPAI)
                body = Concat(StructToByte(Hpai(mServerIEP)), body);
            return Concat(StructToByte(Header(service, 6 + body.Length)), body);
        }

        private byte[] Connect(byte[] buf, ref EPType type)
        {
            byte connectType = buf[23];
            int slot = connectType == TUNNEL_CONNECTION ? TunnelSlot : connectType == DEVICE_MGMT_CONNECTION ? MgmSlot : -1;
            byte status = slot < 0 ? E_CONNECTION_TYPE : mClients[slot].CommunicationId != 0 ? E_NO_MORE_CONNECTIONS : E_NO_ERROR;
            if (status != E_NO_ERROR)
            {
                // An error response carries only the channel 0 and the status.
                return StructToByte(new tag_KNXnetIP_ConnectionStateResp { nHeader = Header(CONNECT_RESPONSE, 8), ConnectionState = status });
            }

            byte channel = (byte)(slot + 1);
            mClients[slot] = new ClientInformation
            {
                nControlEP = HpaiEndPoint(buf, 6),
                nDataEP = HpaiEndPoint(buf, 14),
                CommunicationId = channel,
                nConnectType = connectType
            };
            if (slot == TunnelSlot)
            {
                type = EPType.EP_TYPE_TUNNEL_CONTROL;
                return StructToByte(new tag_KNXnetIP_ConnectTunnelResp
                {
                    nHeader = Header(CONNECT_RESPONSE, 20),
                    nCommunicationChnId = channel,
                    ConnectionState = E_NO_ERROR,
                    nDataHPAI = Hpai(mServerIEP),
                    nConnectionRespData = new tag_KNXnetIP_CRDB { nLength = 4, nConnectType = TUNNEL_CONNECTION, nTunnelPhysHi = TunnelAddress[0], nTunnelPhysLo = TunnelAddress[1] }
                });
            }
            type = EPType.EP_TYPE_MGM_CONTROL;
            return StructToByte(new tag_KNXnetIP_ConnectMgmResp
            {
                nHeader = Header(CONNECT_RESPONSE, 18),
                nCommunicationChnId = channel,
                ConnectionState = E_NO_ERROR,
                nDataHPAI = Hpai(mServerIEP),
                nConnectionRespData = new tag_KNXnetIP_CRDB_MGM { nLength = 2, nConnectType = DEVICE_MGMT_CONNECTION }
            });
        }

        private byte[] ConnectionState(byte[] buf, ref EPType type)
        {
            int slot = Slot(buf[6]);
            if (slot >= 0)
                type = slot == TunnelSlot ? EPType.EP_TYPE_TUNNEL_CONTROL : EPType.EP_TYPE_MGM_CONTROL;
            return StructToByte(new tag_KNXnetIP_ConnectionStateResp
            {
                nHeader = Header(CONNECTIONSTATE_RESPONSE, 8),
                nCommunicationChnId = buf[6],
                ConnectionState = slot < 0 ? E_CONNECTION_ID : E_NO_ERROR
            });
        }

        private byte[] Disconnect(byte[] buf)
        {
            int slot = Slot(buf[6]);
            if (slot >= 0)
                mClients[slot] = new ClientInformation();
            return StructToByte(new tag_KNXnetIP_DisconnectResp
            {
                nHeader = Header(DISCONNECT_RESPONSE, 8),
                nCommunicationChnId = buf[6],
                nDisconnectState = slot < 0 ? E_CONNECTION_ID : E_NO_ERROR
            });
        }

        /// <summary>
        /// The frame with the expected sequence is acknowledged and its cEMI passed on; a repeat of
        /// the previous one is acknowledged to its sender only; any other is dropped.
        /// </summary>
        private byte[] TunnelRequest(byte[] buf, int len, ref EPType type)
        {
            if (Slot(buf[7]) != TunnelSlot)
                return null;
            byte seq = buf[8];
            byte[] ack = StructToByte(new tag_KNXnetIP_TunnelACK { nHeader = Header(TUNNELLING_ACK, 10), nConnHeader = ConnHeader(buf[7], seq, E_NO_ERROR) });
            if (seq == mClients[TunnelSlot].RxSequence)
            {
                mClients[TunnelSlot].RxSequence++;
                mDataToRemote = new byte[len - 10];
                Array.Copy(buf, 10, mDataToRemote, 0, mDataToRemote.Length);
                type = EPType.EP_TYPE_TUNNEL_DATA;
                return ack;
            }
            return seq == (byte)(mClients[TunnelSlot].RxSequence - 1) ? ack : null;
        }

        /// <summary>
        /// Acknowledges a frame on the device-management connection; an M_PropRead.req queues its
        /// M_PropRead.con for the client.
        /// </summary>
        private byte[] ConfigurationRequest(byte[] buf, int len, ref EPType type)
        {
            if (Slot(buf[7]) != MgmSlot)
                return null;
            byte seq = buf[8];
            type = EPType.EP_TYPE_MGM_DATA;
            byte[] ack = StructToByte(new tag_KNXnetIP_MPropACK { nHeader = Header(DEVICE_CONFIGURATION_ACK, 10), nConnHeader = ConnHeader(buf[7], seq, E_NO_ERROR) });
            if (seq != mClients[MgmSlot].RxSequence)
                return seq == (byte)(mClients[MgmSlot].RxSequence - 1) ? ack : null;
            mClients[MgmSlot].RxSequence++;
            if (len >= 17 && buf[10] == M_PropRead_req)
                QueuePropReadCon((tag_cEMI_MProp)ByteToStruct(buf, 10, typeof(tag_cEMI_MProp)));
            return ack;
        }

        /// <summary>
        /// Reads one element of a single-element property: start index 0 gives the number of
        /// elements, 1 the value. Anything else is answered negatively, with no elements and the
        /// error code.
        /// </summary>
        private void QueuePropReadCon(tag_cEMI_MProp prop)
        {
            int startIndex = ((prop.nStartIndexHi_NoE & 0x0F) << 8) | prop.nStartIndexLo;
            byte[] value;
            bool valid = Properties.TryGetValue((prop.nAddInfo[0] << 16) | (prop.nObjectType << 8) | prop.nPropId, out value)
                && (prop.nStartIndexHi_NoE >> 4) == 1 && startIndex <= 1;
            byte[] data = !valid ? new byte[] { E_VOID_DP } : startIndex == 0 ? new byte[] { 0x00, 0x01 } : value;
            prop.nMessageCode = M_PropRead_con;
            if (!valid)
                prop.nStartIndexHi_NoE &= 0x0F;

            byte seq = mClients[MgmSlot].TxSequence++;
            tag_KNXnetIP_MProp frame = new tag_KNXnetIP_MProp
            {
                nHeader = Header(DEVICE_CONFIGURATION_REQUEST, 17 + data.Length),
                nConnHeader = ConnHeader(mClients[MgmSlot].CommunicationId, seq, E_NO_ERROR),
                ncEMI_MProp = prop
            };
            mDataToClient.Enqueue(new DataToClient { nData = Concat(StructToByte(frame), data), nIEP = mClients[MgmSlot].nDataEP, nTxSeqNo = seq, nIsTunnel = false });
        }
        #endregion

        #region 结构
        private static bool IsHeaderValid(byte[] buf, int len)
        {
            return len >= 10 && buf[0] == 0x06 && buf[1] == 0x10;
        }

        private static ushort ServiceType(byte[] buf)
        {
            return (ushort)((buf[2] << 8) | buf[3]);
        }

        /// <summary>
        /// Slot of an open connection with the channel id, or -1.
        /// </summary>
        private int Slot(byte channel)
        {
            for (int i = 0; i < mClients.Length; i++)
            {
                if (channel != 0 && mClients[i].CommunicationId == channel)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The end point of the HPAI at offset; 0.0.0.0 or port 0 means the sender.
        /// </summary>
        private IPEndPoint HpaiEndPoint(byte[] buf, int offset)
        {
            tag_KNXnetIP_HPAI hpai = (tag_KNXnetIP_HPAI)ByteToStruct(buf, offset, typeof(tag_KNXnetIP_HPAI));
            IPAddress address = new IPAddress(hpai.nIpAddrhtol);
            int port = (hpai.nIpPorthtol[0] << 8) | hpai.nIpPorthtol[1];
            if (port == 0 || address.Equals(IPAddress.Any))
                return (IPEndPoint)mRemoteIEP;
            return new IPEndPoint(address, port);
        }

        private static tag_KNXnetIP_HPAI Hpai(IPEndPoint ep)
        {
            return new tag_KNXnetIP_HPAI
            {
                nLength = 8,
                nProtocolCode = (byte)NetProtocolTypeEnum.UDP,
                nIpAddrhtol = ep.Address.GetAddressBytes(),
                nIpPorthtol = new byte[] { (byte)(ep.Port >> 8), (byte)ep.Port }
            };
        }

        private static tag_KNXnetIP_Header Header(ushort service, int length)
        {
            return new tag_KNXnetIP_Header
            {
                nHeadSize = 0x06,
                nIPVersion = 0x10,
                nServerMain = (byte)(service >> 8),
                nServerSub = (byte)service,
                nFrameSize_H = (byte)(length >> 8),
                nFrameSize_L = (byte)length
            };
        }

        private static tag_KNXnetIP_ConnectionHeader ConnHeader(byte channel, byte seq, byte status)
        {
            return new tag_KNXnetIP_ConnectionHeader { nLength = 4, nCommunicationChnId = channel, nSequenceCounter = seq, nStatus_Reserved = status };
        }

        private static byte[] Concat(byte[] first, byte[] second)
        {
            byte[] all = new byte[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }
        #endregion
    }
}

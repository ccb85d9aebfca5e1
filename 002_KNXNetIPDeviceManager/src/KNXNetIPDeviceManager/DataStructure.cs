/*
 * Defines the byte layouts of KNXnet/IP frames and cEMI messages as structs, plus per-client
 * connection state. Each frame struct starts with the six-byte header, then nests building blocks
 * such as the HPAI endpoint, connection header, CRI/CRD and DIBs in wire order. Fixed-length
 * arrays carry MarshalAs ByValArray sizes, so the marshaller can map the structs to and from raw
 * buffers. Multi-byte numbers are split into high and low bytes, so integers need no byte-order
 * conversion. There are no methods: other code fills and reads these fields.
 */
using System.Data;
using System.Security.Cryptography;
using KNXNetIPDeviceManager.Data;
using System.Net;
using System.Runtime.InteropServices;
using KNXNetIPDeviceManager.PDriver;
using System.Collections.Concurrent;
using uPLibrary.Networking.M2Mqtt;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using EtsParaCreator.Common;
using KNXNetIPDeviceManager.Model;

namespace KNXNetIPDeviceManager
{
    /// <summary>
    /// Holds one client's connection state: control and data endpoints, send and receive sequence
    /// counters, the sequence awaiting acknowledgement, channel id, a disconnect countdown, and the
    /// connection type and layer. The byte counters wrap from 255 to 0 on unchecked increment,
    /// matching the 8-bit KNXnet/IP sequence counter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct ClientInformation
    {
        public IPEndPoint nControlEP;
        public IPEndPoint nDataEP;
        public byte       TxSequence;
        public byte       RxSequence;
        public byte       WaitAckTxSeq;
        public byte       CommunicationId;
        public byte       nDisconnectTimer;
        public byte       nConnectType;
        public byte       nConnectLayer;
    }

    public struct DataToClient
    {
        public byte[]     nData;
        public IPEndPoint nIEP;
        public byte       nTxSeqNo;
        public bool       nIsTunnel;
    }

    public struct tag_DIB_ServiceID
    {
        public  byte      nServiceID;
        public  byte      nServiceVersion;
    }

    /// <summary>
    /// Tunnelling connection response data block: length, connection type, then the individual
    /// address given to the tunnel, high byte first. Four bytes in all.
    /// </summary>
    public struct tag_KNXnetIP_CRDB
    {
        public byte       nLength;         
        public byte       nConnectType;   
        public byte       nTunnelPhysHi;  
        public byte       nTunnelPhysLo;   
    }

    public struct tag_KNXnetIP_CRDB_MGM
    {
        public byte       nLength;        
        public byte       nConnectType;   
    }

    /// <summary>
    /// Connection request information, four bytes: length, connection type, requested KNX layer and
    /// a reserved byte.
    /// </summary>
    public struct tag_KNXnetIP_CRI
    {
        public byte       nLength;      
        public byte       nConnectType; 
        public byte       nKNXLayer;     
        public byte       nReserved;     
    }

    public struct tag_KNXnetIP_ConnectMgmResp
    {
        public tag_KNXnetIP_Header   nHeader;
        public byte        nCommunicationChnId;  //end point of the KNXnet/IP server of the connection
        public byte        ConnectionState;     //Status information indicting the overall connection state
        public tag_KNXnetIP_HPAI     nDataHPAI;
        public tag_KNXnetIP_CRDB_MGM nConnectionRespData;
    }

    public struct tag_KNXnetIP_ConnectReq
    {
        public tag_KNXnetIP_Header   nHeader;
        public tag_KNXnetIP_HPAI     nControlHPAI;
        public tag_KNXnetIP_HPAI     nDataHPAI;
        public tag_KNXnetIP_CRI      nConnectReqInfo;
    }

    public struct tag_KNXnetIP_ConnectTunnelResp
    {
        public tag_KNXnetIP_Header   nHeader;
        public byte                  nCommunicationChnId;  //end point of the KNXnet/IP server of the connection
        public byte                  ConnectionState;     //Status information indicting the overall connection state
        public tag_KNXnetIP_HPAI     nDataHPAI;
        public tag_KNXnetIP_CRDB     nConnectionRespData;
    }

    /// <summary>
    /// Connection state request: channel id, a reserved byte and the client's control endpoint. The
    /// matching response carries only channel id and a status byte after the header.
    /// </summary>
    public struct tag_KNXnetIP_ConnectionStateReq
    {
        public tag_KNXnetIP_Header   nHeader;
        public byte       nCommunicationChnId;
        public byte       nReserved;
        public tag_KNXnetIP_HPAI   nControlHPAI;
    }

    public struct tag_KNXnetIP_ConnectionStateResp
    {
        public tag_KNXnetIP_Header   nHeader;
        public byte       nCommunicationChnId;
        public byte       ConnectionState;
    }

    public struct tag_KNXnetIP_DescReq
    {
        public tag_KNXnetIP_Header   nHeader;
        public tag_KNXnetIP_HPAI     nDiscoveryHPAI;
    }

    /// <summary>
    /// Device information DIB. The fields add up to 54 bytes (1+1+1+1+2+2+6+4+6+30).
    /// </summary>
    public struct tag_KNXnetIP_DIB_DEVINFO
    {
        public byte         nLength;
        public byte         nDescType;
        public byte         nKnxMedium;        // 0x02 for TP1; 0x04 for PL110; 0x20 for TP0; 0x40 for RF
        public byte         nProgramMode;     // bit0: 0 normal mode; 1: programming mode. bit1: 0 not using cEMI bus monitor mode for AdditionalInfo; 1 using cEMI bus monitor mode for AdditionalInfo.
        public byte         nDevPhysHi;
        public byte         nDevPhysLo;
        public byte         nProjId_ProjNo;
        public byte         nProjId_InstallNo;
        /// <summary>
        /// When marshalled, each of these arrays must hold exactly SizeConst elements, or the
        /// marshaller throws.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[]        nDevSerialNo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[]        nDevMultAddrltoh;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[]        nDevMACAddrltoh;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[]        mDevFriendlyName;
    }

    /// <summary>
    /// Supported service families DIB sized for three two-byte entries (8 bytes). The _1 variant
    /// holds four (10 bytes) and is used in search responses, while description responses use this
    /// one.
    /// </summary>
    public struct tag_KNXnetIP_DIB_SUPP_SVC_FAMILIES
    {
        public byte                     nLength;
        public byte                     nDescType;  
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        private tag_DIB_ServiceID[]     nServiceInfo;
    }

    public struct tag_KNXnetIP_DIB_SUPP_SVC_FAMILIES_1
    {
        public byte                     nLength;
        public byte                     nDescType;  
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        private tag_DIB_ServiceID[]     nServiceInfo;
    }

    public struct tag_KNXnetIP_DescResp
    {
        public tag_KNXnetIP_Header                      nHeader;
        public tag_KNXnetIP_DIB_DEVINFO                 nDeviceInfo;
        public tag_KNXnetIP_DIB_SUPP_SVC_FAMILIES       nSupportService;
    }
    public struct tag_KNXnetIP_DisconnectReq
    {
        public  tag_KNXnetIP_Header nHeader;
        public  byte    nCommunicationChnId;
        public  byte    nReserved;
        public  tag_KNXnetIP_HPAI  nControlHPAI;
    }

    public struct tag_KNXnetIP_DisconnectResp
    {
        public tag_KNXnetIP_Header   nHeader;
        public  byte    nCommunicationChnId;
        public  byte    nDisconnectState;
    }

    /// <summary>
    /// Host protocol address information, 8 bytes: length, protocol code, then the IPv4 address and
    /// port, both in network byte order as on the wire.
    /// </summary>
    public struct tag_KNXnetIP_HPAI
    {
        public byte       nLength;
        public byte       nProtocolCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[]       nIpAddrhtol;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[]       nIpPorthtol;
    }

    /// <summary>
    /// KNXnet/IP header: header length, protocol version, two service type bytes, then the total
    /// frame length split high/low. For example, a 26-byte frame has nFrameSize_H 0x00 and
    /// nFrameSize_L 0x1A.
    /// </summary>
    public struct tag_KNXnetIP_Header
    {
        public  byte    nHeadSize;
        public  byte    nIPVersion;
        public  byte    nServerMain;
        public  byte    nServerSub;
        public  byte    nFrameSize_H;
        public  byte    nFrameSize_L;
    }

    public struct tag_KNXnetIP_MPropReq
    {
        public tag_KNXnetIP_Header nHeader;
        public tag_KNXnetIP_ConnectionHeader nConnHeader;
        public tag_cEMI_MProp ncEMI_MProp;
    }

    /// <summary>
    /// Four-byte connection header shared by tunnelling and device management frames: length,
    /// channel id, sequence counter and a status/reserved byte.
    /// </summary>
    public struct tag_KNXnetIP_ConnectionHeader
    {
        public byte nLength;
        public byte nCommunicationChnId;
        public byte nSequenceCounter;
        public byte nStatus_Reserved;
    }

    public struct tag_KNXnetIP_MPropACK
    {
        public tag_KNXnetIP_Header nHeader;
        public tag_KNXnetIP_ConnectionHeader nConnHeader;
    }

    public struct tag_KNXnetIP_MProp
    {
        public tag_KNXnetIP_Header nHeader;
        public tag_KNXnetIP_ConnectionHeader nConnHeader;
        public tag_cEMI_MProp ncEMI_MProp;
    }

    public struct tag_KNXnetIP_SearchReq
    {
        public tag_KNXnetIP_Header   nHeader;
        public tag_KNXnetIP_HPAI     nDiscoveryHPAI;
    }

    public struct tag_KNXnetIP_SearchResp
    {
        public tag_KNXnetIP_Header                  nHeader;
        public tag_KNXnetIP_HPAI                   nControlHPAI;
        public tag_KNXnetIP_DIB_DEVINFO            nDeviceInfo;
        public tag_KNXnetIP_DIB_SUPP_SVC_FAMILIES_1 nSupportService;
    }

    public struct tag_KNXnetIP_TunnelReq
    {
        public tag_KNXnetIP_Header  nHeader;
        public tag_KNXnetIP_ConnectionHeader nConnHeader;
    }

    public struct tag_KNXnetIP_TunnelACK
    {
        public tag_KNXnetIP_Header   nHeader;
        public tag_KNXnetIP_ConnectionHeader nConnHeader;
    }

    /// <summary>
    /// Standard KNX frame fields, one byte each, with nKNXData holding the data after the two APCI
    /// bytes. It has no MarshalAs size, so its length is whatever the filling code gives it.
    /// </summary>
    public struct tag_KNXstdFrameStruct
    {
        public byte       nLength;
        public byte       nMessageCode;
        public byte       nControl;
        public byte       nSourceAddr_H;
        public byte       nSourceAddr_L;
        public byte       nDestAddr_H;
        public byte       nDestAddr_L;
        public byte       nAPDU_LEN;
        public byte       nApci_H;
        public byte       nApci_L;
        public byte[]     nKNXData;
    }

    public struct tag_TelegarmBuffer
    {
        public bool      nTelegranFlag;
        public int       nLength;
        public byte[]    nTelegram;
        public byte[]    nTelegramAppend;
        public EndPoint nIEP;
    }

    #region CEMI
    /*** tunnel ***/
    public enum EPType
    {
        /// <summary>
        /// Explicit values 0 to 5, so a byte can be cast to and from this enum directly.
        /// </summary>
        EP_TYPE_REMOTE             = 0,
        EP_TYPE_TUNNEL_DATA        = 1,
        EP_TYPE_TUNNEL_CONTROL     = 2,
        EP_TYPE_MGM_DATA           = 3,
        EP_TYPE_MGM_CONTROL        = 4,
        EP_TYPE_ACK                = 5,
    }

    /// <summary>
    /// cEMI L_Data layout: message code, two control fields, source and destination addresses high
    /// byte first, data length, then the APCI split across APDUHi and nAPDULo_D6.
    /// </summary>
    public struct tag_cEMILData
    {
        public byte MessageCode;
        public byte ControlByte1;
        public byte ControlByte2;
        public byte SrcAddrHi;
        public byte SrcAddrLo;
        public byte DestAddrHi;
        public byte DestAddrLo;
        public byte DataLen;
        public byte APDUHi;
        public byte nAPDULo_D6;
    }

    /*  mgmt  */
    public struct tag_cEMI_MProp
    {
        public byte nMessageCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=1)]
        public byte[] nAddInfo;  //byte[0]:nAddInfoLen/nPEI_Type; byte[1]:msg[0];
        public byte nObjectType;
        public byte nObjectInsNum;
        public byte nPropId;
        /// <summary>
        /// In cEMI property services, this byte carries the number of elements in its high four
        /// bits and the top four bits of the 12-bit start index in its low four. For example, 1
        /// element from index 1 gives 0x10 here and nStartIndexLo 0x01.
        /// </summary>
        public byte nStartIndexHi_NoE;
        public byte nStartIndexLo;

    }

    /// <summary>
    /// Property service fields as found inside an L_Data frame. The two control bytes are private,
    /// so code reading the struct sees only the addresses, NPDU length, APCI, two-byte object type
    /// and the same NoE/start index pair as tag_cEMI_MProp.
    /// </summary>
    public struct tag_cEMI_ServiceInfo_MProp
    {
        private byte nControl;  //need to skip whatever the value is
        private byte nControlEx;
        public byte nSourceAddr_H;
        public byte nSourceAddr_L;
        public byte nDestAddr_H;
        public byte nDestAddr_L;
        public byte nNPDULength;
        public byte nApci_H;
        public byte nApci_L;
        public byte nObjectTypeHi;
        public byte nObjectTypeLo;
        public byte nObjectInsNum;
        public byte nPropId;
        public byte nStartIndexHi_NoE;
        public byte nStartIndexLo;
    }
    #endregion
}

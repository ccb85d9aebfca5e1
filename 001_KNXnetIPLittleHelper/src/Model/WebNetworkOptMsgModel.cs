/*
 * Marshalable layout of a channel frame body: one byte, an inline 4-byte array and one flag byte,
 * the six bytes TcpCloseOrConnecteDataDeal writes after the type byte.
 */
using System.Runtime.InteropServices;

namespace KNXnetIPLittleHelper.Model
{
    public struct WebNetworkOptMsgModel
    {
        public byte nProtocolCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] nIpAddrhtol; // 绑定的IP地址
        public byte conectFlag;
    }
}

/*
 * Fixed layout of a network packet header as a marshalable struct: one byte plus inline arrays of
 * 4, 2 and 2 bytes, the same nine bytes MulticastDataDeal writes after the type byte.
 */
using System.Runtime.InteropServices;

namespace KNXnetIPLittleHelper.Model
{
    public struct WebMsgModel
    {
        public byte nProtocolCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] nIpAddrhtol; // 绑定的IP地址
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] nIpPorthtol; //端口
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] nLength;
    }
}

/*
 * Declares two empty classes, ipbasestruct and knxipstruct, with no members.
 */
using System.Net.Sockets;

namespace KNXNetIPDeviceManager
{
    /*
    ipbasestruct -- KNXNet/IP协议
    knxipstruct -- KNX协议
    */
    class ipbasestruct
    {

    }

    class knxipstruct
    {

    }
}

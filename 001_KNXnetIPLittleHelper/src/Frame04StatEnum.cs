/*
 * Subtype byte of NetworkOptPacket frames; it reuses the numbers of Frame02NetworkPacketEnum,
 * including the gap at 3.
 */
namespace KNXnetIPLittleHelper
{
    /// <summary>
    /// 通信通道开启和关闭报文
    /// </summary>
    public enum Frame04StatEnum
    {
        SendLocalReq = 1,   //本地发送
        RevLocalReq = 2,    //本地监听
        SendRemoteReq = 4,  //远程发送
        RevRemoteInd = 5,   //远程监听
    }
}

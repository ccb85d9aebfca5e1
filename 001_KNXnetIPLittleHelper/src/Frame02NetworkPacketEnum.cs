/*
 * Subtype byte written right after the NetworkPacket type byte; the numbering skips 3.
 */
namespace KNXnetIPLittleHelper
{
    /// <summary>
    /// 网络数据包类型
    /// </summary>
    public enum Frame02NetworkPacketEnum
    {
        SendLocalReq = 1,   //本地发送
        RevLocalReq = 2,    //本地监听
        SendRemoteReq = 4,  //远程发送
        RevRemoteInd = 5,   //远程监听
    }
}

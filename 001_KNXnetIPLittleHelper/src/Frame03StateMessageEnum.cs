/*
 * Subtype byte of StatusPacket frames, the one PingDataDeal writes.
 */
namespace KNXnetIPLittleHelper
{
    /// <summary>
    /// 远程客户端状态监测请求
    /// </summary>
    public enum Frame03StateMessageEnum
    {
        Req = 1,    //客户端请求服务
        Ind = 2,    //远程状态报告
        Response = 3,   //响应本地客户端的请求服务
    }
}

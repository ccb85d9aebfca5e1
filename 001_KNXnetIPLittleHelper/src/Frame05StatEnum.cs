/*
 * Subtype byte of RemoteConfig frames, as written by IPAddressTransferDataDeal.
 */
namespace KNXnetIPLittleHelper
{
    /// <summary>
    /// 发送本地IP到KNX远程节点
    /// </summary>
    public enum Frame05StatEnum
    {
        Req = 1,    //发送本地IP地址到远程设备
        Ind = 2,    //设置远程IP地址报文
        Resp = 3,   //返回IP地址报文
    }
}

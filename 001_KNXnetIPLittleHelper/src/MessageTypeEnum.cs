/*
 * First byte of every frame, cast to byte by each CommandHelper builder; the numbering starts at
 * 2.
 */
namespace KNXnetIPLittleHelper
{
    /// <summary>
    /// MQTT报文头类型
    /// </summary>
    public enum MessageTypeEnum
    {
        NetworkPacket = 2,   //网络数据包
        StatusPacket = 3,    //服务状态情况
        NetworkOptPacket = 4,   //通信通道处理
        RemoteConfig = 5,   //设备SET IPAddr
    }
}

/*
 * Connection states 0 to 3, each with a Description attribute giving its display text.
 */
using System.ComponentModel;

namespace KNXNetIPDeviceManager.Data
{
    public enum ConnectStateEnum
    {
        [Description("已断开")]
        DisConnected = 0,
        [Description("已连接")]
        Connected = 1,
        [Description("连接中")]
        Connecting = 2,
        [Description("未连接")]
        NoConnecte = 3
    }
}

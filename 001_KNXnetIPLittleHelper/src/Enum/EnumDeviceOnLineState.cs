/*
 * Online state codes that match the online integer in device records.
 */
using System;

namespace KNXnetIPLittleHelper.Enum
{
    /// <summary>
    /// 设备在线状态
    /// </summary>
    public enum EnumDeviceOnLineState
    {
        OffLine = 0,
        OnLine = 1
    }
}

using System;

namespace KNXnetIPLittleHelper.Enum
{
    /// <summary>
    /// tunnel 开关状态
    /// </summary>
    public enum EnumRemoteSwitchState
    {
        /// <summary>
        /// 关闭
        /// </summary>
        Off = 1,
        /// <summary>
        /// 开启
        /// </summary>
        On = 0
    }

}

/*
 * Binding state codes, numbered like the bindStatus integer in device list records.
 */
using System.ComponentModel;

namespace KNXnetIPLittleHelper.Enum
{
    
    /// <summary>
    /// 绑定状态
    /// 0：已解绑 1：绑定中
    /// </summary>
    public enum EnumBindStatus
    {
        [Description("已解绑")]
        UnBinded = 0,
        [Description("绑定中")]
        Binding = 1
    }
}

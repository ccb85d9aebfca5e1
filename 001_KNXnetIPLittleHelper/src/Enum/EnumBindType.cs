/*
 * Binding type codes, numbered like the bindType integer in device list records.
 */
using System.ComponentModel;

namespace KNXnetIPLittleHelper.Enum
{
    /// <summary>
    /// 绑定类型
    /// 0：直接授权 1：授权码授权
    /// </summary>
    public enum EnumBindType
    {
        [Description("直接授权")]
        BindType0 = 0,
        [Description("授权码添加")]
        BindType1 = 1
    }
}

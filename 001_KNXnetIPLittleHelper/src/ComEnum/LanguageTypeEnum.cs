/*
 * Languages the interface offers. The values are 0 and 2, and the Description texts match the
 * names that LanguageTypeEnumConverter maps.
 */
using System.ComponentModel;

namespace KNXnetIPLittleHelper.ComEnum
{
    public enum LanguageTypeEnum
    {
        /// <summary>
        /// 简体中文 
        /// </summary>
        [Description("简体中文")]
        ZH_CN = 0,
        /// <summary>
        /// 英语
        /// </summary>
        [Description("English")]
        EN_US = 2
    }

}

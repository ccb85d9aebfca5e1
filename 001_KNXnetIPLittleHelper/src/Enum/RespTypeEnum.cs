using System;
using System.ComponentModel;


namespace KNXnetIPLittleHelper.Enum
{
    /// <summary>
    /// 状态码
    /// </summary>
    public enum RespTypeEnum
    {
        /// <summary>
        /// 未知错误
        /// </summary>
        [Description("messageAbnormalServer")]
        Error_None=0,
        /// <summary>
        /// 请求响应 成功
        /// </summary>
        [Description("request is success")]
        Resp200 = 200,
        /// <summary>
        /// 参数错误
        /// </summary>
        [Description("messageResp400")]
        Resp400 = 400,
        /// <summary>
        /// 未授权
        /// </summary>
        [Description("messageResp401")]
        Resp401 = 401,
        /// <summary>
        /// 未鉴权
        /// </summary>
        [Description("messageResp403")]
        Resp403 = 403,
        /// <summary>
        /// 未找到该资源
        /// </summary>
        [Description("messageResp404")]
        Resp404 = 404,
        /// <summary>
        /// 请求过快
        /// </summary>
        [Description("messageResp429")]
        Resp429 = 429,
        /// <summary>
        /// 内部错误
        /// </summary>
        [Description("messageResp500")]
        Resp500 = 500,
        /// <summary>
        /// 异常或者系统繁忙
        /// </summary>
        [Description("messageResp503")]
        Resp503 = 503,
        /// <summary>
        /// 无poc数据
        /// </summary>
        [Description("messageResp3001")]
        Resp3001 = 3001,
        /// <summary>
        /// 注册时无法获取用户权限
        /// </summary>
        [Description("messageResp1001002012")]
        Resp1001002012 = 1001002012,
        /// <summary>
        /// 账号复用中
        /// </summary>
        [Description("messageResp1001002015")]
        Resp1001002015 = 1001002015,
        /// <summary>
        /// 当前登录出现异地登录
        /// </summary>
        [Description("messageRespN5001")]
        RespN5001 = -5001,
        /// <summary>
        /// 如被其他服务器踢下线
        /// </summary>
        [Description("messageRespN1000000400")]
        RespN1000000400 = -1000000400,
        /// <summary>
        /// 登录密码错误
        /// </summary>
        [Description("messageResp1012001001")]
        Resp1012001001 = 1012001001,
        /// <summary>
        /// 登录账号不存在
        /// </summary>
        [Description("messageResp1012001002")]
        Resp1012001002 = 1012001002,
        /// <summary>
        /// 验证码错误
        /// </summary>
        [Description("messageResp1011002006")]
        Resp1011002006 = 1011002006,
        /// <summary>
        /// 之前的验证码已失效
        /// </summary>
        [Description("messageResp1011003001")]
        Resp1011003001 = 1011003001,
        /// <summary>
        /// 已发出验证码
        /// </summary>
        [Description("messageResp1011001001")]
        Resp1011001001 = 1011001001,
    }
}

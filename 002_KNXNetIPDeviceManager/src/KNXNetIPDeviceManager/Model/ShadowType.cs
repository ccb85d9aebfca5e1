namespace KNXNetIPDeviceManager.Model
{
    public class ShadowType
    {
        /// <summary>
        /// 功能命令
        /// </summary>
        public const string SHADOW_FUNCTION = "SHADOW_FUNCTION";
        /// <summary>
        /// 数据命令
        /// </summary>
        public const string SHADOW_UPDATE_INFO = "SHADOW_UPDATE_INFO";
        /// <summary>
        /// 透传
        /// </summary>
        public const string SHADOW_PASS_THROUGH = "SHADOW_PASS_THROUGH";
    }
}

using System;

namespace KNXNetIPDeviceManager.Model
{
    public struct ServerConfig
    {
        /// <summary>
        /// 服务URL
        /// </summary>
        public String serverUrl { get; set; }

        /// <summary>
        /// 服务端口
        /// </summary>
        public String serverPort { get; set; }

        /// <summary>
        /// 服务登录用户名
        /// </summary>
        public String user { get; set; }

        /// <summary>
        /// 服务登录密码
        /// </summary>
        public String password { get; set; }

        /// <summary>
        /// 加密开关
        /// </summary>
        public bool tlsEnable { get; set; }

        /// <summary>
        /// 主题生成路径
        /// </summary>
        public String path { get; set; }

        /// <summary>
        /// 中台网址
        /// </summary>
        public String manageUrl { get; set; }

        /// <summary>
        /// ssl字符串
        /// </summary>
        public String sslString { get; set; }

        /// <summary>
        /// 证书文件名
        /// </summary>
        public String cafileName { get; set; }

        /// <summary>
        /// 证书MD5串
        /// </summary>
        public String cafileMd5 { get; set; }

        /// <summary>
        /// 证书文路径
        /// </summary>
        public String cafilePath { get; set; }

        public override string ToString()
        {
            return string.Format("serverUrl={0},serverPort={1},user={2},password={3},tlsEnable={4},path={5},manageUrl={6}",
                serverUrl, serverPort, user, password, tlsEnable, path, manageUrl);
        }
    }
}

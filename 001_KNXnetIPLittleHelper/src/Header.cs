/*
 * The static state the windows share: data file paths under the user's application data, the
 * language, the sign-in defaults and session, the signed-in user's ids and the cloud address.
 */
using System;
using System.Configuration;
using System.IO;
using KNXnetIPLittleHelper.ComEnum;

namespace KNXnetIPLittleHelper
{
    public static class Header
    {
        /// <summary>
        /// 数据目录
        /// </summary>
        public static string FileBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "KNXnetIPLittleHelper");
        /// <summary>
        /// 证书缓存目录
        /// </summary>
        public static string FileSslBasePath = Path.Combine(FileBasePath, "ssl");
        /// <summary>
        /// 语言文件
        /// </summary>
        public static string FileLanguagePath = Path.Combine(FileBasePath, "language.txt");
        /// <summary>
        /// 记住的账号文件
        /// </summary>
        public static string FileSthsavePath = Path.Combine(FileBasePath, "account.txt");

        public static LanguageTypeEnum LanguageType = LanguageTypeEnum.ZH_CN;

        public static string DefaultCompany = string.Empty;
        public static string DefaultAccout = string.Empty;
        public static string DefaultPwd = string.Empty;

        /// <summary>
        /// 云服务地址
        /// </summary>
        public static string ServerUrl = ConfigurationManager.AppSettings["ServerUrl"];
        public static string Url_relative_loginByAccount = "/user/loginByAccount";

        /// <summary>
        /// 登录后的Session
        /// </summary>
        public static string cookie;
        public static int userId;
        public static string engineerId;
        public static int CompanyId;
        public static string UserName;
        public static string CompanyName;

        /// <summary>
        /// 只转发本机发出的UDP数据
        /// </summary>
        public static bool OnlyLocalUdpData2MQ = true;
    }
}

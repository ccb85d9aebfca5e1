/*
 * The server configuration the connection starts from, read from ServerConfig.json beside the
 * program; the password is kept there encrypted with de_encrypt.
 */
using System;
using System.IO;
using EtsParaCreator.Common;
using KNXNetIPDeviceManager.Model;
using Newtonsoft.Json;

namespace KNXNetIPDeviceManager
{
    public class User_CONFIG
    {
        /// <summary>
        /// 服务器配置
        /// </summary>
        public ServerConfig mServerConfig;

        /// <summary>
        /// 配置文件路径
        /// </summary>
        public string mConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerConfig.json");

        /// <summary>
        /// Reads the configuration file into mServerConfig; false when it can't be read.
        /// </summary>
        public bool Json_ReadConfig()
        {
            try
            {
                mServerConfig = JsonConvert.DeserializeObject<ServerConfig>(File.ReadAllText(mConfigPath));
                mServerConfig.password = new de_encrypt().Decrypt(mServerConfig.password ?? string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual("读取配置文件失败:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// False when the server address or port is missing.
        /// </summary>
        public bool serverReadConfig()
        {
            return !string.IsNullOrEmpty(mServerConfig.serverUrl) && !string.IsNullOrEmpty(mServerConfig.serverPort);
        }
    }
}

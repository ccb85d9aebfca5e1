/*
 * Makes the message-queue client for a device from the server configuration.
 */
using System;
using KNXNetIPDeviceManager.Model;

namespace KNXNetIPDeviceManager
{
    /// <summary>
    /// MQ错误码
    /// </summary>
    public enum ErrorCodeMQ
    {
        Connect_Error = 0x0001,
        URI_Error = 0x0002
    }

    public static class MqFactory
    {
        /// <summary>
        /// The MQTT client for the device; its ErrorCode is URI_Error when the configured host or
        /// port can't be used, Connect_Error when the broker can't be reached.
        /// </summary>
        public static MqBase CreatInstance(string deviceUid, ServerConfig serverConfig)
        {
            MqBase mq = new MqttMQ(deviceUid, serverConfig);
            int port;
            if (Uri.CheckHostName(serverConfig.serverUrl) == UriHostNameType.Unknown
                || !int.TryParse(serverConfig.serverPort, out port) || port < 1 || port > 65535)
            {
                mq.ErrorCode = (int)ErrorCodeMQ.URI_Error;
            }
            return mq;
        }
    }
}

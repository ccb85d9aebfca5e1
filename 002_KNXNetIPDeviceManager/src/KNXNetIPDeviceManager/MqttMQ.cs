/*
 * Links one device to an MQTT broker through the M2Mqtt client. The constructor connects,
 * optionally over TLS 1.2 with a CA certificate, using the client id iot/et/ips/pc/ plus the
 * device uid, and subscribes to that same topic at QoS 1. Received payloads are counted and passed
 * to ReceiveConsumer. Outgoing data is published to iot/et/ips/device/ plus the uid, either as raw
 * bytes or as altered Base64 text. ErrorCode is 0 after a successful connect, 1 after a failure
 * and 0xFFFF after Dispose.
 */
using KNXNetIPDeviceManager.Model;
using System;
using System.Text;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.Windows.Forms;
namespace KNXNetIPDeviceManager
{
    public class MqttMQ : MqBase
    {
        private string username;
        private string password;
        private static readonly object mqSendLockObj = new object();
        private MqttClient client;
      
        public double mTestStamp;
        public int mTxCount;
        public int mRxCount;
        private string nRepeatData;

        /// <summary>
        /// Counts every received message and hands the raw payload bytes to ReceiveConsumer; the
        /// decoded text is only written to the console.
        /// </summary>
        private void client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            MqttClient cs = sender as MqttClient;
            string Data = "Topic:" + e.Topic + "   Message:" + Encoding.Default.GetString(e.Message);
            string sRecv = Encoding.UTF8.GetString(e.Message);
            Console.WriteLine(sRecv);
            mRxCount++;
            ReceiveConsumer(e.Message);
        }






        /// <summary>
        /// Accepts the broker certificate only when there are no SSL policy errors. The chain
        /// status text gathered here does not affect the result.
        /// </summary>
        private static bool cafileValidCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            string s = "X509 链状态:";
            foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus item in chain.ChainStatus)
            {
                s += item.StatusInformation + "\n";
            }

            s = s + "SSL策略问题：" + ((int)sslPolicyErrors).ToString();

            bool isTrue = false;
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                isTrue = true;

            return isTrue;   //是否通过X509认证
        }

        /// <summary>
        /// Any failure, such as a non-numeric port for Int32.Parse, an unreadable CA file or a
        /// refused connection, is logged and sets ErrorCode to 1. In that case client may be null
        /// or unconnected.
        /// </summary>
        public MqttMQ(string pDevUid, ServerConfig pServerConfig)
        {
            mTxCount = 0;
            mRxCount = 0;

            mDeviceUid = pDevUid;
            username = pServerConfig.user;
            password = pServerConfig.password;
            try
            {
                
                if (pServerConfig.tlsEnable == true)
                {
                    System.Security.Cryptography.X509Certificates.X509Certificate cert = new System.Security.Cryptography.X509Certificates.X509Certificate(pServerConfig.cafilePath);
                    client = new MqttClient(pServerConfig.serverUrl, Int32.Parse(pServerConfig.serverPort), true, cert, null, MqttSslProtocols.TLSv1_2, cafileValidCallback);
                }
                else
                {
                    client = new MqttClient(pServerConfig.serverUrl, Int32.Parse(pServerConfig.serverPort), false, null, null, MqttSslProtocols.None);
                }
                client.MqttMsgPublishReceived += client_MqttMsgPublishReceived;

                string s = "iot/et/ips/pc/" + mDeviceUid;
                client.Connect(s, username, password);

                client.Subscribe(new string[] { "iot/et/ips/pc/" + mDeviceUid }, new byte[] { uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });
                ErrorCode = 0;
            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual("mq连接异常" + ex.Message + ex.ToString());
                Console.WriteLine(ex.Message);
                ErrorCode = 0x0001;
            }
        }


        public override void Init()
        {
        }


        /// <summary>
        /// Publishes the bytes unchanged at QoS 1 without retain. Null data, a missing client or a
        /// disconnected client drop the call silently. The static lock serializes publishes across
        /// all instances.
        /// </summary>
        public override void SendBytesData(byte[] pData)
        {
            lock (mqSendLockObj)
            {
                if (pData == null)
                    return;

                if (client == null)
                    return;

                if (client.IsConnected == false)
                    return;
                byte[] buf = (byte[])pData;
                client.Publish("iot/et/ips/device/" + mDeviceUid, buf, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                mTxCount++;
                
            }
        }

        /// <summary>
        /// Publishes Base64 text with each '=' pad replaced by '?'. For example, the single byte
        /// 0x01 becomes "AQ==" and is sent as "AQ??". The text is also kept in nRepeatData.
        /// </summary>
        public override void SendBytesDataToDevice(byte[] pData)
        {
            if (pData == null)
                return;

            if (client == null)
                return;

            if (client.IsConnected == false)
                return;
            	
            string pStr = Convert.ToBase64String(pData);
            pStr = pStr.Replace('=', '?');
            nRepeatData = pStr;
		    byte[] buffer=Encoding.UTF8.GetBytes(pStr);
            lock (mqSendLockObj)
            {
                client.Publish("iot/et/ips/device/" + mDeviceUid, buffer, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                mTxCount++;
            }
        }

        /// <summary>
        /// Disconnects and clears client only when it is connected. Errors are swallowed, and
        /// ErrorCode always ends at 0xFFFF.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (client != null)
                {
                    if (client.IsConnected == true)
                    {
                        client.Disconnect();
                        client = null;
                    }

                }

            }
            catch (Exception E)
            {
            }
            finally
            {
                ErrorCode = 0xFFFF;
            }
        }
    }
}

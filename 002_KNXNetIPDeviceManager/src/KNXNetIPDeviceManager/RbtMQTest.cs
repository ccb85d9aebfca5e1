/*
 * Connects one device to a RabbitMQ broker on port 5671 and exchanges data through the durable
 * direct exchange EtsBridge. The constructor opens the connection; Init must run next to create
 * the send and receive channels, the receive queue and its consumer. Data for the device is
 * published with routing key knx.ip2.tx. plus the uid. Messages routed with knx.ip2.rx. plus the
 * uid arrive through OnQueuesDataIn. ErrorCode is 0 after a successful connect, 1 after a failure
 * and 0xFFFF after Dispose.
 */
using KNXNetIPDeviceManager.Model;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace KNXNetIPDeviceManager
{
    public class RbtMQTest
    {
        public int ErrorCode = 0xFFFF;

        private ConnectionFactory mFactory;   //工厂连接
        IConnection mConn = null;             //完成会话连接
        IModel mSendChannel;
        IModel mRecvChannel;
        string mExChangeName = "EtsBridge";
        IBasicProperties mProps;
        private IModel mMQChannel;
        string mSendRoutingKey;
        string mRecvRoutingKey;
        public string mDeviceUid;
        public double mTestStamp;
        public int mTxCount;
        public int mRxCount;
        private string nRepeatData;
        public event Func<byte[], int> OnQueuesDataIn;
        

        /// <summary>
        /// On a failed connection it shows a message box, sets ErrorCode to 1 and returns before
        /// the routing keys and mDeviceUid are set. Init needs mConn, so it requires a successful
        /// constructor.
        /// </summary>
        public RbtMQTest(string pDevUid, ServerConfig pServerConfig)
        {
            mFactory = new ConnectionFactory();
            mFactory.UserName = pServerConfig.user;
            mFactory.Password = pServerConfig.password;
            mFactory.VirtualHost = pServerConfig.path;
            mFactory.HostName = pServerConfig.serverUrl;
            mFactory.Port = 5671;
            
            try
            {
                mConn = mFactory.CreateConnection();
                ErrorCode = 0;
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                ErrorCode = 0x0001;
                return;
            }
            mTxCount = 0;
            mRxCount = 0;
            mSendRoutingKey = "knx.ip2.tx." + pDevUid;
            mRecvRoutingKey = "knx.ip2.rx." + pDevUid;
            LogWrite.Add_log_mqtt(String.Format("pServerConfig={0},mSendRoutingKey={1},mRecvRoutingKey={2}", pServerConfig, mSendRoutingKey, mRecvRoutingKey));
            mDeviceUid = pDevUid;

        }

        /// <summary>
        /// The receive queue is named after the receive routing key, is durable, and drops messages
        /// older than 10000 ms. It is bound to the exchange with that same key, and messages are
        /// auto-acknowledged on delivery. Both channels declare the exchange with identical
        /// settings, so whichever runs first creates it.
        /// </summary>
        public void Init()
        {
            //创建send channel, exchange
            mSendChannel = mConn.CreateModel();

            Dictionary<string, object> arg_ttl = new Dictionary<string, object>();
            arg_ttl.Add("x-message-ttl", 10000);

            mSendChannel.ExchangeDeclare(mExChangeName, "direct", true, false, null);
            mProps = mSendChannel.CreateBasicProperties();
            // Delivery mode 1 marks messages non-persistent. These properties are used only by
            // SendStringDataToDevice.
            mProps.DeliveryMode = 1;

            //创建 recv channel, exchange, queues
            mRecvChannel = mConn.CreateModel();

            mRecvChannel.QueueDeclare(mRecvRoutingKey, true, false, false, arg_ttl);
            mRecvChannel.ExchangeDeclare(mExChangeName, "direct", true, false, null);
            mRecvChannel.QueueBind(mRecvRoutingKey, mExChangeName, mRecvRoutingKey, null);


            //EventingBasicConsumer 时间基础消费者
            EventingBasicConsumer receiveConsumer = new EventingBasicConsumer(mRecvChannel);
            receiveConsumer.Received += mReceiveConsumer_Received;
            mRecvChannel.BasicConsume(mRecvRoutingKey, true, receiveConsumer);   //消息消费者 不需要自动回答 
        }

        private void mSendChannel_BasicNacks(object sender, BasicNackEventArgs e)
        {

        }

        /// <summary>
        /// Without a subscriber the delivery is still auto-acknowledged, so it is dropped and not
        /// counted.
        /// </summary>
        private void mReceiveConsumer_Received(object sender, BasicDeliverEventArgs e)
        {
            if (OnQueuesDataIn != null)
            {
                mRxCount++;
                OnQueuesDataIn(e.Body);
            }
        }


        /// <summary>
        /// mTestStamp holds the send time in milliseconds (DateTime ticks divided by 10000), taken
        /// after the publish.
        /// </summary>
        public void SendTestCommand()
        {
            byte[] pData = new byte[4] { 0x03, 224, 0, 1 };
            SendBytesDataToDevice(pData);

            TimeSpan ts = new TimeSpan(System.DateTime.Now.Ticks);
            mTestStamp = ts.TotalMilliseconds;
        }


        /// <summary>
        /// Uses the same Base64 text with '=' turned into '?' as MqttMQ, publishes without
        /// properties, and keeps the text for SendRepeatData. It requires Init to have created
        /// mSendChannel.
        /// </summary>
        public void SendBytesDataToDevice(byte[] pData)
        {
            if (pData == null)
                return;

            if (mSendChannel.IsClosed == true)
                return;

            string pStr = Convert.ToBase64String(pData);
            pStr = pStr.Replace('=', '?');
            nRepeatData = pStr;
            byte[] buffer = Encoding.UTF8.GetBytes(pStr);
            mSendChannel.BasicPublish(mExChangeName, mSendRoutingKey, null, buffer);
            mTxCount++;


        }

        /// <summary>
        /// Republishes the last text from SendBytesDataToDevice without changing mTxCount. It does
        /// nothing before the first send.
        /// </summary>
        public void SendRepeatData()
        {
            if (nRepeatData == null)
                return;

            byte[] buffer = Encoding.UTF8.GetBytes(nRepeatData);
            mSendChannel.BasicPublish(mExChangeName, mSendRoutingKey, null, buffer);
        }


        /// <summary>
        /// Sends the string as plain UTF-8 without Base64, using the non-persistent properties.
        /// Returns false only when no connection or send channel exists.
        /// </summary>
        public bool SendStringDataToDevice(string pBuffer)
        {
            if (mConn == null)
                return false;

            if (mSendChannel == null)
                return false;

            byte[] buffer = Encoding.UTF8.GetBytes(pBuffer);
            mSendChannel.BasicPublish(mExChangeName, mSendRoutingKey, mProps, buffer);
            return true;

        }

        /// <summary>
        /// Closes the connection only when it is open. Errors are swallowed, and ErrorCode always
        /// ends at 0xFFFF.
        /// </summary>
        public void Dispose()
        {
            try
            {

                if (mConn != null)
                {
                    if (mConn.IsOpen == true)
                    {
                        mConn.Close();
                        mFactory = null;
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

/*
 * The device channels against real brokers on 127.0.0.1: MqttMQ as MqFactory makes it, against
 * mosquitto on 1883, and RbtMQTest against rabbitmq-server on 5671.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using KNXNetIPDeviceManager;
using KNXNetIPDeviceManager.Model;
using RabbitMQ.Client;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using Xunit;

namespace KNXnetIPLittleHelper.Tests
{
    public class MqTests
    {
        /// <summary>
        /// The port is a string, as ServerConfig holds it, so a test can pass a value that is not a
        /// number.
        /// </summary>
        public static ServerConfig Broker(string port = "1883")
        {
            return new ServerConfig { serverUrl = "127.0.0.1", serverPort = port, user = "", password = "", path = "/" };
        }

        /// <summary>
        /// Plays the device: a client on the same broker that collects what reaches the topic.
        /// </summary>
        public static MqttClient Device(string topic, BlockingCollection<byte[]> received)
        {
            // A plain MQTT connection to 1883, without TLS.
            MqttClient device = new MqttClient("127.0.0.1", 1883, false, null, null, MqttSslProtocols.None);
            // The handler is attached before Subscribe, so it is in place before the subscription
            // starts.
            device.MqttMsgPublishReceived += (s, e) => received.Add(e.Message);
            device.Connect(Guid.NewGuid().ToString(), null, null);
            device.Subscribe(new[] { topic }, new[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });
            return device;
        }

        /// <summary>
        /// Waits up to 5 s for the next message and fails the test if none arrives.
        /// </summary>
        private static byte[] Take(BlockingCollection<byte[]> received)
        {
            byte[] data;
            Assert.True(received.TryTake(out data, 5000));
            return data;
        }

        [Fact]
        public void MqttMQ_from_the_factory_carries_data_both_ways()
        {
            // A fresh uid gives each run its own topics on the shared broker.
            string uid = Guid.NewGuid().ToString("N");
            BlockingCollection<byte[]> atDevice = new BlockingCollection<byte[]>();
            BlockingCollection<byte[]> atPc = new BlockingCollection<byte[]>();
            // SendBytesData and SendBytesDataToDevice publish to iot/et/ips/device/uid, and the
            // factory's channel receives on iot/et/ips/pc/uid.
            MqttClient device = Device("iot/et/ips/device/" + uid, atDevice);
            MqBase mq = MqFactory.CreatInstance(uid, Broker());
            try
            {
                Assert.Equal(0, mq.ErrorCode);
                mq.OnQueuesDataIn += data => { atPc.Add(data); return 0; };

                // SendBytesData passes the bytes through unchanged.
                mq.SendBytesData(Encoding.UTF8.GetBytes("{\"payload\":\"*AgQ=#\"}"));
                Assert.Equal("{\"payload\":\"*AgQ=#\"}", Encoding.UTF8.GetString(Take(atDevice)));

                // Unlike SendBytesData, these raw bytes arrive at the device re-encoded as text.
                mq.SendBytesDataToDevice(new byte[] { 2, 4 });
                Assert.Equal("AgQ?", Encoding.UTF8.GetString(Take(atDevice)));

                device.Publish("iot/et/ips/pc/" + uid, Encoding.UTF8.GetBytes("reply"), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                Assert.Equal("reply", Encoding.UTF8.GetString(Take(atPc)));
            }
            finally
            {
                mq.Dispose();
                device.Disconnect();
            }
            // After Dispose, ErrorCode reads 0xFFFF.
            Assert.Equal(0xFFFF, mq.ErrorCode);
        }

        [Fact]
        public void MqFactory_reports_an_unreachable_broker_and_an_unusable_address()
        {
            // CreatInstance reports through ErrorCode instead of throwing: port 1 gives
            // Connect_Error, and the non-numeric port gives URI_Error.
            Assert.Equal((int)ErrorCodeMQ.Connect_Error, MqFactory.CreatInstance("d1", Broker(port: "1")).ErrorCode);
            Assert.Equal((int)ErrorCodeMQ.URI_Error, MqFactory.CreatInstance("d1", Broker(port: "port")).ErrorCode);
        }

        [Fact]
        public void RbtMQTest_receives_on_rx_and_sends_to_tx()
        {
            string uid = Guid.NewGuid().ToString("N");
            // The config names no port, while the test's own connection uses 5671.
            RbtMQTest mq = new RbtMQTest(uid, new ServerConfig { serverUrl = "127.0.0.1", user = "guest", password = "guest", path = "/" });
            Assert.Equal(0, mq.ErrorCode);
            ConnectionFactory factory = new ConnectionFactory { HostName = "127.0.0.1", Port = 5671, UserName = "guest", Password = "guest" };
            using (IConnection connection = factory.CreateConnection())
            using (IModel device = connection.CreateModel())
            {
                BlockingCollection<byte[]> atPc = new BlockingCollection<byte[]>();
                // The handler is attached before Init is called.
                mq.OnQueuesDataIn += data => { atPc.Add(data); return 0; };
                mq.Init();
                // A queue named by the server, bound to exchange EtsBridge with key
                // knx.ip2.tx.uid, catches what the PC sends to the device.
                string txQueue = device.QueueDeclare().QueueName;
                device.QueueBind(txQueue, "EtsBridge", "knx.ip2.tx." + uid);

                // Publishing with the rx key for this uid reaches the PC side.
                device.BasicPublish("EtsBridge", "knx.ip2.rx." + uid, null, Encoding.UTF8.GetBytes("from device"));
                Assert.Equal("from device", Encoding.UTF8.GetString(Take(atPc)));

                mq.SendBytesDataToDevice(new byte[] { 2, 4 });
                BasicGetResult sent = null;
                // Polls up to 50 times with 100 ms between tries, about 5 s, until a message is
                // waiting.
                for (int i = 0; i < 50 && sent == null; i++)
                {
                    sent = device.BasicGet(txQueue, true);
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Equal("AgQ?", Encoding.UTF8.GetString(sent.Body));
                // Removes the broker queue named for this uid's rx key.
                device.QueueDelete("knx.ip2.rx." + uid);
            }
            mq.Dispose();
        }
    }
}

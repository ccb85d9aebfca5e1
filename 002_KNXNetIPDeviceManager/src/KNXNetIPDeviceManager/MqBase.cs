/*
 * Base of the message-queue clients that FrmDevice talks to a device through: the device id, an
 * error code (0 when connected), the routing names and the event raised for each message that
 * arrives.
 */
using System;

namespace KNXNetIPDeviceManager
{
    public abstract class MqBase
    {
        /// <summary>
        /// 0 when connected, a value of ErrorCodeMQ on failure, 0xFFFF after Dispose.
        /// </summary>
        public int ErrorCode = 0xFFFF;
        public string mDeviceUid;

        public string MExChangeName { get; set; }
        public string MSendRoutingKey { get; set; }
        public string MRecvRoutingKey { get; set; }
        public string QueueName { get; set; }

        /// <summary>
        /// 收到设备数据
        /// </summary>
        public event Func<byte[], int> OnQueuesDataIn;

        /// <summary>
        /// Hands one received message to the OnQueuesDataIn handlers.
        /// </summary>
        protected void ReceiveConsumer(byte[] data)
        {
            OnQueuesDataIn?.Invoke(data);
        }

        public abstract void Init();

        public abstract void SendBytesData(byte[] pData);

        public abstract void SendBytesDataToDevice(byte[] pData);

        public abstract void Dispose();
    }
}

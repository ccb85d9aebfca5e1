/*
 * Stand-in for M2Mqtt's message types (namespace uPLibrary.Networking.M2Mqtt.Messages), written
 * from MqttMQ's calls: the QoS level constants and the arguments of a received PUBLISH.
 */
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// QoS levels of MQTT 3.1.1.
    /// </summary>
    public class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_LEAST_ONCE = 0x01;
    }

    /// <summary>
    /// Topic and payload of a PUBLISH received from the broker.
    /// </summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; private set; }

        public byte[] Message { get; private set; }
    }
}

/*
 * Stand-in for M2Mqtt's MqttClient, written from MqttMQ's calls. It speaks MQTT 3.1.1 over a
 * TcpClient, inside an SslStream when secure: CONNECT/CONNACK, SUBSCRIBE/SUBACK, PUBLISH at QoS 0
 * and 1 with PUBACK both ways, PINGREQ keep-alive and DISCONNECT. A reader thread takes what the
 * broker sends and raises MqttMsgPublishReceived for each PUBLISH.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// TLS versions a secure connection may use.
    /// </summary>
    public enum MqttSslProtocols
    {
        /// <summary>
        /// This stub's enum has only two of the values of M2Mqtt's MqttSslProtocols, which also
        /// offers SSLv3, TLSv1_0 and TLSv1_1.
        /// </summary>
        None,
        TLSv1_2
    }

    /// <summary>
    /// MQTT 3.1.1 client.
    /// </summary>
    public class MqttClient
    {
        /// <summary>
        /// Seconds the broker waits for a packet before it drops the client; a PINGREQ goes out
        /// every half of it.
        /// </summary>
        private const ushort KeepAliveSeconds = 60;
        /// <summary>
        /// How long Connect and Subscribe wait for the broker's answer.
        /// </summary>
        private const int AckTimeout = 10000;

        private readonly string brokerHostName;
        private readonly int brokerPort;
        private readonly bool secure;
        private readonly X509Certificate clientCert;
        private readonly MqttSslProtocols sslProtocol;
        private readonly RemoteCertificateValidationCallback validationCallback;

        private TcpClient tcpClient;
        private Stream stream;
        private Thread readerThread;
        private Timer keepAliveTimer;
        private readonly object sendLock = new object();
        private readonly object ackLock = new object();
        /// <summary>
        /// Packet ids of the SUBACKs received and not yet taken.
        /// </summary>
        private readonly HashSet<ushort> acked = new HashSet<ushort>();
        private ushort lastPacketId;

        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;

        public bool IsConnected { get; private set; }

        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol)
            : this(brokerHostName, brokerPort, secure, caCert, clientCert, sslProtocol, null)
        {
        }

        /// <summary>
        /// The callback judges the broker's certificate; without one, a certificate is taken only
        /// when the system finds no fault in it.
        /// </summary>
        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol, RemoteCertificateValidationCallback userCertificateValidationCallback)
        {
            this.brokerHostName = brokerHostName;
            this.brokerPort = brokerPort;
            this.secure = secure;
            this.clientCert = clientCert;
            this.sslProtocol = sslProtocol;
            this.validationCallback = userCertificateValidationCallback ?? ((sender, certificate, chain, errors) => errors == SslPolicyErrors.None);
        }

        /// <summary>
        /// Opens the connection and sends CONNECT; throws when the broker can't be reached or
        /// refuses, and returns the CONNACK return code (0) otherwise.
        /// </summary>
        public byte Connect(string clientId, string username, string password)
        {
            tcpClient = new TcpClient(brokerHostName, brokerPort);
            stream = tcpClient.GetStream();
            if (secure)
            {
                SslStream sslStream = new SslStream(stream, false, validationCallback);
                X509CertificateCollection clientCerts = clientCert == null ? null : new X509CertificateCollection(new[] { clientCert });
                sslStream.AuthenticateAsClient(brokerHostName, clientCerts, ToSslProtocols(sslProtocol), false);
                stream = sslStream;
            }

            byte flags = 0x02; // clean session
            MemoryStream body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(0x04); // protocol level 3.1.1
            if (!string.IsNullOrEmpty(username))
            {
                flags |= 0x80;
                if (password != null)
                {
                    flags |= 0x40;
                }
            }
            body.WriteByte(flags);
            body.WriteByte(KeepAliveSeconds >> 8);
            body.WriteByte(KeepAliveSeconds & 0xFF);
            WriteString(body, clientId);
            if ((flags & 0x80) != 0)
            {
                WriteString(body, username);
            }
            if ((flags & 0x40) != 0)
            {
                WriteString(body, password);
            }
            tcpClient.ReceiveTimeout = AckTimeout;
            SendPacket(0x10, body.ToArray());

            byte header;
            byte[] connack = ReadPacket(out header);
            // A CONNACK with a nonzero return code makes this stub close the connection and throw
            // an IOException, whereas M2Mqtt's Connect returns that code to the caller and leaves
            // the client unconnected.
            if ((header & 0xF0) != 0x20 || connack.Length < 2 || connack[1] != 0)
            {
                tcpClient.Close();
                throw new IOException("MQTT connection refused, return code " + (connack.Length < 2 ? -1 : connack[1]));
            }
            tcpClient.ReceiveTimeout = 0;
            IsConnected = true;

            readerThread = new Thread(ReadLoop) { IsBackground = true };
            readerThread.Start();
            keepAliveTimer = new Timer(o => Ping(), null, KeepAliveSeconds * 500, KeepAliveSeconds * 500);
            return connack[1];
        }

        /// <summary>
        /// Subscribes to each topic at its QoS level and waits for the SUBACK.
        /// </summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort packetId = NextPacketId();
            MemoryStream body = new MemoryStream();
            body.WriteByte((byte)(packetId >> 8));
            body.WriteByte((byte)(packetId & 0xFF));
            for (int i = 0; i < topics.Length; i++)
            {
                WriteString(body, topics[i]);
                body.WriteByte(qosLevels[i]);
            }
            SendPacket(0x82, body.ToArray());
            // This stub blocks until the SUBACK arrives and throws after AckTimeout, unlike
            // M2Mqtt, whose Subscribe queues the request, returns its message id at once and
            // reports the SUBACK through its MqttMsgSubscribed event.
            if (!WaitAck(packetId))
            {
                throw new IOException("MQTT SUBACK not received");
            }
            return packetId;
        }

        /// <summary>
        /// Sends a PUBLISH; at QoS 1 the broker answers with a PUBACK that the reader takes in.
        /// </summary>
        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            ushort packetId = 0;
            MemoryStream body = new MemoryStream();
            WriteString(body, topic);
            if (qosLevel > 0)
            {
                packetId = NextPacketId();
                body.WriteByte((byte)(packetId >> 8));
                body.WriteByte((byte)(packetId & 0xFF));
            }
            body.Write(message, 0, message.Length);
            // The packet is written once and nothing waits for its PUBACK, whereas M2Mqtt keeps a
            // QoS 1 or 2 message in flight and resends it until the broker acknowledges it.
            SendPacket((byte)(0x30 | (qosLevel << 1) | (retain ? 1 : 0)), body.ToArray());
            return packetId;
        }

        /// <summary>
        /// Sends DISCONNECT and closes the connection.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                SendPacket(0xE0, new byte[0]);
            }
            finally
            {
                Close();
            }
        }

        private void Close()
        {
            IsConnected = false;
            if (keepAliveTimer != null)
            {
                keepAliveTimer.Dispose();
            }
            if (tcpClient != null)
            {
                tcpClient.Close();
            }
        }

        private void Ping()
        {
            try
            {
                SendPacket(0xC0, new byte[0]);
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Takes every packet the broker sends until the connection ends.
        /// </summary>
        private void ReadLoop()
        {
            try
            {
                while (IsConnected)
                {
                    byte header;
                    byte[] body = ReadPacket(out header);
                    switch (header & 0xF0)
                    {
                        case 0x30: // PUBLISH
                            int qos = (header >> 1) & 0x03;
                            int topicLength = (body[0] << 8) | body[1];
                            string topic = Encoding.UTF8.GetString(body, 2, topicLength);
                            int offset = 2 + topicLength;
                            // Every QoS above 0, 2 included, gets a PUBACK here and the message is
                            // raised at once, whereas M2Mqtt answers a QoS 2 PUBLISH with PUBREC
                            // and raises its event only once the broker's PUBREL arrives.
                            if (qos > 0)
                            {
                                SendPacket(0x40, new byte[] { body[offset], body[offset + 1] });
                                offset += 2;
                            }
                            byte[] message = new byte[body.Length - offset];
                            Array.Copy(body, offset, message, 0, message.Length);
                            MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(topic, message));
                            break;
                        case 0x90: // SUBACK; a PUBACK needs nothing more
                            lock (ackLock)
                            {
                                acked.Add((ushort)((body[0] << 8) | body[1]));
                                Monitor.PulseAll(ackLock);
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        private bool WaitAck(ushort packetId)
        {
            DateTime end = DateTime.Now.AddMilliseconds(AckTimeout);
            lock (ackLock)
            {
                while (!acked.Remove(packetId))
                {
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0 || !Monitor.Wait(ackLock, left))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private ushort NextPacketId()
        {
            lock (ackLock)
            {
                lastPacketId = (ushort)(lastPacketId % 0xFFFF + 1);
                return lastPacketId;
            }
        }

        private void SendPacket(byte header, byte[] body)
        {
            MemoryStream packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.WriteByte(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            lock (sendLock)
            {
                packet.WriteTo(stream);
                stream.Flush();
            }
        }

        private byte[] ReadPacket(out byte header)
        {
            header = ReadBytes(1)[0];
            int length = 0;
            int multiplier = 1;
            byte digit;
            do
            {
                digit = ReadBytes(1)[0];
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);
            return ReadBytes(length);
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("MQTT connection closed");
                }
                read += n;
            }
            return buffer;
        }

        private static void WriteString(MemoryStream body, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            body.WriteByte((byte)(bytes.Length >> 8));
            body.WriteByte((byte)(bytes.Length & 0xFF));
            body.Write(bytes, 0, bytes.Length);
        }

        private static SslProtocols ToSslProtocols(MqttSslProtocols protocol)
        {
            switch (protocol)
            {
                case MqttSslProtocols.TLSv1_2: return SslProtocols.Tls12;
                default: return SslProtocols.Default;
            }
        }
    }
}

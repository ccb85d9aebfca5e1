/*
 * A UDP client on 127.0.0.1 for the KNXnet/IP server tests, with frames written as hex text.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNXnetIPLittleHelper.Tests
{
    public sealed class TestUdp : IDisposable
    {
        private readonly UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public IPEndPoint LocalEP { get { return (IPEndPoint)client.Client.LocalEndPoint; } }

        /// <summary>
        /// The HPAI of this client as hex text.
        /// </summary>
        public string Hpai { get { return "08 01 7F 00 00 01 " + (LocalEP.Port >> 8).ToString("X2") + " " + (LocalEP.Port & 0xFF).ToString("X2"); } }

        public void Send(int port, string hex)
        {
            byte[] data = Bytes(hex);
            client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>
        /// The next datagram as hex text, or null after two seconds.
        /// </summary>
        public string Receive()
        {
            client.Client.ReceiveTimeout = 2000;
            try
            {
                IPEndPoint from = null;
                return Hex(client.Receive(ref from));
            }
            catch (SocketException)
            {
                return null;
            }
        }

        public static byte[] Bytes(string hex)
        {
            return hex.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(h => Convert.ToByte(h, 16)).ToArray();
        }

        public static string Hex(byte[] data)
        {
            return string.Join(" ", data.Select(d => d.ToString("X2")));
        }

        public void Dispose()
        {
            client.Close();
        }
    }
}

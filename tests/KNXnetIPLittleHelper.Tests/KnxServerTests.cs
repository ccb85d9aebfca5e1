/*
 * The local KNXnet/IP server as FrmDevice runs it: MyKnxudp's sockets on 127.0.0.1 (unicast
 * 9991, UDP 3671) over KNXnetIP, and KNXnetIP's rules called directly.
 */
using System;
using System.Net;
using System.Threading;
using KNXNetIPDeviceManager;
using Xunit;

namespace KNXnetIPLittleHelper.Tests
{
    /// <summary>
    /// Every test that starts MyKnxudp binds the same fixed ports. xUnit runs the tests of one
    /// class one after another, and each server is disposed before the next one starts.
    /// </summary>
    public class KnxServerTests
    {
        private const int Unicast = 9991;
        /// <summary>
        /// An 11-byte cEMI message with message code 0x11, used as a tunnelling payload; the 0x29
        /// variant is the one the server sends out.
        /// </summary>
        private const string TunnelCemi = "11 00 BC E0 00 00 08 01 01 00 81";

        /// <summary>
        /// Waits half a second after construction before the test sends anything to the new server.
        /// </summary>
        private static MyKnxudp StartServer()
        {
            MyKnxudp knx = new MyKnxudp();
            Thread.Sleep(500);
            return knx;
        }

        /// <summary>
        /// Runs this thread's messages, where MyKnxudp's repeat timer ticks, for ms milliseconds.
        /// </summary>
        private static void Pump(int ms)
        {
            // Without this loop the test thread never handles its messages, so the repeat timer
            // would not fire during the wait.
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10))
                System.Windows.Forms.Application.DoEvents();
        }

        [Fact]
        public void Tunnel_connection_relays_cemi_both_ways_until_disconnected()
        {
            using (MyKnxudp knx = StartServer())
            using (TestUdp ets = new TestUdp())
            {
                string relayed = null;
                knx.On_KnxUdpDataInEvent += (ep, data) => { relayed = TestUdp.Hex(data); return 1; };

                // Connect request 02 05 with length 0x1A = 26: 6 header bytes, two 8-byte HPAIs
                // and the 4-byte CRI 04 04 02 00, which asks for a tunnel on the link layer.
                ets.Send(Unicast, "06 10 02 05 00 1A " + ets.Hpai + " " + ets.Hpai + " 04 04 02 00");
                string connect = ets.Receive();
                // The reply opens channel 01 with status 00 and ends with the 4-byte CRD the
                // server hands out.
                Assert.StartsWith("06 10 02 06 00 14 01 00 08 01", connect);
                Assert.EndsWith("04 04 FF FA", connect);

                // Tunnelling request 04 20 with length 0x15 = 21: 6 header bytes, the 4-byte
                // connection header (channel 01, sequence 00) and 11 cEMI bytes. The ack 04 21
                // echoes channel and sequence, and the event gets only the cEMI bytes.
                ets.Send(Unicast, "06 10 04 20 00 15 04 01 00 00 " + TunnelCemi);
                Assert.Equal("06 10 04 21 00 0A 04 01 00 00", ets.Receive());
                Assert.Equal(TunnelCemi, relayed);

                // Returns true while a tunnel is open and sends the cEMI to the client under
                // channel 01 with the server's own sequence 00.
                Assert.True(knx.WriteDataToTunnelClient(TestUdp.Bytes("29 00 BC E0 00 00 08 01 01 00 81")));
                Assert.Equal("06 10 04 20 00 15 04 01 00 00 29 00 BC E0 00 00 08 01 01 00 81", ets.Receive());
                // Not acknowledged, so the repeat timer sends it once more.
                Pump(400);
                Assert.Equal("06 10 04 20 00 15 04 01 00 00 29 00 BC E0 00 00 08 01 01 00 81", ets.Receive());

                // A state request 02 07 is answered 02 08 with status 00, and a disconnect 02 09
                // is answered 02 0A.
                ets.Send(Unicast, "06 10 02 07 00 10 01 00 " + ets.Hpai);
                Assert.Equal("06 10 02 08 00 08 01 00", ets.Receive());
                ets.Send(Unicast, "06 10 02 09 00 10 01 00 " + ets.Hpai);
                Assert.Equal("06 10 02 0A 00 08 01 00", ets.Receive());
                ets.Send(Unicast, "06 10 02 07 00 10 01 00 " + ets.Hpai);
                // After the disconnect the same state request gets the non-zero status 21, and
                // writing to the tunnel returns false.
                Assert.Equal("06 10 02 08 00 08 01 21", ets.Receive());
                Assert.False(knx.WriteDataToTunnelClient(TestUdp.Bytes(TunnelCemi)));
            }
        }

        [Fact]
        public void Description_request_gets_device_info_and_service_families()
        {
            using (MyKnxudp knx = StartServer())
            using (TestUdp ets = new TestUdp())
            {
                ets.Send(Unicast, "06 10 02 03 00 0E " + ets.Hpai);
                string description = ets.Receive();
                // The description reply 02 04 has length 0x44 = 68 and starts with a 0x36 =
                // 54-byte device DIB. It ends with the service-family DIB: length 08, type 02,
                // then the family/version pairs 02 01, 03 01 and 04 01.
                Assert.StartsWith("06 10 02 04 00 44 36 01 02 00 FF FF", description);
                Assert.EndsWith("08 02 02 01 03 01 04 01", description);
            }
        }

        [Fact]
        public void Device_management_answers_property_reads_through_the_queue()
        {
            using (MyKnxudp knx = StartServer())
            using (TestUdp ets = new TestUdp())
            {
                // The HPAIs 0.0.0.0:0 stand for the sender.
                ets.Send(Unicast, "06 10 02 05 00 18 08 01 00 00 00 00 00 00 08 01 00 00 00 00 00 00 02 03");
                string connect = ets.Receive();
                Assert.StartsWith("06 10 02 06 00 12 02 00", connect);
                Assert.EndsWith("02 03", connect);

                // Configuration request 03 10 with length 0x11 = 17: header, connection header
                // (channel 02, sequence 00) and a 7-byte cEMI with message code FC for property
                // 0B. Only the ack 03 11 comes back at once.
                ets.Send(Unicast, "06 10 03 10 00 11 04 02 00 00 FC 00 00 01 0B 10 01");
                Assert.Equal("06 10 03 11 00 0A 04 02 00 00", ets.Receive());
                DataToClient con = new DataToClient();
                // The answer waits in the server's queue rather than being sent. It is the request
                // with FB in place of FC and six data bytes appended, so the length grows from 17
                // to 0x17 = 23.
                Assert.True(knx.KNXnetIP.GetDataToClient(ref con));
                Assert.Equal("06 10 03 10 00 17 04 02 00 00 FB 00 00 01 0B 10 01 00 00 00 00 00 01", TestUdp.Hex(con.nData));
                // The queued answer goes to the test socket, because the HPAIs in the connect
                // request were all zero.
                Assert.Equal(ets.LocalEP, con.nIEP);
                // The repeat flag stays set until the client acks the answer; the sleep gives the
                // receive side time to take the ack 03 11 and clear it.
                Assert.True(knx.KNXnetIP.mDataRepeatFlag);
                ets.Send(Unicast, "06 10 03 11 00 0A 04 02 00 00");
                Thread.Sleep(200);
                Assert.False(knx.KNXnetIP.mDataRepeatFlag);

                // A property the server does not hold: negative, no elements, error code.
                ets.Send(Unicast, "06 10 03 10 00 11 04 02 01 00 FC 00 00 01 63 10 01");
                Assert.Equal("06 10 03 11 00 0A 04 02 01 00", ets.Receive());
                Assert.True(knx.KNXnetIP.GetDataToClient(ref con));
                // The negative answer for property 63 at sequence 01 has an element count of 0 in
                // its high nibble and one error byte 07; its length is 0x12 = 18.
                Assert.Equal("06 10 03 10 00 12 04 02 01 00 FB 00 00 01 63 00 01 07", TestUdp.Hex(con.nData));
                // Both answers have been taken, so the queue is now empty.
                Assert.False(knx.KNXnetIP.GetDataToClient(ref con));
            }
        }

        [Fact]
        public void Datagram_to_3671_raises_the_multicast_event_and_MulSendData_answers()
        {
            using (MyKnxudp knx = StartServer())
            using (TestUdp ets = new TestUdp())
            {
                string sent = "06 10 02 01 00 0E " + ets.Hpai;
                // MulSendData answers to the remote endpoint the event reported, which is the test
                // socket.
                knx.On_KnxMulticastDataInEvent += (socket, remote, data) =>
                {
                    // Only the datagram that was sent is answered, so the answer shows what the event got.
                    if (TestUdp.Hex(data) != sent)
                        return false;
                    knx.MulSendData(remote, TestUdp.Bytes("06 10 02 02 00 06"));
                    return true;
                };
                // A search request 02 01 sent to port 3671 rather than the unicast port is what
                // raises the multicast event.
                ets.Send(3671, sent);
                Assert.Equal("06 10 02 02 00 06", ets.Receive());
            }
        }

        /// <summary>
        /// Feeds a datagram straight to mUnicastDataIn without sockets and checks which path the
        /// out type reports. The type starts as EP_TYPE_ACK, so the assertion checks what the call
        /// wrote, unless ACK is itself the expected value.
        /// </summary>
        private static string Answer(KNXnetIP knx, string hex, EPType expected)
        {
            byte[] data = TestUdp.Bytes(hex);
            EPType type = EPType.EP_TYPE_ACK;
            byte[] answer = knx.mUnicastDataIn(data, data.Length, ref type);
            Assert.Equal(expected, type);
            return answer == null ? null : TestUdp.Hex(answer);
        }

        [Fact]
        public void Connection_and_frame_errors()
        {
            // A KNXnetIP with no sockets, with the server and remote endpoints set by hand so that
            // replies can be built.
            KNXnetIP knx = new KNXnetIP { mServerIEP = new IPEndPoint(IPAddress.Loopback, 3671), mRemoteIEP = new IPEndPoint(IPAddress.Loopback, 50000) };
            string hpai = "08 01 7F 00 00 01 C3 50";
            string tunnel = "06 10 02 05 00 1A " + hpai + " " + hpai + " 04 04 02 00";

            // Connection type 06 in the CRI is refused with channel 0 and status 0x22. A second
            // tunnel request while one is open is refused with status 0x24.
            Assert.Equal("06 10 02 06 00 08 00 22", Answer(knx, "06 10 02 05 00 1A " + hpai + " " + hpai + " 04 06 02 00", EPType.EP_TYPE_REMOTE));
            Assert.StartsWith("06 10 02 06 00 14 01 00", Answer(knx, tunnel, EPType.EP_TYPE_TUNNEL_CONTROL));
            Assert.Equal("06 10 02 06 00 08 00 24", Answer(knx, tunnel, EPType.EP_TYPE_REMOTE));

            // The expected frame is passed on; its repeat is acknowledged to the sender only; one
            // out of order, or on an unknown channel, is dropped.
            Assert.Equal("06 10 04 21 00 0A 04 01 00 00", Answer(knx, "06 10 04 20 00 15 04 01 00 00 " + TunnelCemi, EPType.EP_TYPE_TUNNEL_DATA));
            Assert.Equal("06 10 04 21 00 0A 04 01 00 00", Answer(knx, "06 10 04 20 00 15 04 01 00 00 " + TunnelCemi, EPType.EP_TYPE_REMOTE));
            // Sequence 05 while 01 is expected is dropped, and so is a frame on channel 07, which
            // was never opened.
            Assert.Null(Answer(knx, "06 10 04 20 00 15 04 01 05 00 " + TunnelCemi, EPType.EP_TYPE_REMOTE));
            Assert.Null(Answer(knx, "06 10 04 20 00 15 04 07 01 00 " + TunnelCemi, EPType.EP_TYPE_REMOTE));

            // A length that disagrees with the datagram, or a wrong header, gets no answer.
            Assert.Null(Answer(knx, "06 10 02 07 00 11 01 00 " + hpai, EPType.EP_TYPE_REMOTE));
            // The second header byte is 0x13 instead of 0x10.
            Assert.Null(Answer(knx, "06 13 02 07 00 10 01 00 " + hpai, EPType.EP_TYPE_REMOTE));
            // mScanReqIn gives no answer for a description request 02 03.
            Assert.Null(knx.mScanReqIn(TestUdp.Bytes("06 10 02 03 00 0E " + hpai)));
        }
    }
}

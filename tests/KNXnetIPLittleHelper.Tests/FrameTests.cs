/*
 * The frames FrmDevice sends through the broker: CommandHelper's layouts and ParsingMessage; and
 * the helpers the sign-in rests on.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using KNXnetIPLittleHelper.Command;
using KNXnetIPLittleHelper.Model;
using KNXnetIPLittleHelper.Util;
using Xunit;

namespace KNXnetIPLittleHelper.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// Builds the expected SendData text: the bytes of the hex string in base64, between '*'
        /// and '#'.
        /// </summary>
        private static string Wrapped(string hex)
        {
            return "*" + Convert.ToBase64String(TestUdp.Bytes(hex)) + "#";
        }

        /// <summary>
        /// Checks both forms a builder returns: the raw Data and the wrapped SendData.
        /// </summary>
        private static void AssertFrame(string hex, DataModel frame)
        {
            Assert.Equal(hex, TestUdp.Hex(frame.Data));
            Assert.Equal(Wrapped(hex), Encoding.UTF8.GetString(frame.SendData));
        }

        [Fact]
        public void Builders_write_type_subtype_header_and_payload()
        {
            CommandHelper helper = new CommandHelper();
            // Layout: type 02 and subtype 05, the IPv4 address C0 A8 01 0A, and port 50000 =
            // 0xC350 written low byte first as "50 C3". Then comes the payload length 3 as "03
            // 00", followed by the payload.
            AssertFrame("02 05 C0 A8 01 0A 50 C3 03 00 01 02 03",
                helper.MulticastDataDeal(new IPEndPoint(IPAddress.Parse("192.168.1.10"), 50000), Frame02NetworkPacketEnum.RevRemoteInd, new byte[] { 1, 2, 3 }));
            // UdpDataDeal returns only the wrapped bytes; port 3671 = 0x0E57 appears as "57 0E".
            Assert.Equal(Wrapped("02 05 7F 00 00 01 57 0E 01 00 09"),
                Encoding.UTF8.GetString(helper.UdpDataDeal("127.0.0.1", 3671, Frame02NetworkPacketEnum.RevRemoteInd, new byte[] { 9 })));
            AssertFrame("03 01 00 00 00 00 00 00", helper.PingDataDeal(Frame03StateMessageEnum.Req));
            // The address frame gives its length, 4 as "04 00", before the four bytes of
            // 127.0.0.1.
            AssertFrame("05 02 04 00 7F 00 00 01", helper.IPAddressTransferDataDeal(IPAddress.Loopback, Frame05StatEnum.Ind));

            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // TCP frames carry the socket handle, in the byte order BitConverter gives on this
                // machine, where the UDP frames carry an address.
                string handle = TestUdp.Hex(BitConverter.GetBytes(socket.Handle.ToInt32()));
                // After the handle come two zero bytes, the payload length 2 as "02 00", and the
                // payload.
                AssertFrame("02 05 " + handle + " 00 00 02 00 06 07", helper.TcpDataDeal(socket, Frame02NetworkPacketEnum.RevRemoteInd, new byte[] { 6, 7 }));
                // A close or connect frame ends with a single state byte after the handle, here 2.
                AssertFrame("04 05 " + handle + " 02", helper.TcpCloseOrConnecteDataDeal(socket, Frame04StatEnum.RevRemoteInd, 2));
            }
        }

        [Fact]
        public void ParsingMessage_unwraps_one_frame_and_refuses_anything_else()
        {
            byte[] ping = new CommandHelper().PingDataDeal(Frame03StateMessageEnum.Req).SendData;
            Assert.Equal("03 01 00 00 00 00 00 00", TestUdp.Hex(CommandHelper.ParsingMessage(ping)));
            // "*#" has an empty payload and gives an empty array, not an error.
            Assert.Empty(CommandHelper.ParsingMessage(Encoding.UTF8.GetBytes("*#")));
            // A missing '*', two frames in one buffer, or text that is not valid base64 such as
            // "A" each throw ArgumentException.
            Assert.Throws<ArgumentException>(() => CommandHelper.ParsingMessage(Encoding.UTF8.GetBytes("AgQ=#")));
            Assert.Throws<ArgumentException>(() => CommandHelper.ParsingMessage(Encoding.UTF8.GetBytes("*AgQ=#*AgQ=#")));
            Assert.Throws<ArgumentException>(() => CommandHelper.ParsingMessage(Encoding.UTF8.GetBytes("*A#")));
        }

        [Fact]
        public void AesClass_round_trip_needs_the_same_key()
        {
            // The key is padded to 16 characters; a key of the same length but different content
            // fails to decrypt with CryptographicException.
            string key = "ABC".PadRight(16);
            string secret = AesClass.AesEncrypt("1024admin", key);
            Assert.NotEqual("1024admin", secret);
            Assert.Equal("1024admin", AesClass.AesDecrypt(secret, key));
            Assert.Throws<CryptographicException>(() => AesClass.AesDecrypt(secret, "XYZ".PadRight(16)));
        }
    }
}

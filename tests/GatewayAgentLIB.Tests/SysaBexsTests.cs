/*
 * Tests the SysaBexs socket protocol twice over: as bytes, through the header and registration
 * packet, and against ScriptedAgent, a one-connection product agent whose reply each test writes
 * itself. The transfer tests split, cut short, empty or interleave replies, checking that
 * CSysaBexs reads exactly one whole packet per call. The two-second socket timeout bounds the
 * cases where the agent stalls.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RalriNia.GatewayAgent.GatewayAgentLIB.SysaBexs;
using Xunit;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Tests
{
    public class SysaBexsTests
    {
        private const string Request = "<Transaction><Command Name=\"Sync\"/></Transaction>";
        private const string Reply = "<Transaction><ReturnCode>0</ReturnCode></Transaction>";

        public SysaBexsTests()
        {
            SettingsClass.SocketTimeout = 2000;
        }

        [Fact]
        public void HeaderBuiltForAPayloadParsesBackToItsLengthAndType()
        {
            // The header is 24 bytes whatever the payload, and carries the payload's length (300)
            // and the message type (17) so that parsing recovers both.
            byte[] header = (byte[])TransactionHeader.CreateTransactionHeaderForDataToSend(new byte[300], 17).ResultObject;

            TransactionHeader.TransactionSocketHeader parsed = (TransactionHeader.TransactionSocketHeader)TransactionHeader.ParseRegisterHeader(header).ResultObject;
            Assert.Equal(24, header.Length);
            Assert.Equal(300u, parsed.PacketLength);
            Assert.Equal(17u, parsed.MessageType);
        }

        [Fact]
        public void RegistrationPacketHoldsHeadUserNameAndBinarySid()
        {
            // The real uid is the first tab-separated field after "Uid:", the same value getuid
            // gives. The SID S-1-22-1-uid is therefore the one the current user is registered
            // with.
            string uid = File.ReadAllLines("/proc/self/status").First(l => l.StartsWith("Uid:")).Split('\t')[1];
            SecurityIdentifier sid = new SecurityIdentifier("S-1-22-1-" + uid);
            byte[] sidBytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(sidBytes, 0);

            Result result = Register.CreateRegistrationPacket();

            Assert.True(result.OperationSucceeded, result.ResultMessage);
            byte[] packet = (byte[])result.ResultObject;
            // The packet is 24 header bytes, then 200 bytes of zero-padded UTF-16 user name (at
            // most 100 characters), then the binary SID from offset 224. Offset 20 holds the SID's
            // length.
            Assert.Equal(24 + 200 + sidBytes.Length, packet.Length);
            Assert.Equal(new byte[] { 1, 0, 1, 0 }, packet.Take(4));
            Assert.Equal((uint)sidBytes.Length, BitConverter.ToUInt32(packet, 20));
            Assert.Equal(Environment.UserName, Encoding.Unicode.GetString(packet, 24, 200).TrimEnd('\0'));
            Assert.Equal(sidBytes, packet.Skip(224));
        }

        private static Result Transfer(Action<NetworkStream> reply)
        {
            return ProcessCallToProductAgent.TransferDataToProductAgent(Request, ScriptedAgent.Start(reply));
        }

        private static CSysaBexs Connected(int port)
        {
            CSysaBexs soc = new CSysaBexs();
            soc.Connect("localhost", port);
            soc.SendMSG(Request);
            return soc;
        }

        [Theory]
        [InlineData(1)]
        [InlineData(24 + 3)]
        public void ReplySplitInsideTheHeaderOrACharacterArrivesWhole(int splitAt)
        {
            Result result = Transfer(stream =>
            {
                byte[] packet = ScriptedAgent.Packet(Reply);
                stream.Write(packet, 0, splitAt);
                Thread.Sleep(300);
                stream.Write(packet, splitAt, packet.Length - splitAt);
            });

            Assert.True(result.OperationSucceeded, result.ResultMessage);
            Assert.Equal(Reply, result.ResultData);
        }

        [Fact]
        public void ReplyThatIsNotXmlFails()
        {
            // The reply is a well-formed packet, so the failure can only come from its content not
            // parsing as XML.
            Assert.True(Transfer(stream => ScriptedAgent.Write(stream, ScriptedAgent.Packet("no xml"))).OperationFailed);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task ReplyCutShortFailsWhetherTheAgentClosesOrStalls(bool agentCloses)
        {
            int port = ScriptedAgent.Start(stream =>
            {
                // The header announces 200 bytes, but only Reply's 106 bytes (53 characters)
                // follow. Reading must fail on the closed stream, or on the socket timeout when
                // the agent stalls.
                ScriptedAgent.Write(stream, ScriptedAgent.Packet(Encoding.Unicode.GetBytes(Reply), 200));
                if (agentCloses)
                {
                    stream.Close();
                }
            });

            Task<Result> receive = Task.Run(() =>
            {
                using (CSysaBexs soc = Connected(port))
                {
                    return soc.ReceiveData();
                }
            });

            // Ten seconds is well over the two-second socket timeout. A ReceiveData that hangs
            // fails the test instead of blocking it.
            Assert.Same(receive, await Task.WhenAny(receive, Task.Delay(10000)));
            Assert.True((await receive).OperationFailed);
        }

        [Fact]
        public void EmptyReplyLeavesTheNextOneUnread()
        {
            // A zero-length packet and a full one arrive in a single write. The first ReceiveData
            // must return the empty string without consuming any byte of the next packet.
            int port = ScriptedAgent.Start(stream => ScriptedAgent.Write(stream, ScriptedAgent.Packet(new byte[0], 0).Concat(ScriptedAgent.Packet(Reply)).ToArray()));

            using (CSysaBexs soc = Connected(port))
            {
                Result empty = soc.ReceiveData();
                Result next = soc.ReceiveData();

                Assert.True(empty.OperationSucceeded, empty.ResultMessage);
                Assert.Equal(string.Empty, empty.ResultData);
                Assert.Equal(Reply, next.ResultData);
            }
        }

        [Fact]
        public async Task TransfersAtTheSameTimeEachGetTheirOwnReply()
        {
            // The slow agent stalls 800 ms after its header. The fast transfer starts 300 ms in
            // and completes inside that gap, so the two transfers must keep their reads apart for
            // each to get its own reply.
            Task<Result> slow = Task.Run(() => Transfer(stream =>
            {
                byte[] packet = ScriptedAgent.Packet("<Slow/>");
                stream.Write(packet, 0, 24);
                Thread.Sleep(800);
                stream.Write(packet, 24, packet.Length - 24);
            }));
            Thread.Sleep(300);

            Result fast = Transfer(stream => ScriptedAgent.Write(stream, ScriptedAgent.Packet("<Fast/>")));

            Assert.Equal("<Fast/>", fast.ResultData);
            Assert.Equal("<Slow/>", (await slow).ResultData);
        }
    }
}

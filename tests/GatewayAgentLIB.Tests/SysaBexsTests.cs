using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using RalriNia.GatewayAgent.GatewayAgentLIB.SysaBexs;
using Xunit;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Tests
{
    public class SysaBexsTests
    {
        [Fact]
        public void HeaderBuiltForAPayloadParsesBackToItsLengthAndType()
        {
            byte[] header = (byte[])TransactionHeader.CreateTransactionHeaderForDataToSend(new byte[300], 17).ResultObject;

            TransactionHeader.TransactionSocketHeader parsed = (TransactionHeader.TransactionSocketHeader)TransactionHeader.ParseRegisterHeader(header).ResultObject;
            Assert.Equal(24, header.Length);
            Assert.Equal(300u, parsed.PacketLength);
            Assert.Equal(17u, parsed.MessageType);
        }

        [Fact]
        public void RegistrationPacketHoldsHeadUserNameAndBinarySid()
        {
            string uid = File.ReadAllLines("/proc/self/status").First(l => l.StartsWith("Uid:")).Split('\t')[1];
            SecurityIdentifier sid = new SecurityIdentifier("S-1-22-1-" + uid);
            byte[] sidBytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(sidBytes, 0);

            Result result = Register.CreateRegisterPosition();

            Assert.True(result.OperationSucceeded, result.ResultMessage);
            byte[] packet = (byte[])result.ResultObject;
            Assert.Equal(24 + 200 + sidBytes.Length, packet.Length);
            Assert.Equal(new byte[] { 1, 0, 1, 0 }, packet.Take(4));
            Assert.Equal((uint)sidBytes.Length, BitConverter.ToUInt32(packet, 20));
            Assert.Equal(Environment.UserName, Encoding.Unicode.GetString(packet, 24, 200).TrimEnd('\0'));
            Assert.Equal(sidBytes, packet.Skip(224));
        }
    }
}

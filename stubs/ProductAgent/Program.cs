// Stand-in for the product agent, a separate program that is not part of this repository. It listens
// on 127.0.0.1 at the port given as its argument and speaks the SysaBexs socket protocol as CSysaBexs
// does: a registration (24-byte header, then the registration packet) that it answers with a header
// and the packet's version head, then one transaction (UTF-16, two closing NULs) that it answers with
// the same command, return code 0 and a message that names the command and the registered user.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using RalriNia.GatewayAgent.GatewayAgentLIB.SysaBexs;
using RalriNia.GatewayAgent.GatewayAgentLIB.Xml;

namespace RalriNia.GatewayAgent.ProductAgent
{
    public static class Program
    {
        private const int HeaderSize = 24;
        private const int UserNameOffset = 24;
        private const int UserNameSize = 200;
        private const int MessageTypeRegisterAnswer = 0x42;
        private const int MessageTypeUser = 0x1;

        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("product agent listening on 127.0.0.1:{0}", args[0]);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Serve(client.GetStream());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("connection failed: {0}", ex.Message);
                    }
                }
            }
        }

        private static void Serve(NetworkStream stream)
        {
            byte[] registration = ReadPacket(stream);
            string user = Encoding.Unicode.GetString(registration, UserNameOffset, UserNameSize).TrimEnd('\0');
            byte[] versionHead = new byte[HeaderSize];
            Array.Copy(registration, versionHead, HeaderSize);
            WritePacket(stream, versionHead, MessageTypeRegisterAnswer);

            string received = Encoding.Unicode.GetString(ReadPacket(stream)).TrimEnd('\0');
            Transaction transaction = new Transaction(received);
            Console.WriteLine("{0} from {1}: {2}", transaction.Command, user, received);
            string message = string.Format("{0} done by the product agent for {1}", transaction.Command, user);
            WritePacket(stream, Helper.ConvertStringToUnicodeByteArray(new Transaction(0, message, transaction.Command).ToString()), MessageTypeUser);
        }

        internal static byte[] ReadPacket(Stream stream)
        {
            byte[] header = ReadExactly(stream, HeaderSize);
            TransactionHeader.TransactionSocketHeader parsed = (TransactionHeader.TransactionSocketHeader)TransactionHeader.ParseRegisterHeader(header).ResultObject;
            return ReadExactly(stream, (int)parsed.PacketLength);
        }

        private static byte[] ReadExactly(Stream stream, int length)
        {
            byte[] buffer = new byte[length];
            for (int read = 0, got; read < length; read += got)
            {
                got = stream.Read(buffer, read, length - read);
                if (got == 0)
                {
                    throw new EndOfStreamException("the gateway agent closed the connection");
                }
            }
            return buffer;
        }

        private static void WritePacket(Stream stream, byte[] payload, int messageType)
        {
            byte[] header = (byte[])TransactionHeader.CreateTransactionHeaderForDataToSend(payload, messageType).ResultObject;
            byte[] packet = new byte[header.Length + payload.Length];
            header.CopyTo(packet, 0);
            payload.CopyTo(packet, header.Length);
            stream.Write(packet, 0, packet.Length);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using RalriNia.GatewayAgent.GatewayAgentLIB.SysaBexs;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Tests
{
    internal static class Network
    {
        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        internal static void WaitUntilListening(int port)
        {
            for (int i = 0; i < 100 && !IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == port); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>Sends a transaction as a client of the gateway agent does; null when no answer comes.</summary>
        internal static XmlDocument Send(int port, string transaction)
        {
            string answer;
            using (NetTcpClient client = new NetTcpClient())
            {
                answer = client.SendDataToHostAndReceiveAnswer("localhost", port, transaction);
            }
            if (answer == null)
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(answer);
            return document;
        }
    }

    /// <summary>
    /// The stand-in product agent on a free port; what it prints is kept in Output.
    /// </summary>
    public sealed class ProductAgentFixture
    {
        public ProductAgentFixture()
        {
            Port = Network.FreePort();
            Output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(Output));
            new Thread(() => ProductAgent.Program.Main(new[] { Port.ToString() })) { IsBackground = true }.Start();
            Network.WaitUntilListening(Port);
        }

        public int Port { get; private set; }

        public StringWriter Output { get; private set; }
    }

    /// <summary>
    /// A product agent for one connection: it answers the registration and reads the transaction as the
    /// stand-in does, then writes the test's reply and keeps the connection until the other side closes it.
    /// </summary>
    internal static class ScriptedAgent
    {
        internal static int Start(Action<NetworkStream> reply)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        listener.Stop();
                        NetworkStream stream = client.GetStream();
                        ProductAgent.Program.ReadPacket(stream);
                        Write(stream, Packet(new byte[24], 24));
                        ProductAgent.Program.ReadPacket(stream);
                        reply(stream);
                        while (stream.Read(new byte[4096], 0, 4096) > 0)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>A header that announces <paramref name="announced"/> bytes, then the payload.</summary>
        internal static byte[] Packet(byte[] payload, int announced)
        {
            byte[] header = (byte[])TransactionHeader.CreateTransactionHeaderForDataToSend(new byte[announced], 1).ResultObject;
            return header.Concat(payload).ToArray();
        }

        internal static byte[] Packet(string text)
        {
            byte[] payload = SysaBexs.Helper.ConvertStringToUnicodeByteArray(text);
            return Packet(payload, payload.Length);
        }

        internal static void Write(NetworkStream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

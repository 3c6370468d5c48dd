using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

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
}

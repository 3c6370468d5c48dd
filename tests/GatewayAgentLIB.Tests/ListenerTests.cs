/*
 * Runs the gateway agent end to end over loopback TCP. Each test starts a MainListener on a free
 * port, sends transactions through NetTcpClient as a client would, and checks the XML answer. The
 * shared ProductAgentFixture supplies a product agent on its own port, so relayed transactions and
 * sendcommand runs reach a real socket. Tests that need the relay to fail point PortOfProductAgent
 * at a port that was just freed, where nothing listens.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Tests
{
    public class ListenerTests : IClassFixture<ProductAgentFixture>
    {
        private readonly ProductAgentFixture agent;

        public ListenerTests(ProductAgentFixture agent)
        {
            this.agent = agent;
            // SocketTimeout is static, so it holds for every test of this class. The short value
            // bounds the tests that wait for an answer that never comes.
            SettingsClass.SocketTimeout = 3000;
        }

        /// <summary>
        /// The port goes into SettingsClass.GatewayAgentPort before the listener is created and
        /// started. The finally stops the listener even when an assertion inside use throws, so a
        /// failed test does not leave it listening.
        /// </summary>
        private static void WithListener(Action<int> use)
        {
            int port = Network.FreePort();
            SettingsClass.GatewayAgentPort = port;
            MainListener listener = new MainListener();
            listener.StartListenerThread();
            // The listener may not be bound yet when StartListenerThread returns, so this polls
            // the active TCP listeners. It gives up silently after 100 tries of 100 ms, about ten
            // seconds.
            Network.WaitUntilListening(port);
            try
            {
                use(port);
            }
            finally
            {
                listener.StopTcpListenerThread();
            }
        }

        /// <summary>
        /// Paths are relative to the root Transaction element. A missing node makes
        /// SelectSingleNode return null, so the test fails with a NullReferenceException rather
        /// than an assertion message.
        /// </summary>
        private static string Text(XmlDocument answer, string path)
        {
            return answer.SelectSingleNode("/Transaction/" + path).InnerText;
        }

        [Fact]
        public void TransactionForAProductAgentThatIsNotThereComesBackAs998()
        {
            WithListener(port =>
            {
                // The product agent's port is a freed port, so the relay cannot connect. The
                // listener still answers: return code 998, with the command name kept from the
                // request.
                XmlDocument answer = Network.Send(port, string.Format(
                    "<Transaction><Command Name=\"GetData\"><Guid>{0}</Guid></Command><PortOfProductAgent>{1}</PortOfProductAgent></Transaction>",
                    Guid.NewGuid(), Network.FreePort()));

                Assert.Equal("998", Text(answer, "ReturnCode"));
                Assert.Equal("GetData", Text(answer, "Command/@Name"));
            });
        }

        [Fact]
        public void TransactionWithoutCommandGetsNoAnswer()
        {
            // Network.Send yields null only when the client gets no answer, so a transaction
            // without a Command must go unanswered rather than drawing an error reply.
            WithListener(port => Assert.Null(Network.Send(port, "<Transaction><ReturnCode>0</ReturnCode></Transaction>")));
        }

        [Fact]
        public void StoppedListenerRefusesConnections()
        {
            int stoppedPort = 0;
            // The port is captured inside use and tried only after WithListener has stopped the
            // listener. The refusal shows the socket is closed by the time StopTcpListenerThread
            // returns.
            WithListener(port => stoppedPort = port);

            SocketException refused = Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", stoppedPort).Close());
            Assert.Equal(SocketError.ConnectionRefused, refused.SocketErrorCode);
        }

        [Fact]
        public void GetVersionInfoIsAnsweredWithTheOperatingSystemsVersion()
        {
            // Keeps the leading three dot-separated numbers of the kernel release, so a release
            // a.b.c-suffix gives a.b.c. The test reads /proc, so it runs on Linux only.
            string release = Regex.Match(File.ReadAllText("/proc/sys/kernel/osrelease"), @"^\d+\.\d+\.\d+").Value;

            WithListener(port =>
            {
                XmlDocument answer = Network.Send(port, "<Transaction><Command Name=\"GetVersionInfo\"/></Transaction>");

                Assert.Equal("0", Text(answer, "ReturnCode"));
                Assert.Equal(release, Text(answer, "ReturnData/TargetOSVersion"));
                Assert.Contains(release, Text(answer, "ReturnData/TargetOSInformation"));
                Assert.Equal("false", Text(answer, "ReturnData/TargetIsServer"));
            });
        }

        [Fact]
        public void TransactionIsRelayedFromTheProductAgent()
        {
            WithListener(port =>
            {
                // The fixture's agent echoes the command with return code 0 and a message naming
                // the registered user. Finding the current user name in the answer shows that the
                // registration packet carried it.
                XmlDocument answer = Network.Send(port, string.Format(
                    "<Transaction><Command Name=\"AddJob\"><Job Name=\"Inventory\"/></Command><PortOfProductAgent>{0}</PortOfProductAgent></Transaction>",
                    agent.Port));

                Assert.Equal("0", Text(answer, "ReturnCode"));
                Assert.Equal("AddJob", Text(answer, "Command/@Name"));
                Assert.Contains(Environment.UserName, Text(answer, "ReturnMessage"));
            });
        }

        [Fact]
        public void SendCommandDeliversTheFilesTransactionToTheProductAgent()
        {
            // Console output is captured process-wide and shared by all tests. The GUID marker
            // makes this transaction recognisable there, and the captured output is the only sign
            // that SendCommand delivered it.
            string marker = Guid.NewGuid().ToString();
            string file = Path.GetTempFileName();
            File.WriteAllText(file, string.Format(
                "<Transaction><Command Name=\"GetData\"><Guid>{0}</Guid></Command><PortOfProductAgent>{1}</PortOfProductAgent></Transaction>",
                marker, agent.Port));

            ProcessCallToProductAgent.SendCommand(file);

            Assert.Contains(marker, agent.Output.ToString());
        }

        [Fact]
        public void SendCommandWithoutPortOfProductAgentThrows()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<Transaction><Command Name=\"Sync\"/></Transaction>");

            // Assert.Throws matches the exact type, so SendCommand must throw a plain Exception,
            // not a subclass.
            Exception thrown = Assert.Throws<Exception>(() => ProcessCallToProductAgent.SendCommand(file));
            Assert.Equal("Port of product agent not provided", thrown.Message);
        }

        [Fact]
        public void SendCommandToAProductAgentThatIsNotThereThrows()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, string.Format("<Transaction><Command Name=\"Sync\"/><PortOfProductAgent>{0}</PortOfProductAgent></Transaction>", Network.FreePort()));

            Exception thrown = Assert.Throws<Exception>(() => ProcessCallToProductAgent.SendCommand(file));
            // Only the prefix is checked, so the text after it may vary.
            Assert.StartsWith("(8)", thrown.Message);
        }

        [Fact]
        public void ClientThatCannotConnectThrows()
        {
            using (NetTcpClient client = new NetTcpClient())
            {
                // The connect failure must surface as a SocketException rather than as the null
                // answer that Network.Send treats as silence.
                Assert.Throws<SocketException>(() => client.SendDataToHostAndReceiveAnswer("localhost", Network.FreePort(), "<Transaction/>"));
            }
        }

        [Fact]
        public void ClientsAreServedOnceTheThreadPoolHasFreeWorkersAgain()
        {
            // Caps the pool at its minimum worker count and fills every free worker with an item
            // that blocks on release. The listener then starts while no worker is free, and must
            // still serve the client once the workers are released and the cap is restored.
            int maxWorkers, maxIo, minWorkers, free, unused;
            ThreadPool.GetMaxThreads(out maxWorkers, out maxIo);
            ThreadPool.GetMinThreads(out minWorkers, out unused);
            ManualResetEvent release = new ManualResetEvent(false);
            try
            {
                // SetMaxThreads returns false for a value below the minimum, so minWorkers is the
                // lowest cap it accepts.
                Assert.True(ThreadPool.SetMaxThreads(minWorkers, maxIo));
                // Waiting on started before reading the free count again makes sure each queued
                // item really holds a worker. Without it the loop could queue more items than
                // there are workers.
                for (ThreadPool.GetAvailableThreads(out free, out unused); free > 0; ThreadPool.GetAvailableThreads(out free, out unused))
                {
                    ManualResetEvent started = new ManualResetEvent(false);
                    ThreadPool.QueueUserWorkItem(_ => { started.Set(); release.WaitOne(); });
                    started.WaitOne();
                }

                WithListener(port =>
                {
                    // Gives the listener time to meet the starved pool before the workers come
                    // free.
                    Thread.Sleep(500);
                    release.Set();
                    ThreadPool.SetMaxThreads(maxWorkers, maxIo);

                    Assert.NotNull(Network.Send(port, "<Transaction><Command Name=\"GetVersionInfo\"/></Transaction>"));
                });
            }
            finally
            {
                // Restores the pool even if an assertion failed. The pool is process-wide, and
                // left capped and blocked it would stall every later test.
                release.Set();
                ThreadPool.SetMaxThreads(maxWorkers, maxIo);
            }
        }
    }
}

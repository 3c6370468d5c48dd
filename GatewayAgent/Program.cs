using System;
using System.Threading;
using RalriNia.GatewayAgent.GatewayAgentLIB;

namespace RalriNia.GatewayAgent
{
    /// <summary>
    /// Starts the gateway agent: with no argument it listens until Ctrl+C,
    /// "sendcommand &lt;file&gt;" sends the file's transaction to the product agent.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Helper.RemoveLeadingCrap(args, new[] { '-', '/' });

            if (args.Length == 2 && args[0].Equals("sendcommand", StringComparison.OrdinalIgnoreCase))
            {
                ProcessCallToProductAgent.SendCommand(args[1]);
                return 0;
            }
            if (args.Length != 0)
            {
                Console.Error.WriteLine("usage: GatewayAgent [sendcommand <file>]");
                return 1;
            }

            MainListener listener = new MainListener();
            // Not disposed: a second Ctrl+C while the listener stops still sets it.
            ManualResetEvent cancelled = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                cancelled.Set();
            };
            listener.StartListenerThread();
            cancelled.WaitOne();
            listener.StopTcpListenerThread();
            listener.Dispose();
            return 0;
        }
    }
}

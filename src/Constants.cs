using System.Globalization;
using System.Reflection;
using RalriNia.GatewayAgent.GatewayAgentLIB.Properties;

namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    /// <summary>
    /// Values the gateway agent falls back on; the defaults come from the resources.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The major version of the program that runs; the registry path ends in it.
        /// </summary>
        internal static int MajorEntryAssemblyVersion
        {
            get { return Assembly.GetEntryAssembly().GetName().Version.Major; }
        }

        internal static int GatewayAgentDefaultListeningPort
        {
            get { return int.Parse(Resources.DefaultGatewayAgentPort, CultureInfo.InvariantCulture); }
        }

        internal static int GatewayAgentDefaultListeningSslPort
        {
            get { return int.Parse(Resources.DefaultGatewayAgentSSLPort, CultureInfo.InvariantCulture); }
        }

        internal static string DefaultSocketTimeOutInMilliseconds
        {
            get { return Resources.SocketTimeOutInMilliSecondsDefaultValue; }
        }
    }
}

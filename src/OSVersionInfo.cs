using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    /// <summary>
    /// Reads the operating system's version through kernel32's GetVersionEx.
    /// </summary>
    internal static class OSVersionInfo
    {
        private const byte VER_NT_WORKSTATION = 1;

        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        internal static OSVERSIONINFOEX OSInfo
        {
            get
            {
                OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
                osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
                if (!GetVersionEx(ref osVersionInfo))
                {
                    throw new InvalidOperationException("GetVersionEx failed");
                }
                return osVersionInfo;
            }
        }

        /// <summary>
        /// Every product type other than workstation is a server or a domain controller.
        /// </summary>
        internal static bool GetIfServer(OSVERSIONINFOEX osVersionInfo)
        {
            return osVersionInfo.wProductType != VER_NT_WORKSTATION;
        }

        /// <summary>
        /// The platform's name with the version and the CSD version, e.g. "Win32NT 6.1.7601 Service Pack 1".
        /// </summary>
        internal static string GetFullOSNameVersionInfo(OSVERSIONINFOEX osVersionInfo)
        {
            string platform = Enum.GetName(typeof(PlatformID), osVersionInfo.dwPlatformId) ?? "Unknown";
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", platform, FormatVersion(osVersionInfo), osVersionInfo.szCSDVersion).Trim();
        }

        internal static string RetrieveVersionNumber()
        {
            return FormatVersion(OSInfo);
        }

        private static string FormatVersion(OSVERSIONINFOEX osVersionInfo)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", osVersionInfo.dwMajorVersion, osVersionInfo.dwMinorVersion, osVersionInfo.dwBuildNumber);
        }
    }
}

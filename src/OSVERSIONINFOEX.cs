/*
 * Mirrors the Win32 OSVERSIONINFOEX record as a plain value type whose fields follow the native
 * order, so it can be marshaled to and from native version queries.
 */
using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using RalriNia.GatewayAgent.GatewayAgentLIB;

namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    public struct OSVERSIONINFOEX
    {
        public int dwOSVersionInfoSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        /// <summary>
        /// Marshaled as a fixed inline character buffer of 128 elements rather than as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public short wServicePackMajor;
        public short wServicePackMinor;
        public short wSuiteMask;
        public byte wProductType;
        public byte wReserved;

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

/*
 * Declares two advapi32 imports: ConvertStringSidToSid turns a textual SID into a native SID
 * pointer, and GetLengthSid gives that SID's length in bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.SysaBexs
{
    /// <summary>
    /// advapi32's SID functions
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("advapi32.dll")]
        internal static extern bool ConvertStringSidToSid(string stringSid, ref IntPtr sid);

        [DllImport("advapi32.dll")]
        internal static extern int GetLengthSid(IntPtr sid);
    }
}

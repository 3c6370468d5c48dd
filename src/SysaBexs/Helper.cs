using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.SysaBexs
{
    internal static class Helper
    {
        /// <summary>
        /// Convert a SID string to a byte array.
        /// </summary>
        internal static byte[] ConvertSIDStringToSID(string SID)
        {
            // Create a Win32 SID based on the string representation.
            IntPtr sidPtr = IntPtr.Zero;
            // On success sidPtr points to a native SID; GetLengthSid bytes are copied into a
            // managed array before the native memory is freed. On failure null is returned.
            if (NativeMethods.ConvertStringSidToSid(SID, ref sidPtr))
            {
                // The GetLengthSid Win32 API returns the length in bytes of a SID.
                int length = NativeMethods.GetLengthSid(sidPtr);
                byte[] sidBytes = new byte[length];
                Marshal.Copy(sidPtr, sidBytes, 0, length);
                
                // Don't forget to free the Win32 SID!
                Marshal.FreeHGlobal(sidPtr);
                
                return sidBytes;
            }
            Marshal.FreeHGlobal(sidPtr);
            return null;
        }

        /// <summary>
        /// Convert a String to byte array in Unicode format
        /// Terminate with 2 Nulls
        /// </summary>
        internal static byte[] ConvertStringToUnicodeByteArray(string _strToConvert)
        {
            byte[] unicodeBytesArray = Encoding.Unicode.GetBytes(_strToConvert);
            // The new array is zero-filled and two bytes longer, so the last two bytes form the
            // UTF-16 terminator. For example, "ab" gives 4 bytes plus 2, 6 in all.
            byte[] unicodeBytesArrayWith2Nulls = new byte[unicodeBytesArray.Length + 2];
            unicodeBytesArray.CopyTo(unicodeBytesArrayWith2Nulls, 0);
            return unicodeBytesArrayWith2Nulls;
        }
    }
}

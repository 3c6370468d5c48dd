/*
 * Builds the binary registration packet for the current Windows user. CreateRegistrationPacket
 * fills a regSocket value with version 1, zero key fields, the user's SID bytes and the account
 * name as UTF-16LE, then writes the fields one by one with a BinaryWriter. The packet is returned
 * as the byte payload of a succeeded Result, and any exception yields a failed Result instead.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using RalriNia.GatewayAgent.GatewayAgentLIB;
using System.IO;
using RalriNia.GatewayAgent.Utils;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.SysaBexs
{
    internal static class Register
    {
        /// <summary>
        /// The struct only groups values; it is never marshaled, since the packet bytes come from
        /// the explicit writes below.
        /// </summary>
        [StructLayout(LayoutKind.Auto, Pack = 1, CharSet = CharSet.Unicode)]
        private struct regSocket
        {
            internal UInt16 wVersion;
            internal UInt16 wVersionCompatible;
            internal UInt64 pPrivateKey;
            internal UInt64 pPublicKey;
            internal UInt32 ulSIDLength;
            internal byte[] szUserName;
            internal byte[] SID;
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 10)]
            internal byte[] dummy;
        };

        internal static Result CreateRegistrationPacket()
        {
            LogClass.GeneralLog.WriteToLog("-->");
            try
            {
                regSocket regbytes = new regSocket();
                System.Security.Principal.WindowsIdentity currentidentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.SecurityIdentifier userSID = currentidentity.User;
                regbytes.pPrivateKey = 0;
                regbytes.pPublicKey = 0;

                regbytes.wVersion = 0x1;
                regbytes.wVersionCompatible = 0x1;

                // The SID length written later is the SecurityIdentifier's BinaryLength, taken
                // separately from the converted byte array.
                regbytes.SID = Helper.ConvertSIDStringToSID(userSID.ToString());
                regbytes.ulSIDLength = (UInt32)userSID.BinaryLength;

                // The name field is a fixed 200 bytes, room for 100 UTF-16 characters; unused
                // bytes stay zero, so the receiver sees a zero-padded name.
                regbytes.szUserName = new byte[200];

                LogClass.GeneralLog.WriteToLog(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Erstelle SID als byte array {0}", currentidentity.User));
                int j = 0;
                // Each character is encoded through its own stream; j advances by 2 per character,
                // so character i lands at bytes 2i and 2i+1.
                for (int i = 0; i < currentidentity.Name.Length; i++)
                {
                    using (MemoryStream m = new MemoryStream())
                    {
                        using (BinaryWriter writer = new BinaryWriter(m, System.Text.Encoding.Unicode))
                        {
                            writer.Write(currentidentity.Name[i]);
                            // Both bytes of each UTF-16LE character are copied, so 'A' becomes
                            // 0x41, 0x00.
                            regbytes.szUserName[j] = m.ToArray()[0];
                            regbytes.szUserName[j + 1] = m.ToArray()[1];
                            writer.Close();
                        }
                        m.Close();
                    }
                    j += 2;
                }
                LogClass.GeneralLog.WriteToLog(string.Format(System.Globalization.CultureInfo.InvariantCulture, "SID als byte array: {0}", regbytes.szUserName));

                LogClass.GeneralLog.WriteToLog("Erstelle das zu sendende Byte array");
                byte[] registrationPacket;
                using (MemoryStream mem = new MemoryStream())
                {
                    // BinaryWriter writes integers little-endian and byte arrays as raw bytes
                    // without a length prefix, and no strings or chars are written, so the Default
                    // encoding has no effect. Layout: 2+2+8+8+4 gives 24 header bytes, then the
                    // 200 name bytes from offset 24, then the SID from offset 224.
                    using (BinaryWriter writer = new BinaryWriter(mem, System.Text.Encoding.Default))
                    {
                        writer.Write(regbytes.wVersion);
                        writer.Write(regbytes.wVersionCompatible);
                        writer.Write(regbytes.pPrivateKey);
                        writer.Write(regbytes.pPublicKey);
                        writer.Write(regbytes.ulSIDLength);
                        writer.Write(regbytes.szUserName);
                        writer.Write(regbytes.SID);
                        writer.Close();
                    }
                    registrationPacket = mem.ToArray();
                    LogClass.GeneralLog.WriteToLog(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Das zu sendende bytearray: {0}", registrationPacket));
                    mem.Close();
                }

                return new Result(Result.OperationResult.Succeeded, string.Empty, string.Empty, registrationPacket);
            }
            catch (Exception ex)
            {
                LogClass.GeneralLog.LogException(ex, 1004, false);
                return new Result(Result.OperationResult.Failed, ex.Message);
            }
        }
    }
}

/*
 * Converts between raw bytes and the fixed-size header that precedes each socket transaction.
 * ParseRegisterHeader overlays received bytes onto TransactionSocketHeader through a pinned
 * handle, and CreateTransactionHeaderForDataToSend writes a header for an outgoing payload one
 * field at a time. Both report through Result, which carries the struct or the header bytes on
 * success and the exception message on failure.
 */
using System.Runtime.InteropServices;
using System;
using System.IO;
using System.Text;
using static RalriNia.GatewayAgent.Utils.LogClass;
using System.Diagnostics.CodeAnalysis;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.SysaBexs
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal static class TransactionHeader
    {
        /// <summary>
        /// Pack = 1 with six uint fields gives a 24-byte layout with no padding. That is the same
        /// byte sequence CreateTransactionHeaderForDataToSend writes, so the two methods match only
        /// while the field order and types stay as they are.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        [SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", Justification = "From the C DLL")]
        [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "From the C DLL")]
        internal struct TransactionSocketHeader
        {
            
            internal uint PacketLength;
            internal uint MessageType;

            /// <summary>
            /// Do not use these 4 below.
            /// They are Memory Pointers from the C++ DLL
            /// </summary>
            internal uint dwSndRcvEventIndex;			// DWORD index to send and receive events.
            internal uint dwpReceiveBufferIndex;		// DWORD index to buffer address.
            internal uint dwpReceiveBufferLengthIndex;	// DWORD index to cbBuffer.
            internal uint lSendReceiveIndex;			// DWORD index to LONG lSndRcv.
        }

        internal static Result ParseRegisterHeader(byte[] headerToParse)
        {
            GeneralLog.WriteToLog("-->");
            try
            {
                // Pinning stops the garbage collector from moving the array while PtrToStructure
                // copies its first 24 bytes into the struct; the struct is a copy, so the handle
                // can be freed right after.
                GCHandle handle = GCHandle.Alloc(headerToParse, GCHandleType.Pinned);
                TransactionSocketHeader th = (TransactionSocketHeader)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(TransactionSocketHeader));
                handle.Free();

                GeneralLog.WriteToLog("<--");
                return new Result(Result.OperationResult.Succeeded, string.Empty, string.Empty, th);
            }
            catch(Exception ex)
            {
                GeneralLog.LogException(ex, 1024, false);
                GeneralLog.WriteToLog("<--");
                return new Result(Result.OperationResult.Failed, ex.Message);
            }
        }

        internal static Result CreateTransactionHeaderForDataToSend(byte[] dataToSend, int messageType)
        {
            try
            {
                TransactionSocketHeader sh = new TransactionSocketHeader();
                sh.PacketLength = (uint)dataToSend.Length;
                sh.MessageType = (uint)messageType;

                // Example: a 100-byte payload with message type 3 gives 64 00 00 00, then 03 00 00
                // 00, then 16 zero bytes, because BinaryWriter writes each uint as four
                // little-endian bytes and the four index fields of a new struct are zero.
                MemoryStream ms = new MemoryStream();
                using (BinaryWriter bw = new BinaryWriter(ms, Encoding.Default))
                {
                    bw.Write(sh.PacketLength);
                    bw.Write(sh.MessageType);

                    bw.Write(sh.dwSndRcvEventIndex);
                    bw.Write(sh.dwpReceiveBufferIndex);
                    bw.Write(sh.dwpReceiveBufferLengthIndex);
                    bw.Write(sh.lSendReceiveIndex);

                    bw.Close();
                }
                // ToArray still returns the written bytes after closing the writer has also closed
                // the stream.
                byte[] headerBytes = ms.ToArray();
                ms.Close();
                return new Result(Result.OperationResult.Succeeded, string.Empty, string.Empty, headerBytes);
            }
            catch (System.Exception ex)
            {
                return new Result(Result.OperationResult.Failed, ex.Message);
            }
        }
    }
}

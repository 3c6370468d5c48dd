using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using static RalriNia.GatewayAgent.Utils.LogClass;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.SysaBexs
{
/// <summary>
/// class for socket operations
/// </summary>
#region sockethandling

internal sealed class CSysaBexs : IDisposable
{
    private const int SYSABEX_CONNECTION_FAILED = 0x8;
    private const int SYSABEX_CREATING_HEADER_FOR_TRANSACTION = 0x400;
    private const int SYSABEX_CREATING_REGISTRATION_FAILED = 0x40;
    private const int SYSABEX_CREATING_TRANSACTIONHEADER_FAILED = 0x80;
    private const int SYSABEX_DEFAULT_BUFFER_SIZE = 0x1000;
    private const int SYSABEX_FAILED_CONVERTING_REGISTRATION_ANSWER = 0x200;
    private const int SYSABEX_FAILED_SENDING_REGISTRATION_PACKET = 0x800;
    private const int SYSABEX_HEADER_SIZE = 0x18;
    private const int SYSABEX_MSG_RECEIVING_FAILED = 0x20;    
    private const int SYSABEX_MSG_SENDING_FAILED = 0x10;
    private const int SYSABEX_RECEIVED_HEADER_HAS_WRONG_SIZE = 0x100;
    private const int MSGTYPE_QUESTION = 0x10;
    private const int MSGTYPE_REGISTER = 0x40;
    private const int MSGTYPE_SYS = 0x2;
    private const int MSGTYPE_USER = 0x1;    
    // Instance data
    private Socket m_workingSocket;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            GeneralLog.WriteToLog("<--");
            try
            {
                // The socket is closed whether or not it is still connected, so a dropped connection
                // or a failed connect attempt releases it too.
                if (this.m_workingSocket != null)
                {
                    this.m_workingSocket.Close();
                    m_workingSocket = null;
                }
            }
            catch (SocketException)
            {
                // Returning here skips the closing log line only; the exception is not passed on
                // to the caller.
                return;
            }
            GeneralLog.WriteToLog("-->");
        }
    }

    /// <summary>
    /// create an Socket and connect to the server
    /// </summary>    
    internal Result Connect(string host, int port)
    {

        GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "<-- {0} {1}", host, port));
        try
        {
            this.m_workingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Both timeouts apply only to the synchronous Send and Receive calls; BeginReceive
            // ignores ReceiveTimeout, so ReceiveData can wait without a limit.
            m_workingSocket.SendTimeout = SettingsClass.SocketTimeout;
            m_workingSocket.ReceiveTimeout = SettingsClass.SocketTimeout;            
            // Connect resolves the host name, and a resolution failure is reported as the same
            // connection failure code.
            this.m_workingSocket.Connect(host, port);
            if (m_workingSocket.Connected == false)
            {
                GeneralLog.WriteToLog("Verbindung fehlgeschlagen");
                return new Result(SYSABEX_CONNECTION_FAILED, string.Empty);     
            }
        }
        catch (SocketException ex)
        {
            GeneralLog.LogException(ex, 1006, false);
            GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture , "--> {0} {1}", "Verbindung fehlgeschlagen", ex.Message));
            return new Result(SYSABEX_CONNECTION_FAILED, ex.ErrorCode + " " + ex.Message);  
        }
        // register at the server
        Result result = DoRegistration();
        if (result.OperationFailed)
        {
            return result;
        }
        GeneralLog.WriteToLog("<--");
        return new Result(Result.OperationResult.Succeeded);
    }

    private Result DoRegistration()
    {
        Result result = Register.CreateRegistrationPacket();
        if (result.OperationFailed)
        {
            GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "--> {0}", "Registrierungspaket konnte nicht erstellt werden"));
            return new Result(SYSABEX_CREATING_REGISTRATION_FAILED, result.ResultMessage); 
        }
        byte[] registrationPacket = (byte[])result.ResultObject;

        // send the object to the server
        result = this.SendMSG(registrationPacket, MSGTYPE_REGISTER | MSGTYPE_QUESTION | MSGTYPE_SYS);
        if (result.OperationFailed)
        {
            GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "--> {0}", "Registrierungspaket konnte nicht gesendet werden"));
            return new Result(SYSABEX_FAILED_SENDING_REGISTRATION_PACKET, result.ResultMessage);
        }
        // receive the answer
        result = this.ReceiveMSG(SYSABEX_HEADER_SIZE);
        if (result.OperationFailed)
        {
            return result;
        }
        // get the header        
        byte[] registerAnswer = result.ResultObject as byte[];
        if (registerAnswer == null || registerAnswer.Length != SYSABEX_HEADER_SIZE)
        {
            GeneralLog.WriteToLog("der Empfangene Registrierungsheader ist NULL oder zu kurz");
            return new Result(SYSABEX_FAILED_CONVERTING_REGISTRATION_ANSWER, string.Empty);     
        }
        Result headerResult = TransactionHeader.ParseRegisterHeader(registerAnswer);
        if (headerResult.OperationFailed)
        {
            GeneralLog.WriteToLog("--> Konnte den Header der Antwort auf die Registrierung nicht parsen");
            return new Result(SYSABEX_RECEIVED_HEADER_HAS_WRONG_SIZE, headerResult.ResultMessage);
        }
        // A zero payload length in the registration answer is treated as a failed registration
        // rather than as an empty reply.
        if ((registerAnswer.Length == 0) || ((TransactionHeader.TransactionSocketHeader)headerResult.ResultObject).PacketLength == 0)
        {
            GeneralLog.WriteToLog("--> der Empfangene Header der Registrierungs Antwort  antwort hat die länge 0!");
            return new Result(SYSABEX_FAILED_CONVERTING_REGISTRATION_ANSWER, string.Empty);
        }
        long registerPayloadLength = ((TransactionHeader.TransactionSocketHeader)headerResult.ResultObject).PacketLength;
        // PacketLength is widened to long first, so values above int.MaxValue are rejected here
        // instead of wrapping negative in the int cast.
        if (registerPayloadLength < 0 || registerPayloadLength > int.MaxValue)
        {
            GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "--> ungültige Länge der Registrierungs Antwort: {0}", registerPayloadLength));
            return new Result(SYSABEX_RECEIVED_HEADER_HAS_WRONG_SIZE, string.Empty);
        }
        //und jetzt den payload der Antwort empfangen
        result = this.ReceiveMSG((int)registerPayloadLength);
        if (result.OperationFailed)
        {
            GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "--> Konnte die Registrierung nicht empfangen {0}", result.ResultMessage));
            return result;
        }
        return new Result( Result.OperationResult.Succeeded);     
    }

    /// <summary>
    /// this function receives data from the server
    /// </summary>
    /// <returns></returns>
    internal Result ReceiveData()
    {
        GeneralLog.WriteToLog("<--");
        Result result = ReceiveMSG(SYSABEX_HEADER_SIZE);
        // this is the length we have to receive
        // 1. the header
        if (result.OperationFailed)
        {
            GeneralLog.WriteToLog("--> Konnte den Header einer Message nicht empfangen");
            return result;
        }
        byte[] receivedHeader = result.ResultObject as byte[];
        if (receivedHeader == null)
        {
            GeneralLog.WriteToLog("--> der Empfangene Header ist NULL");
            return new Result(SYSABEX_RECEIVED_HEADER_HAS_WRONG_SIZE, string.Empty);
        }
        // The header is parsed only when exactly 24 bytes were returned, so a short read cannot be
        // parsed as a header.
        if (receivedHeader.Length != SYSABEX_HEADER_SIZE)
        {
            GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "--> Der Empfangene Header hat die falsche Größe: {0} statt {1}", receivedHeader.Length, SYSABEX_HEADER_SIZE));
            return new Result(SYSABEX_RECEIVED_HEADER_HAS_WRONG_SIZE, string.Empty);
        }
        // Transaction headers are parsed with the same routine as the registration header, so both
        // share one 24-byte layout.
        Result headerResult = TransactionHeader.ParseRegisterHeader(receivedHeader);
        if (headerResult.OperationFailed)
        {
            GeneralLog.WriteToLog("--> Header für die Konnte nicht geparsed werden");
            return new Result(SYSABEX_CREATING_HEADER_FOR_TRANSACTION, headerResult.ResultMessage);
        }
        // jetzt frage ich nach der Laenge des Pakets        
        TransactionHeader.TransactionSocketHeader tsh = (TransactionHeader.TransactionSocketHeader)headerResult.ResultObject;
        long packetLength = tsh.PacketLength;
        // Same range check as in registration: the payload length must fit in an int before
        // ReceiveMSGAsync can allocate for it.
        if (packetLength < 0 || packetLength > int.MaxValue)
        {
            GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "--> ungültige Paketlänge im Header: {0}", packetLength));
            return new Result(SYSABEX_RECEIVED_HEADER_HAS_WRONG_SIZE, string.Empty);
        }
        int length = (int)packetLength;
        GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "Payload für die Transaction: {0}", length));

        //2. the the payload of the transmission, is allocated dynamical
        result = this.ReceiveMSGAsync(length);
        // Padding NUL characters are stripped from the decoded text. This runs before the failure
        // check, so it also runs on failed results.
        result.ResultData = result.ResultData.Replace("\0", string.Empty);
        if (result.OperationFailed)
        {
            GeneralLog.WriteToLog("--> konnte die Transaktion nicht empfangen");
            return result;
        }
        GeneralLog.WriteToLog("-->");
        return new Result(Result.OperationResult.Succeeded, string.Empty, result.ResultData, null);
    }
    private Result ReceiveMSG(int LengthOfReceiveBuffer)
    {
        GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture , "<--  {0}", LengthOfReceiveBuffer));
        // if Lengthofreceivebuffer = 0, we don't know the length,
        //   got to set the default length !!
        if (LengthOfReceiveBuffer == 0)
        {
            LengthOfReceiveBuffer = SYSABEX_DEFAULT_BUFFER_SIZE;
        }

        //Create an array of size LengthOfReceiveBuffer
        byte[] workingBuffer;
        try
        {
            // ReceiveInChunks loops until the full count arrives or the peer closes, so bytes split
            // across TCP segments arrive whole and a short read gives a shorter array, never a zero
            // tail.
            workingBuffer = ReceiveInChunks(LengthOfReceiveBuffer);
        }
        catch (SocketException socketException)
        {
            GeneralLog.LogException(socketException, 1003, false);
            GeneralLog.WriteToLog("--> konnte buffer nicht empfangen");
            return new Result(SYSABEX_MSG_RECEIVING_FAILED, socketException.ErrorCode + " " + socketException.Message);
        }
        return new Result(Result.OperationResult.Succeeded, string.Empty, string.Empty,  workingBuffer);
    }

    private byte[] ReceiveInChunks(int totalLength)
    {
        using (MemoryStream received = new MemoryStream())
        {
            byte[] chunk = new byte[SYSABEX_DEFAULT_BUFFER_SIZE];
            int total = 0;
            while (total < totalLength)
            {
                // Each read is capped at the bytes still owed, so a chunk never takes bytes that
                // belong to the next message; for 10000 bytes the reads ask for 4096, 4096, then
                // 1808 at most.
                int read = this.m_workingSocket.Receive(chunk, 0, Math.Min(chunk.Length, totalLength - total), SocketFlags.None);
                if (read == 0)
                {
                    // A zero-byte read means the peer closed the connection; the loop stops and
                    // returns a shorter array than totalLength, so callers cannot rely on the
                    // length they asked for.
                    break;
                }
                received.Write(chunk, 0, read);
                total += read;
            }
            return received.ToArray();
        }
    }

    private ManualResetEvent dataReceived;

    internal class StateObject
    {
        internal long alreadyReceivedBytes = 0;
        internal long expectedBytes = 0;
        internal byte[] buffer;
        internal Socket workSocket = null;
        internal StringBuilder sb = new StringBuilder();
        // Keeps the first byte of a UTF-16 character whose bytes arrive in two reads.
        internal Decoder decoder = Encoding.Unicode.GetDecoder();
    }

    private Result ReceiveMSGAsync(int lengthOfReceiveBuffer)
    {
        GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture , "<--  {0}", lengthOfReceiveBuffer));
        // A payload length of 0 is an empty message: nothing is read, so the next message stays
        // in the socket.
        if (lengthOfReceiveBuffer == 0)
        {
            return new Result(Result.OperationResult.Succeeded, string.Empty, string.Empty, null);
        }
        // Each instance has its own event, so instances can receive on several threads at once.
        dataReceived = new ManualResetEvent(false);
        // prepare the Buffer
        StateObject stateObj = new StateObject();
        stateObj.workSocket = m_workingSocket;        
        stateObj.expectedBytes = lengthOfReceiveBuffer;
        // The buffer never exceeds 4096 bytes; larger payloads arrive over several chained
        // callbacks.
        stateObj.buffer = new byte[Math.Min(lengthOfReceiveBuffer, SYSABEX_DEFAULT_BUFFER_SIZE)];
        try
        {            
            AsyncCallback callback = new AsyncCallback(ReceiveCallback);  
            m_workingSocket.BeginReceive(stateObj.buffer, 0, stateObj.buffer.Length, SocketFlags.None, callback, stateObj);          
            // Blocks until the callback chain signals completion, end of stream or an error, but
            // no longer than the socket's receive timeout, which BeginReceive itself ignores.
            if (!dataReceived.WaitOne(m_workingSocket.ReceiveTimeout > 0 ? m_workingSocket.ReceiveTimeout : Timeout.Infinite))
            {
                GeneralLog.WriteToLog("--> Zeitüberschreitung beim Empfangen");
                return new Result(SYSABEX_MSG_RECEIVING_FAILED, "timeout");
            }
            // The callback chain has ended, so no callback signals the event any more.
            dataReceived.Close();
            GeneralLog.WriteToLog(string.Format("habe bekommen: {0}", stateObj.sb));
        }
        catch (SocketException socketException)
        {
            dataReceived.Set();
            GeneralLog.LogException(socketException, 1003, false);
            GeneralLog.WriteToLog("--> konnte buffer nicht empfangen");            
            return new Result(SYSABEX_MSG_RECEIVING_FAILED, socketException.ErrorCode + " " + socketException.Message);
        }
        // An error or an early close in the callback chain leaves the payload short.
        if (stateObj.alreadyReceivedBytes < stateObj.expectedBytes)
        {
            GeneralLog.WriteToLog("--> Nachricht unvollständig empfangen");
            return new Result(SYSABEX_MSG_RECEIVING_FAILED, string.Format(CultureInfo.InvariantCulture, "{0} of {1} bytes", stateObj.alreadyReceivedBytes, stateObj.expectedBytes));
        }
        return new Result(Result.OperationResult.Succeeded, string.Empty, stateObj.sb.ToString(), null);
    }

    void ReceiveCallback(IAsyncResult ar)
    {
        GeneralLog.WriteToLog("<--");
        try
        {
            StateObject state = (StateObject)ar.AsyncState;
                    Socket handler = state.workSocket;

            int bytesRead = handler.EndReceive(ar);
            if (bytesRead > 0)
            {
                state.alreadyReceivedBytes += bytesRead;
                    // There might be more data, so store the data received so far.
                char[] chars = new char[state.decoder.GetCharCount(state.buffer, 0, bytesRead)];
                state.decoder.GetChars(state.buffer, 0, bytesRead, chars, 0);
                state.sb.Append(chars);
                if (state.alreadyReceivedBytes < state.expectedBytes)
                {
                    // The next read asks only for the remaining bytes. With expectedBytes 5000 and
                    // a 4096 buffer, the second read asks for 904.
                    int nextChunk = (int)Math.Min(state.buffer.Length, state.expectedBytes - state.alreadyReceivedBytes);
                    // A fresh buffer is allocated for every chunk; a byte left over from an odd-sized
                    // read waits in the decoder.
                    state.buffer = new byte[state.buffer.Length];
                    handler.BeginReceive(state.buffer, 0, nextChunk, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);
                }
                else
                {
                    dataReceived.Set();
                }
            }
            else
            {
                // A zero-byte read means the peer has closed, so the waiting caller is released
                // and finds the payload short.
                dataReceived.Set();
            }
                }
        catch (SocketException exc)
        {
            GeneralLog.LogException(exc, 1003, false);
            // Every exit path must set the event, otherwise ReceiveMSGAsync would wait until its
            // timeout.
            dataReceived.Set(); // unblock the waiting sendreceive
                }
        catch (Exception ex)
        {
            GeneralLog.LogException(ex, 1003, false);
            dataReceived.Set(); // unblock the waiting sendreceive
                }
    }

    internal Result SendMSG(string msgToSend)
    {
        // string has to be converted and sent synchronuously            
        GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "<--  {0}", msgToSend));
        if (msgToSend == null)
        {
            throw new ArgumentNullException("msgToSend");
        }
        // zunächst umcodieren, da sonst die Umlaute falsch stehen!!!!!
        // erstmal alles in ein byte-feld holen!!

        byte[] byteArray = new byte[msgToSend.Length];
        int i = 0;
        foreach(char cha in msgToSend)
        {
            // Each char is cut to its low byte, so characters above U+00FF lose their high byte in
            // this copy.
            byteArray[i] = (byte)cha;
            i++;
        }
        // binden aus einem byte-feld in das andere wandeln und direkt
        // umcodieren, 850 war Dos Font, 1252 win-font
        byte[] convertedByteArray = Encoding.Convert(Encoding.GetEncoding(1252), Encoding.GetEncoding(850), byteArray);

        // self-check: get back the string to see what was changed
        Encoding dosCodePage = Encoding.GetEncoding(850);
        string convertedString = dosCodePage.GetString(convertedByteArray);
        GeneralLog.WriteToLog(convertedString);

        // the message itself is sent as unicode
        byte[] convertedUnicodeByteArray = Helper.ConvertStringToUnicodeByteArray(msgToSend);
        Result result = this.SendMSG(convertedUnicodeByteArray, 0);
        return result;
    }

    /// <summary>
    /// send MSG
    /// </summary>
    /// <param name="MsgToSend"></param> 
    /// <param name="MSGTYPE"></param>
    private Result SendMSG(byte[] MsgToSend, int MSGTYPE)
    {
        GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "<--  {0} {1}", MsgToSend, MSGTYPE));
        Result result = new Result(Result.OperationResult.Succeeded);
        
        if (MSGTYPE == 0)
        {
            // Type 0 stands for the default user question.
            MSGTYPE = MSGTYPE_QUESTION | MSGTYPE_USER;
        }

        // get the header for the transaction
        Result res = TransactionHeader.CreateTransactionHeaderForDataToSend(MsgToSend, MSGTYPE);
        if (res.OperationFailed)
        {
            GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "-->  Konnte Header nicht erstellen {0}", res.ResultMessage));
            return new Result(SYSABEX_CREATING_TRANSACTIONHEADER_FAILED, res.ResultMessage );
        }
        try
        {
            GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture , "sende daten {0}", res.ResultObject));                                         
            byte[] headerToSend = res.ResultObject as byte[];
            if (headerToSend == null)
            {
                return new Result(Result.OperationResult.Failed);
            }
            // Header and payload are joined into one buffer so they go out in a single Send call.
            byte[] sendBuffer = new byte [headerToSend.Length + MsgToSend.Length];
            headerToSend.CopyTo(sendBuffer, 0);
            MsgToSend.CopyTo(sendBuffer, headerToSend.Length);
            m_workingSocket.Send(sendBuffer, SocketFlags.None);            
        }
        catch (SocketException socketException)
        {
            GeneralLog.LogException(socketException, 1004, false);
            GeneralLog.WriteToLog("-->");
            result.ResultCode = SYSABEX_MSG_SENDING_FAILED;
            result.ResultMessage = socketException.ErrorCode + " " + socketException.Message;
        }
        catch (Exception ex)
        {
            GeneralLog.LogException(ex, 1004, false);
            GeneralLog.WriteToLog("-->");
            result.ResultCode = SYSABEX_MSG_SENDING_FAILED;
            result.ResultMessage = ex.Message ;                       
        }
        
        
        GeneralLog.WriteToLog("-->");
        return result;
    }
    }
#endregion
}

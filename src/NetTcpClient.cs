using System;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
using System.Threading;
using RalriNia.GatewayAgent.Utils;
using System.Globalization;

namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    /// <summary>
    /// Class to manage client connections via tcp
    /// </summary>
    class NetTcpClient : TcpClientClass,IDisposable
    {
        #region Private fields
        // the network stream of the open connection
        private NetworkStream m_netStream = null;
        #endregion
        #region public: implementations from inherited abstract class
        /// <summary>
        /// Checks wether the current tcpclient is secure or isnsecure
        /// </summary>
        /// <returns>true : if the client is suited to send sensible information thru intenet eg. proxy client</returns>
        /// <returns>false : if client is unsutied for this. e.g. normal tcp pc to pc communication</returns>
        public override bool IsSecure()
        {
            // Plain TCP with no encryption or authentication.
            return false;
        }
        #endregion

        #region protected: implementations from inherited abstract clas
        /// <summary>
        /// Receives Data a given network stream as string
        /// </summary>
        /// <returns>recieved data as string</returns>
        protected override String ReceiveData()
        {
            Result resultOfOp = new Result();
            resultOfOp.ResultOfOperation = Result.OperationResult.Succeeded;

            //for timeout
            long deadline = m_TimeOut + Environment.TickCount;

            // The deadline is a millisecond TickCount value.
            // E.g. TickCount 1,000,000 plus a 5000 ms timeout means polling until 1,005,000.
            while (Environment.TickCount < deadline)
            {
                // Polled every SleepTime ms rather than blocking, so detecting data can lag by up
                // to 100 ms.
                if (m_netStream.DataAvailable)
                {
                    // The reader is left undisposed; disposing a BinaryReader also closes the
                    // underlying m_netStream.
                    BinaryReader msg = new BinaryReader(m_netStream);
                    // ReadString expects a 7-bit-encoded length prefix followed by UTF-8 bytes,
                    // the same framing BinaryWriter.Write(string) produces in SendData. It blocks
                    // until the whole string arrives, bounded by ReceiveTimeout.
                    resultOfOp.ResultData = msg.ReadString();
                    // This counts characters, not bytes, so the logged "bytes" differs from the
                    // wire size for non-ASCII text.
                    int receivedBytes = resultOfOp.ResultData.Length;
                    LogClass.PacketLog.WriteToLog(string.Format(CultureInfo.CurrentCulture, "receiving data:{0}<------------------------------------<{1}{2}{3}<------------------------------------<{4}",
                        Environment.NewLine, Environment.NewLine, resultOfOp.ResultData, Environment.NewLine, Environment.NewLine));
                    LogClass.GeneralLog.WriteToLog(string.Format(CultureInfo.CurrentCulture, "//// receiving {0} bytes (see {1}) ////", receivedBytes, LogClass.PacketLog.Filename));
                    return resultOfOp.ResultData;
                }
                Thread.Sleep(SleepTime);
            }

            // A timeout throws nothing; it is only logged as an error, and the caller's normal
            // path still disconnects.
            resultOfOp.ResultOfOperation = Result.OperationResult.Failed;
            resultOfOp.ResultMessage = string.Format(CultureInfo.CurrentCulture, "{1} ({0})", TIMEOUT_RECEIVING_DATA, "time out waiting for client data");
            LogClass.GeneralLog.WriteToLog(resultOfOp.ResultMessage, LogEventType.Err);
            return resultOfOp.ResultData;
        }
        /// <summary>
        /// Sends Data over given network stream
        /// </summary>
        /// <param name="dataToSend"></param>
        protected override void SendData(string dataToSend)
        {
            //check for null
            if (dataToSend == null)
            {
                throw new Exception(FAILURE_ARGUMENTEXCEPTION.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }

            LogClass.PacketLog.WriteToLog(string.Format(CultureInfo.CurrentCulture, "sending data:{0}>------------------------------------>{1}{2}{3}>------------------------------------>{4}",
                Environment.NewLine, Environment.NewLine, dataToSend, Environment.NewLine, Environment.NewLine));
            // The logged count is the character count, not the encoded byte count.
            LogClass.GeneralLog.WriteToLog(string.Format(CultureInfo.CurrentCulture, "//// sending {0} bytes (see {1}) ////", dataToSend.Length, LogClass.PacketLog.Filename));
            BinaryWriter writer = new BinaryWriter(m_netStream);
            // Writes the length prefix and then the UTF-8 bytes; the peer must read the same
            // framing.
            writer.Write(dataToSend);
            // Both writer and stream are flushed so the request is on the wire before polling for
            // the reply.
            writer.Flush();
            m_netStream.Flush();
        }

        /// <summary>
        /// Disconnects the open tcp client
        /// </summary>
        protected override void Disconnect()
        {
            // Exceptions while closing are logged and not rethrown, because this also runs inside
            // the base class's catch block.
            try
            {
                //close network stream 
                if (m_netStream != null)
                {
                    // The stream is closed before the client that owns the socket.
                    m_netStream.Close();
                }

                //close client
                if (m_client != null)
                {
                    m_client.Close();
                }
            }
            catch (Exception ex)
            {
                LogClass.GeneralLog.LogException(ex, (int)GAMessageCode.EXPECTED_EXCEPTION_ON_ERROR, false);                
            }
        }


        /// <summary>
        /// Connects to given target host
        /// </summary>
        /// <param name="targetHostName">the host to connect to</param>
        /// <param name="port">the port to use</param>
        protected override void Connect(string targetHostName, int port)
        {
            LogClass.GeneralLog.WriteToLog(String.Format(CultureInfo.CurrentCulture, "{0}:{1}", targetHostName, port));

            //abort if no target host name was defined
            if (string.IsNullOrEmpty(targetHostName))
            {
                throw new Exception(FAILURE_ARGUMENTEXCEPTION.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }

            //allocate the tcp client
            m_client = new System.Net.Sockets.TcpClient();
            // The same timeout bounds each blocking read inside ReadString once data has started
            // to arrive.
            m_client.ReceiveTimeout = m_TimeOut;
            m_client.Connect(targetHostName, port);

            //get stream
            m_netStream = m_client.GetStream();
        }
        #endregion

        #region IDisposable Members
        
        /// <summary>
        /// Dispose the obejct
        /// </summary>
        public void Dispose()
        {
            // Call our helper method.
            // Specifying "true" signifies that
            // the object user triggered the cleanup.
            this.Dispose(true);
            // Now suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~NetTcpClient()
        {
            // With false nothing is closed, so the finalizer thread never touches the stream or
            // client.
            this.Dispose(false);
        }

        /// <summary>
        /// Worker method for both the finalizer and IDisposable.Dispose()
        /// implementation. The value for the "disposing" parameter must
        /// be "true" if called from the IDisposable.Dispose() method.
        /// Otherwise it must be "false".
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // only clean up when called from Dispose()
            if (disposing)
            {
                // close network stream
                if (m_netStream != null)
                {
                    // This can run after Disconnect has already closed both objects.
                    m_netStream.Close();
                }

                //close client
                if (m_client != null)
                {
                    m_client.Close();
                }

            }
        }
        #endregion
    }
}

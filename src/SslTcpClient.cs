/*
 * Carries text messages to and from a gateway agent over TCP wrapped in TLS, filling in the
 * transport steps of TcpClientClass. Connect opens the socket, wraps it in an SslStream and
 * authenticates the server against a fixed certificate name. SendData and ReceiveData then use
 * that stream, framing each message with the Resources.SslDataEnd marker. The stream and the
 * socket in m_client are shared state that Connect must set before any send or receive, and that
 * Disconnect or Dispose close.
 */
using System;
using System.Text;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Globalization;
using RalriNia.GatewayAgent.Utils;
using RalriNia.GatewayAgent.GatewayAgentLIB.Properties;

namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    internal class SslTcpClient : TcpClientClass, IDisposable
    {

        /// <summary>
        /// TLS stream over the socket's network stream; null until Connect succeeds, and every
        /// read, write and close goes through it.
        /// </summary>
        SslStream m_sslStream;


        public override bool IsSecure()
        {
            return true;
        }

        /// <summary>
        /// Certificate callback handed to the SslStream in Connect: any policy error, whether a
        /// missing certificate, a name mismatch or a chain problem, is logged and rejected, and a
        /// false result makes AuthenticateAsClient throw AuthenticationException.
        /// </summary>
        public static Boolean ValidateServerCertificate(Object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // precondition : SslPolicyErrors.None runned through, thus all other errors become an deny

            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            else
            {
                LogClass.GeneralLog.WriteToLog(String.Format(CultureInfo.InvariantCulture, "Certificate error: {0}",
                    sslPolicyErrors), LogEventType.Err);
                return false;
            }
        }

        /// <summary>
        /// Reads until the end marker appears in the decoded text or the peer closes the stream,
        /// and returns the text before the marker. The marker is searched in the whole accumulated
        /// text after each read, so a marker split across two reads is still found. Example: reads
        /// giving "abc" then "def" + marker + "xyz" return "abcdef" and drop "xyz". Without a
        /// marker, everything received is returned.
        /// </summary>
        protected override string ReceiveData()
        {
            StringBuilder build = new StringBuilder();
            string answer = string.Empty;
            byte[] inbuffer = new byte[4096];
            int bytes = -1;
            // One decoder for all reads keeps a character split across two reads whole.
            Decoder decoder = Encoding.UTF8.GetDecoder();       // Verwende UTF-8 Encoding


            do
            {
                // Blocks until data arrives; 0 means the peer closed the stream, and with the
                // receive timeout set in Connect a wait that runs out throws IOException instead.
                bytes = m_sslStream.Read(inbuffer, 0, inbuffer.Length);
                LogClass.GeneralLog.WriteToLog(String.Format(CultureInfo.InvariantCulture,
                   "Lese Stream: {0} bytes", bytes));

                // bereite Buffer für Ausgabe vor
                char[] chars = new char[decoder.GetCharCount(inbuffer, 0, bytes)];

                decoder.GetChars(inbuffer, 0, bytes, chars, 0);     // gibt Werte in chars zurück

                build.Append(chars);                                // Ausgabe im UTF-8 Format 
                answer = build.ToString();                          // alles in einen String geben

                int eobOffset = answer.IndexOf(Resources.SslDataEnd, StringComparison.OrdinalIgnoreCase);
                if (eobOffset != -1)
                {
                    LogClass.GeneralLog.WriteToLog("EOF erreicht");
                    answer = answer.Substring(0, eobOffset);
                    break;
                }

            } while (bytes != 0);      // bei 0 = empfange client abbrechen
            // Logs the whole buffer, including the marker and anything after it, not only the
            // returned answer.
            LogClass.GeneralLog.WriteToLog(String.Format(CultureInfo.InvariantCulture, "{0} {1}",
                "Empfange Daten", build), LogEventType.Aud);

            return answer;

        }

        /// <summary>
        /// Null is rejected before any bytes go out. The marker appended here is the one
        /// ReceiveData searches for, so outgoing messages are framed the same way replies are
        /// expected to be; Flush pushes the encrypted bytes out at once.
        /// </summary>
        protected override void SendData(string dataToSend)
        {
            if (dataToSend == null)
            {
                throw new Exception(FAILURE_ARGUMENTEXCEPTION.ToString(CultureInfo.CurrentCulture));
            }
            // finalisiere meldung mit Endzeichen
            dataToSend = dataToSend + Resources.SslDataEnd;

            LogClass.GeneralLog.WriteToLog("Codiere und sende Daten");
            byte[] toSendBytes = Encoding.UTF8.GetBytes(dataToSend);
            m_sslStream.Write(toSendBytes);
            m_sslStream.Flush();

        }

        /// <summary>
        /// Closes the TLS stream before the socket; any failure is logged under code 1005 and not
        /// rethrown, so disconnecting never raises.
        /// </summary>
        protected override void Disconnect()
        {

            try
            {
                if (m_sslStream != null)
                {
                    m_sslStream.Close();
                }

                if (m_client != null)
                {
                    m_client.Close();
                }
            }
            catch (Exception ex)
            {
                LogClass.GeneralLog.LogException(ex, 1005, false);
            }
        }

       /// <summary>
        /// Baut die Verbindung zum Gateway Agenten auf
       /// </summary>
       /// <param name="targetHostName">Host des Gateway agenten</param>
       /// <param name="port">Port über den der Gw angesprochen wird</param>
        protected override void Connect(string targetHostName, int port)
        {
            if (string.IsNullOrEmpty(targetHostName))
            {
                throw new Exception(FAILURE_ARGUMENTEXCEPTION.ToString(CultureInfo.CurrentCulture));
            }
            m_client = new TcpClient();
            try
            {
              // Set before connecting so it governs every later read through the SslStream, which
              // reads from this socket; TcpClient takes the value in milliseconds.
              m_client.ReceiveTimeout = m_TimeOut;
              LogClass.GeneralLog.WriteToLog(String.Format(CultureInfo.InvariantCulture, "setze timeout {0}", m_TimeOut));
              LogClass.GeneralLog.WriteToLog("baue verbindung auf");
              m_client.Connect(targetHostName, port);

              LogClass.GeneralLog.WriteToLog("hole stream");

              // false for leaveInnerStreamOpen means closing the SslStream also closes the network
              // stream beneath it.
              m_sslStream = new SslStream(
                  m_client.GetStream(),
                  false,
                  new RemoteCertificateValidationCallback(ValidateServerCertificate),
                  null
              );

              // The server certificate is checked against the fixed name from Resources, not
              // against targetHostName, so whatever address is used the server must present a
              // certificate for that name.
              m_sslStream.AuthenticateAsClient(Resources.GatewayAgentCertificateName);
            }
            catch (System.Security.Authentication.AuthenticationException e)
            {
                LogClass.GeneralLog.LogException(e, 1006, false);
                // Each failure is rethrown as a plain Exception whose message reads "message
                // (code)". Authentication failures use FAILURE_AUTHENTICATE and all others use FAILURE_CONNECTING.
                // The original exception is not attached.
                throw (new Exception(string.Format(CultureInfo.InvariantCulture, "{1} ({0})", FAILURE_AUTHENTICATE, e.Message)));

            }
            catch (System.Net.Sockets.SocketException e)
            {
                LogClass.GeneralLog.LogException(e, 1006, false);
                throw (new Exception(string.Format(CultureInfo.InvariantCulture, "{1} ({0})", FAILURE_CONNECTING, e.Message)));

            }
            catch (System.NotSupportedException e)
            {
                LogClass.GeneralLog.LogException(e, 1006, true);
                throw (new Exception(string.Format(CultureInfo.InvariantCulture, "{1} ({0})", FAILURE_CONNECTING, e.Message)));

            }
            catch (ObjectDisposedException e)
            {
                LogClass.GeneralLog.LogException(e, 1006, true);
                throw (new Exception(string.Format(CultureInfo.InvariantCulture, "{1} ({0})", FAILURE_CONNECTING, e.Message)));

            }
            catch (ArgumentNullException e)
            {
                LogClass.GeneralLog.LogException(e, 1006, true);
                throw (new Exception(string.Format(CultureInfo.InvariantCulture, "{1} ({0})", FAILURE_CONNECTING, e.Message)));

            }
            catch (SecurityException e)
            {
                LogClass.GeneralLog.LogException(e, 1006, true);
                throw (new Exception(string.Format(CultureInfo.InvariantCulture, "{1} ({0})", FAILURE_CONNECTING, e.Message)));
            }

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~SslTcpClient()
        {
            Dispose(false);
        }
        /// <summary>
        /// Only the Dispose() path closes the stream and socket; the finalizer path returns at
        /// once, since those objects may already have been finalized by then.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (m_sslStream != null)
            {
                m_sslStream.Close();
            }
            if (m_client != null)
            {
                m_client.Close();
            }
        }
    }
}

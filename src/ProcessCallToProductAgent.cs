/*
 * Forwards a command file to a local Product Agent over a socket and checks that the agent answers
 * with well-formed XML. SendCommand reads the whole file, takes the port number from between the
 * PortOfProductAgent tags, and hands the unchanged text, tags included, to
 * TransferDataToProductAgent. That method connects to localhost on that port, sends, receives, and
 * validates the reply with CheckIfValidXML, stopping at the first failing step. SendCommand turns
 * a failed Result into an exception.
 */
using System;
using System.IO;
using RalriNia.GatewayAgent.Utils;
using RalriNia.GatewayAgent.GatewayAgentLIB.SysaBexs;


namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    public static class ProcessCallToProductAgent
    {
        /// <summary>
        /// The two tags delimit the port text; the start tag is 20 characters long, and that length
        /// is added to its index to reach the first port character.
        /// </summary>
        private const string ProductAgentEndTagName = "</PortOfProductAgent>";
        private const string ProductAgentTagName = "<PortOfProductAgent>";

        /// <summary>
        /// Transfers the content of the given file to the Product Agent where it will be performed
        /// </summary>
        /// <param name="fileWithCommandToSend">The file with command to send.</param>
        public static void SendCommand(string fileWithCommandToSend)
        {
            string strProductAgentCommand;
            using (TextReader reader = new StreamReader(fileWithCommandToSend))
            {
                strProductAgentCommand = reader.ReadToEnd();
                reader.Close();
            }
            if (strProductAgentCommand.IndexOf(ProductAgentTagName) < 0)
            {
                throw new Exception("Port of product agent not provided");
            }

            // Example: for text starting with <PortOfProductAgent>5000</PortOfProductAgent>, the
            // start tag is at 0, so the port begins at 20, and the end tag at 24 gives a length of
            // 4, yielding 5000. If the end tag is absent, IndexOf returns -1, the length goes
            // negative and Substring throws ArgumentOutOfRangeException.
            string portNumber = strProductAgentCommand.Substring(strProductAgentCommand.IndexOf(ProductAgentTagName) + ProductAgentTagName.Length,
                             (strProductAgentCommand.IndexOf(ProductAgentEndTagName) - (strProductAgentCommand.IndexOf(ProductAgentTagName) + ProductAgentTagName.Length)));

            // Non-numeric port text makes Convert.ToInt32 throw FormatException; a failed transfer
            // throws too, with its code and message.
            Result result = ProcessCallToProductAgent.TransferDataToProductAgent(strProductAgentCommand, Convert.ToInt32(portNumber));
            if (result.OperationFailed)
            {
                throw new Exception(result.ReturnCodeWithMessage);
            }
        }

        /// <summary>
        /// Runs connect, send, receive and XML check in that order on one CSysaBexs instance. Each
        /// failing step is logged with its own event number and its Result is returned at once. Any
        /// exception is logged and turned into a failed Result carrying the exception message.
        /// </summary>
        internal static Result TransferDataToProductAgent(string dataToTransfer, int targetPort)
        {
            LogClass.GeneralLog.WriteToLog(string.Format(System.Globalization.CultureInfo.CurrentCulture, "<-- {0}  {1}", "localhost", targetPort));

            CSysaBexs soc = new CSysaBexs();            
            try
            {
                LogClass.GeneralLog.WriteToLog(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Stelle Verbindung mit Productagent her {0}:{1}", "localhost", targetPort), LogEventType.Aud);
                Result result = soc.Connect("localhost", targetPort);
                if (result.OperationFailed)
                {
                    LogClass.GeneralLog.WriteToLog(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}", string.Empty, "--> Verbindungsaufbau zum Productagent fehlgeschlagen!", result.ReturnCodeWithMessage), result.ReturnCodeWithMessage, LogEventType.Err, 700);
                    return result;
                }

                LogClass.GeneralLog.WriteToLog("Sende Daten an den Product agent", LogEventType.Aud);
                result = soc.SendMSG(dataToTransfer);
                if (result.OperationFailed)
                {
                    LogClass.GeneralLog.WriteToLog(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", "--> Die Daten konnten nicht gesendet werden!", result.ReturnCodeWithMessage), LogEventType.Err, 1004);
                    return result;
                }

                LogClass.GeneralLog.WriteToLog("Empfange daten vom Product agent");
                result = soc.ReceiveData();
                if (result.OperationFailed)
                {
                    LogClass.GeneralLog.WriteToLog(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", "--> Die Daten konnten nicht empfangen werden!", result.ReturnCodeWithMessage), LogEventType.Err, 1003);
                    return result;
                }

                LogClass.GeneralLog.WriteToLog("prüfe, ob das empfangene xml gültig ist");
                // Only well-formed replies are passed on; a malformed one yields a new failed
                // Result instead of the receive result.
                if (!CheckIfValidXML(result.ResultData))
                {
                    LogClass.GeneralLog.WriteToLog(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", "--> Das xml war nicht valide!", result.ReturnCodeWithMessage), LogEventType.Err, 1024);
                    return new Result(Result.OperationResult.Failed, "Das xml war nicht valide!");
                }

                // The success Result carries the received text as its result data.
                return new Result(Result.OperationResult.Succeeded, string.Empty, result.ResultData, null);
            }
            catch (Exception ex)
            {
                LogClass.GeneralLog.LogException(ex, 700, false);
                return new Result(Result.OperationResult.Failed, ex.Message, string.Empty, null);
            }
            finally
            {
                // Runs on every return path and after exceptions, so the socket is disposed
                // whether the call succeeded, failed or threw.
                LogClass.GeneralLog.WriteToLog("disconnecte vom Socket ...");
                soc.Dispose();
                LogClass.GeneralLog.WriteToLog("-->");
            }
        }

        /// <summary>
        /// Checks if a xml is valid
        /// </summary>
        /// <param name="toCheck">The xml to check.</param>
        /// <returns>True if valid false if not</returns>
        private static bool CheckIfValidXML(string toCheck)
        {
            LogClass.GeneralLog.WriteToLog("<--");

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // Clearing the resolver keeps LoadXml from fetching external entities or DTDs
            // referenced by the reply while it is parsed.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(toCheck);
            }
            catch (System.Xml.XmlException ex)
            {
                LogClass.GeneralLog.LogException(ex, 1024, false);
                return false;
            }
            return true;
        }
    }

}

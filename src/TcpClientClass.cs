using System;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using RalriNia.GatewayAgent.Utils;
using System.Globalization;


namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    /// <summary>
    /// Abstract base class for TcpClient which handles all general operations concering tcp connection management
    /// </summary>
    abstract class TcpClientClass
    {
        /// <summary>
        /// Flags for failure codes 
        /// </summary>
        protected const int FAILURE_CONNECTING = 8;
        /// <summary>
        /// Each code is a distinct power of two. Callers only ever see one as decimal text in an
        /// exception or result message, e.g. "64".
        /// </summary>
        protected const int FAILURE_GETTING_IPADDRESS = 16;
        protected const int FAILURE_NO_IPV4ADRESSFOUND = 32;
        protected const int FAILURE_ARGUMENTEXCEPTION = 64;
        protected const int FAILURE_RECEIVING_DATA = 128;
        protected const int TIMEOUT_RECEIVING_DATA = 256;
        protected const int FAILURE_SENDING_DATA = 512;
        protected const int FAILURE_AUTHENTICATE = 1024;


        /// <summary>
        /// flag for sleep in milliseconds
        /// </summary>
        protected const int SleepTime = 100;        

        //timeout in miliseconds 
        protected readonly int m_TimeOut = SettingsClass.SocketTimeout;

        // the tcp client for communication purposes
        protected TcpClient m_client = null;

        #region Public Client Methods
        /// <summary>
        /// Connects to the given dns hostname over the given port and sends the given data
        /// receives the result as sting
        /// </summary>
        /// <param name="dnsHostName">dns hostname to connect to</param>
        /// <param name="port">the targetport to use for connection</param>
        /// <param name="dataToSend">the data to send as string</param>
        /// <returns>the reveived data as string</returns>
        public string SendDataToHostAndReceiveAnswer(string dnsHostName, int port, string dataToSend)
        {
            // check for null
            if (dnsHostName == null)
            {
                // A null host throws a plain Exception whose message is only the code "64". An
                // empty host passes here and is rejected later, inside the protocol method.
                throw new System.Exception(FAILURE_ARGUMENTEXCEPTION.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }

            // check for null
            if (dataToSend == null)
            {
                // Only null is rejected; an empty request is still sent.
                throw new System.Exception(FAILURE_ARGUMENTEXCEPTION.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }

            // send to target with defined protocol
            return SendDataToHostAndReceiveAnswerWithProtocol(dnsHostName, port, dataToSend);
        }
        #endregion Public Client Methods

        #region Protected Connection states methods
        /// <summary>
        /// Checks wether the current tcpclient is secure or insecure
        /// </summary>
        /// <returns>true : if the client is suited to send sensible information thru intenet eg. proxy client</returns>
        /// <returns>false : if client is unsutied for this. e.g. normal tcp pc to pc communication</returns>
        public abstract bool IsSecure();

        //abstract method which must be implemented in inherited class for recieving data
        protected abstract String ReceiveData();
        //abstract method which must be implemented in inherited class for sending data
        protected abstract void SendData(string dataToSend);
        //abstract method which must be implemented in inherited class for disconnecting
        //to clean like the network stream
        protected abstract void Disconnect();
        //abstract method which must be implemented in inherited class to connect to given host and port
        //and insures as much as possible that everything keeps secure during connection
        protected abstract void Connect(string targetHostName, int port);

        /// <summary>
        /// Gets the IPV4 Adress associated with the given DNS hostname
        /// </summary>
        /// <param name="dnsHostName">Given DNS HostName</param>
        /// <returns>Result of operation : success containing IPAdress as data or failed</returns>
        protected static Result GetIPV4AdressByHostName(string dnsHostName)
        {
            // Logged before the lookup, so a name that fails to resolve still shows up in the log.
            LogClass.GeneralLog.WriteToLog("getting ip address for " + dnsHostName);
            //get ip adress to the given dns hostname
            //could  be more than one address found
            System.Net.IPAddress[] ipAdress = null;

            try
            {
                // This can return several addresses of mixed families. The two caught exception
                // types become a Failed result; any other exception propagates.
                ipAdress = System.Net.Dns.GetHostAddresses(dnsHostName);
            }
            catch (System.Net.Sockets.SocketException socketEx)
            {
                LogClass.GeneralLog.LogException(socketEx, (int)GAMessageCode.ADDRESS_OF_GATEWAY_CANNOT_BE_CONTACTED, true);
                // The message text comes first and the code follows in brackets, e.g. "<message>
                // (16)".
                return new Result(Result.OperationResult.Failed, string.Format(CultureInfo.InvariantCulture, "{1} ({0})", FAILURE_GETTING_IPADDRESS, socketEx.Message));
            }
            catch (ArgumentException argEx)
            {
                LogClass.GeneralLog.LogException(argEx, (int)GAMessageCode.ADDRESS_OF_GATEWAY_CANNOT_BE_CONTACTED, true);
                return new Result(Result.OperationResult.Failed, String.Format(CultureInfo.InvariantCulture, "{1} ({0})", FAILURE_GETTING_IPADDRESS, argEx.Message));
            }

            LogClass.GeneralLog.WriteToLog("filtering IPv4");
            //filter addresses but only support ipv4 at the moment
            System.Net.IPAddress ipV4Adress = FindIpv4Address(ipAdress);

            // did we find an ip v 4
            if (ipV4Adress != null)
            {
                // The address travels as the result's data object, and both message fields stay
                // empty.
                return new Result(Result.OperationResult.Succeeded, string.Empty, string.Empty, ipV4Adress);
            }
            else
            {
                // The text is empty, so the message is just " (32)" with a leading space.
                return new Result(Result.OperationResult.Failed, String.Format(CultureInfo.InvariantCulture, "{1} ({0})", FAILURE_NO_IPV4ADRESSFOUND, string.Empty));
            }
        }

        /// <summary>
        /// Finds ipv4 ip adress 
        /// </summary>
        /// <param name="adressesToSearch">adresses to search in</param>
        /// <returns>ip if found</returns>
        protected static IPAddress FindIpv4Address(IPAddress[] adressesToSearch)
        {
            // The first IPv4 address in lookup order wins. An empty array, or one with only IPv6
            // entries, yields null.
            for (int i = 0; i < adressesToSearch.Length; i++)
            {
                if (adressesToSearch[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    return adressesToSearch[i];
                }
            }
            return null;
        }
        #endregion Protected Connection states methods

        #region Protected Tcp handling methods
        /// <summary>
        /// Sends the data to target using the defined protocal
        /// </summary>
        /// <param name="targetHostName">the target host dns name</param>
        /// <param name="port">the target port</param>
        /// <param name="dataToSend">data as string to send</param>
        /// <returns>recieved data as string</returns>
        public string SendDataToHostAndReceiveAnswerWithProtocol(string targetHostName, int port, string dataToSend)
        {
            LogClass.GeneralLog.WriteToLog(String.Format(CultureInfo.InvariantCulture, "{0}:{1}", targetHostName, port));

            //abort if no target host name was defined
            if (string.IsNullOrEmpty(targetHostName))
            {
                // This method is public and can be called directly, so the host is checked again;
                // here an empty name is rejected as well as null.
                LogClass.GeneralLog.WriteToLog("target host is empty");
                // Thrown before the try block, so it reaches the caller without a connection
                // attempt.
                throw new Exception(FAILURE_ARGUMENTEXCEPTION.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }

            string dataReceived;
            LogClass.GeneralLog.WriteToLog(string.Format("opening connection to {0}", targetHostName));
            try
            {
                // Each call opens a fresh connection and closes it again. The order connect, send,
                // receive, disconnect must hold.
                Connect(targetHostName, port);

                LogClass.GeneralLog.WriteToLog(string.Format("sending data to {0}", targetHostName));
                SendData(dataToSend);
                dataReceived = ReceiveData();
                Disconnect();
                return dataReceived;
            }
            catch (Exception ex)
            {
                // Any failure in connect, send or receive is logged and passed on to the caller
                // once the connection is closed, so it cannot be taken for an empty reply.
                LogClass.GeneralLog.LogException(ex, (int)GAMessageCode.GENERAL_ERROR, false);              
                // This may run after Connect failed partway, so Disconnect must cope with a null
                // or half-built stream and client.
                Disconnect();                
                throw;
            }
        }
        #endregion Protected Tcp Handling methods

    }
}

/*
 * Accepts TCP connections on the configured gateway port and answers each one with a single
 * length-prefixed string reply. A dedicated listener thread polls for pending connections and
 * hands each accepted TcpClient to a thread-pool work item, which enqueues it under a lock and
 * signals workQueuedEvent. A second dedicated thread waits on that event, drains the queue and
 * runs a ClientHandler for each client, one after another. The handler reads one request, answers
 * GetVersionInfo itself, forwards every other request to the product agent, then writes the reply
 * and closes the connection. The shared stop flag, set by StopTcpListenerThread, ends both loops.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using RalriNia.GatewayAgent.GatewayAgentLIB.Xml;
using RalriNia.GatewayAgent.Utils;
using ReturnData = RalriNia.GatewayAgent.GatewayAgentLIB.Xml.ReturnData;

namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    public class MainListener : IDisposable
    {
        /// <summary>
        /// Static, so one handle is shared by every MainListener instance. It is manual reset, so
        /// once the polling loop sets it on stop it stays signalled.
        /// </summary>
        private static readonly EventWaitHandle tcpListenerStoppedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// Set by AcceptClient after each enqueue and reset by QueueWorkThread before it counts the
        /// queue. Because it is manual reset, several enqueues between two waits collapse into one
        /// signal, which is why the worker drains every counted client on each wake-up.
        /// </summary>
        private readonly ManualResetEvent workQueuedEvent = new ManualResetEvent(false);
        
        /// <summary>
        /// Die ClientHandlerKlasse
        /// Für jeden neuen Client wird eine eigene Instanz von dieser Klasse gemacht
        /// Die Klasse regelt dann die anfrage dieses Client
        /// </summary>
        private class ClientHandler
        {
            /// <summary>
            /// Der getackte virtuelle Client
            /// </summary>
            private readonly TcpClient client;

            /// <summary>
            /// Initialisiert eine neue Instanz des ClientHandler-Klasse.
            /// </summary>
            /// <param name="client">Der Client</param>
            public ClientHandler(TcpClient client)
            {
                this.client = client;
            }

            /// <summary>
            /// Methode verarbeitet die vom Client kommende Message
            /// </summary>
            public void ProcessIncommingClientMessages()
            {
                // Every path out of this method, including the early returns and caught
                // exceptions, ends in the finally block, so the client is closed and a memory
                // figure is logged once per request.
                try
                {
                    LogClass.GeneralLog.WriteToLog("<-- Empfange Nachrichten vom Client", LogEventType.Aud);
                    
                    // If the read fails there is no request to answer, so the connection is closed
                    // without any reply.
                    var readFromClientResult = ReadIncommingDataFromClient(this.client);

                    if (readFromClientResult.OperationFailed)
                    {
                        LogClass.GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "{0} {1}", "<-- Konnte daten vom Client nicht lesen", readFromClientResult.ResultMessage), LogEventType.Err, 1003);
                        if (this.client != null)
                        {
                            this.client.Close();
                        }
                        return;
                    }

                    //Check auf Versionsinfo
                    LogClass.GeneralLog.WriteToLog("Daten bekommen, prüfe ob GetVersionInfo command");
                    // Parsed here only to inspect the command; the forwarding path hands the raw
                    // text on and parses it again there.
                    Transaction transactionFromClient = new Transaction(readFromClientResult.ResultData);
                    // A request without a command gets no reply at all; the client only sees the
                    // connection closed by the finally block.
                    if (transactionFromClient.Command == null)
                    {
                        LogClass.GeneralLog.WriteToLog("Command is null! exiting", LogEventType.Err, 1024);
                        return;
                    }

                    string dataToSendBack;
                    // The comparison ignores case, so for example "getversioninfo" is also
                    // answered locally.
                    if (transactionFromClient.Command.Equals(enmJobType.GetVersionInfo.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        //als Versionsinfo
                        Transaction transaction = new Transaction();
                        transaction.Command = enmJobType.GetVersionInfo.ToString();
                        
                        LogClass.GeneralLog.WriteToLog("GetVersionInfo Command erkannt, frage Productagent nicht ab");
                        // The reply is built entirely from the local operating system's version
                        // data, so this request is answered without contacting the product agent.
                        OSVERSIONINFOEX osVersionInfo = OSVersionInfo.OSInfo;
                        ReturnData.GetVersionInfoReturnData getVersionInfoResult = new ReturnData.GetVersionInfoReturnData
                            {
                                GatewayAgentIsServer = OSVersionInfo.GetIfServer(osVersionInfo),
                                GatewayAgentOSInformation = OSVersionInfo.GetFullOSNameVersionInfo(osVersionInfo),
                                GatewayAgentOSVersion = OSVersionInfo.RetrieveVersionNumber()
                            };

                        transaction.ReturnData = getVersionInfoResult;
                        dataToSendBack = transaction.ToString();
                    }
                    else
                    {
                        LogClass.GeneralLog.WriteToLog("Daten bekommen, leite an Product agent weiter");
                        //dem Productagent die Daten stellen und das Result hollen
                        dataToSendBack = SendToProductAgentAndReceiveData(readFromClientResult.ResultData);
                    }

                    //antwort zurücksenden
                    if (!SendAnswerBackToClient(this.client, dataToSendBack))
                    {
                        // A failed send is only logged; the client is still closed below.
                        LogClass.GeneralLog.WriteToLog("Konnte daten nicht zum Client senden!", LogEventType.Err, 1004);
                    }

                    //Client-Verbindung beenden
                    if (this.client != null)
                    {
                        this.client.Close();
                    }

                    LogClass.GeneralLog.WriteToLog("-->");
                }
                catch (SocketException se)
                {
                    LogClass.GeneralLog.LogException(se, 1004);
                }
                catch (Exception ex)
                {
                    LogClass.GeneralLog.LogException(ex, 1004);
                }
                finally
                {
                    if (this.client != null)
                    {
                        this.client.Close();
                    }

                    // Forces a full collection after every request. GetTotalMemory(true) also
                    // collects before measuring, so the logged figure is the heap size after
                    // cleanup.
                    GC.Collect();
                    LogClass.GeneralLog.WriteToLog(string.Format("Memory usage after run {0}", GC.GetTotalMemory(true)));
                }
            }

            /// <summary>
            /// Liesst die vom Client kommenden daten
            /// </summary>
            /// <param name="client">Der Client</param>
            /// <returns>Die Daten als result</returns>
            private static Result ReadIncommingDataFromClient(TcpClient client)
            {
                // Support information is written to the log for every incoming request, before the
                // stream is touched.
                SupportInformations.Dump();
                LogClass.GeneralLog.WriteToLog("<-- Lese ankommende Daten vom Client", LogEventType.Aud);
                bool error = false;
                StringBuilder sbFromClient = new StringBuilder();

                try
                {
                    NetworkStream networkStream = client.GetStream();
                    LogClass.GeneralLog.WriteToLog("Stream abgerufen");

                    BinaryReader binReader = new BinaryReader(networkStream);
                    // ReadString expects one string preceded by its byte length in 7-bit encoded
                    // form, decoded as UTF-8 by default, and blocks until that many bytes arrive.
                    // The reader is not disposed, so the stream stays open for the reply.
                    sbFromClient = new StringBuilder(binReader.ReadString());

                    LogClass.GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "{0} {1}", "Empfange Daten", sbFromClient), LogEventType.Aud);
                }
                catch (SocketException se)
                {
                    LogClass.GeneralLog.LogException(se, 1003);
                    error = true;
                }
                catch (Exception ex)
                {
                    LogClass.GeneralLog.LogException(ex, 1003);
                    error = true;
                }

                LogClass.GeneralLog.WriteToLog("-->");
                // On failure the returned text is empty, because the builder is only replaced
                // after ReadString has completed.
                return new Result(error ? Result.OperationResult.Failed : Result.OperationResult.Succeeded, string.Empty, sbFromClient.ToString(), null);
            }

            /// <summary>
            /// sendet daten zurück zum Aufrufer.
            /// </summary>
            /// <param name="client">Der Client</param>
            /// <param name="DataToSendBackToCaller">Die Daten als string</param>
            /// <returns>ob erfolgreich</returns>
            private static bool SendAnswerBackToClient(TcpClient client, string DataToSendBackToCaller)
            {
                bool succeeded;

                try
                {
                    LogClass.GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "<-- Sende Daten zurück {0}", DataToSendBackToCaller), LogEventType.Aud);

                    NetworkStream networkStreamSendBack = client.GetStream();
                    LogClass.GeneralLog.WriteToLog("Stream geholt, schreibe in den Stream");

                    // Disposing the writer also closes the underlying NetworkStream, so this must
                    // be the last use of the stream. The reply uses the same length-prefixed
                    // string format as the request.
                    using (BinaryWriter binWriter = new BinaryWriter(networkStreamSendBack))
                    {
                        binWriter.Write(DataToSendBackToCaller);
                        binWriter.Flush();
                        binWriter.Close();
                    }

                    LogClass.GeneralLog.WriteToLog("-->", LogEventType.Aud);
                    succeeded = true;
                }
                catch (SocketException se)
                {
                    LogClass.GeneralLog.LogException(se, 1004);
                    succeeded = false;
                }
                catch (Exception ex)
                {
                    LogClass.GeneralLog.LogException(ex, 1004);
                    succeeded = false;
                }

                return succeeded;
            }

            /// <summary>
            /// Übergibt die XML an den Productagent und wartet bis ein Ergebnis kommt. Dieses Ergebnis wird zurückgegeben.
            /// </summary>
            /// <returns>Ergebnis als String im XML Format.</returns>
            private static string SendToProductAgentAndReceiveData(string receivedData)
            {
                Transaction transaction = new Transaction();

                try
                {
                    transaction.CreateTransactionObjectFromXML(receivedData);
                }
                catch (Exception ex)
                {
                    LogClass.GeneralLog.LogException(ex, 0);
                    // A parse failure becomes a reply carrying GatewayAgentFailure and the
                    // exception message, with whatever command had been set before the failure.
                    return new Transaction((int)Report.ReportReturnCode.GatewayAgentFailure, ex.Message, transaction.Command).ToString();
                }
                
                Result dataFromProductAgent;
                try
                {
                    LogClass.GeneralLog.WriteToLog("<-- ", LogEventType.Aud);
                    // A negative return code after parsing marks the request as invalid. The
                    // parsed transaction, with its own code and message, is sent back instead of
                    // being forwarded.
                    if (transaction.ReturnCode < 0)
                    {
                        LogClass.GeneralLog.WriteToLog(
                            string.Format(
                                CultureInfo.InvariantCulture, 
                                "{0} {1}", 
                                "Die empfangenen Daten sind nicht gültig", transaction.ReturnMessage),
                                LogEventType.Aud);

                        return transaction.ToString();
                    }

                    LogClass.GeneralLog.WriteToLog(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "{0} {1}",
                            "Delegiere jetzt die MSG an den Productagent", 
                            transaction.Command), 
                        LogEventType.Aud);

                    // The raw request text is forwarded, not a re-serialized transaction, and it
                    // goes to the port named inside the request itself.
                    dataFromProductAgent = ProcessCallToProductAgent.TransferDataToProductAgent(receivedData, transaction.PortOfProductAgent);

                    if (dataFromProductAgent.OperationFailed)
                    {
                        LogClass.GeneralLog.WriteToLog("Netzwerktechnsich ist etwas schiefgelaufen. -->");
                        // Reported as ProductAgentFailure, with the result code and message joined
                        // by a dot; for example, code 5 with message "timeout" becomes
                        // "5.timeout".
                        return new Transaction((int)Report.ReportReturnCode.ProductAgentFailure, string.Format(CultureInfo.InvariantCulture, "{0}.{1}", dataFromProductAgent.ResultCode, dataFromProductAgent.ResultMessage),    transaction.Command).ToString();
                    }

                    LogClass.GeneralLog.WriteToLog("Netzwerktechnsich hat alles geklappt.");
                }
                catch (Exception ex)
                {
                    LogClass.GeneralLog.LogException(ex, 700);
                    return new Transaction((int)Report.ReportReturnCode.GatewayAgentFailure, ex.Message, transaction.Command).ToString();
                }

                // On success the product agent's answer is returned verbatim as the reply to the
                // client.
                return dataFromProductAgent.ResultData;
            }
        }

        /// <summary>
        /// Runs MainTCPListener; it is kept so StopTcpListenerThread can abort it.
        /// </summary>
        private Thread _serverThread;
        private TcpListener Listener;
        /// <summary>
        /// Written by StopTcpListenerThread and read by the polling loop and QueueWorkThread, which
        /// each exit once they see it set to true.
        /// </summary>
        private bool stop;
        /// <summary>
        /// Accessed only under a lock on the queue itself, because AcceptClient runs on pool
        /// threads while QueueWorkThread dequeues.
        /// </summary>
        private Queue<TcpClient> workQueue;

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release
        /// only unmanaged resources</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the two wait handles are released here; threads and the listener are left as
            // they are.
            if (disposing)
            {
                if (tcpListenerStoppedEvent != null)
                {
                    tcpListenerStoppedEvent.Close();
                }

                if (this.workQueuedEvent != null)
                {
                    this.workQueuedEvent.Close();
                }
            }
        }

        /// <summary>
        /// Returns at once; all listening happens on the new thread.
        /// </summary>
        public void StartListenerThread()
        {
            LogClass.GeneralLog.WriteToLog("<--");
            _serverThread = new Thread(this.MainTCPListener);
            _serverThread.Start();
            LogClass.GeneralLog.WriteToLog("-->");
        }

        public void StopTcpListenerThread()
        {
            LogClass.GeneralLog.WriteToLog("<--Versuche den HauptThread zu beenden.", LogEventType.Aud);
            // Set first so both loops see it: the polling loop checks it every 200 ms while idle,
            // and the worker checks it after each wait of up to 500 ms.
            this.stop = true;
            try
            {
                if (this.Listener != null && this.Listener.Server != null)
                {
                    this.Listener.Server.Close();
                }

                this.Listener?.Stop();
                // The queue worker thread is not aborted; it leaves its loop once it finishes its
                // current batch and sees the flag. Only SocketException is caught here.
                _serverThread.Abort();
            }
            catch (SocketException se)
            {
                LogClass.GeneralLog.LogException(se, 700);
            }
            LogClass.GeneralLog.WriteToLog("-->", LogEventType.Aud);
        }

        /// <summary>
        /// Der Haupt-Listener Thread. Dem WorkerThread werden Arbeiten zugeordnet.
        /// </summary>
        private void MainTCPListener()
        {
            LogClass.GeneralLog.WriteToLog("<--");

            try
            {
                // Must exist before the worker thread starts and before any client is accepted,
                // since QueueWorkThread and AcceptClient both lock on it.
                this.workQueue = new Queue<TcpClient>();
                //Die WorkerQueue
                var queueWorkerThread = new Thread(this.QueueWorkThread);
                queueWorkerThread.Start();

                //initialisiere Listener
                //erstelle eine neue TCPListener Instanz
                this.Listener = new TcpListener(IPAddress.Any, SettingsClass.GatewayAgentPort);
                // Binds to every local interface on the configured port. A bind failure escapes to
                // the outer catch, which logs it and ends this thread.
                this.Listener.Start();
                LogClass.GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "{0} {1}", "lausche an port:", SettingsClass.GatewayAgentPort));
                //Lauscher fängt an zu lauschen

                //Lausche Verbindung
                while (true)
                {
                    TcpClient connectedClient = null;
                    bool clientAccepted = false;
                    try
                    {
                        // Polling Pending instead of blocking in AcceptTcpClient lets the loop
                        // notice the stop flag within about 200 ms.
                        while (!this.Listener.Pending())
                        {
                            if (this.stop)
                            {
                                //Damit im Stop des Services bis zur vollendung eines Durchlaufes gewarted wird und
                                //nicht der Thread einfach so beendet wird
                                LogClass.GeneralLog.WriteToLog("pending listener, setzt das stopp event");
                                // Signalled only on this path, when the stop flag is seen while no
                                // connection is waiting.
                                tcpListenerStoppedEvent.Set();
                                return;
                            }

                            Thread.Sleep(200);
                        }

                        //Akzeptiere einen verbundenen Client
                        connectedClient = this.Listener.AcceptTcpClient();

                        LogClass.GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", "neuer client mit der IP ", connectedClient.Client.RemoteEndPoint, " hat sich verbunden"), LogEventType.Aud);
                        // Stelle die angenommene Clientanfrage zurück vor die Warteschlange und übergebe sie an die ASync Arbeitsroutine.
                        ThreadPool.QueueUserWorkItem(AcceptClient, connectedClient);
                        // Set only after the work item is queued, so the finally block closes a
                        // client that was accepted but never handed off.
                        clientAccepted = true;
                    }
                    catch (SocketException e)
                    {
                        LogClass.GeneralLog.LogException(e, 700);
                    }
                    finally
                    {
                        if (clientAccepted == false && connectedClient != null && connectedClient.Connected)
                        {
                            LogClass.GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "{0} {1}", "Schließe Client ", connectedClient.Client.RemoteEndPoint), LogEventType.Aud);
                            connectedClient.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogClass.GeneralLog.LogException(ex, 1000);
            }
        }

        /// <summary>
        /// Liegt die übergebene Aufgabe in der Warteschlange ab und zeigt die Annahme im LogFile an.
        /// </summary>
        /// <param name="newClient">Der verbundene Client.</param>
        private void AcceptClient(object newClient)
        {
            LogClass.GeneralLog.WriteToLog("<--");

            try
            {
                // Any state object that is not a TcpClient is ignored.
                TcpClient connectedClient = newClient as TcpClient;

                if (connectedClient == null)
                {
                    return;
                }

                LogClass.GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "{0} {1}", "Packe Client in die Warteschlange", connectedClient.Client.RemoteEndPoint), LogEventType.Aud);
                lock (this.workQueue)
                {
                    this.workQueue.Enqueue(connectedClient);
                }
                // The enqueue happens before this Set, so when the worker wakes the client is
                // already in the queue.
                this.workQueuedEvent.Set();
            }
            catch (Exception ex)
            {
                LogClass.GeneralLog.LogException(ex, 700);
            }

            LogClass.GeneralLog.WriteToLog("-->");
        }

        /// <summary>
        /// Arbeitsschlange die die angefragten Tasks bearbeitet
        /// </summary>
        private void QueueWorkThread()
        {
            LogClass.GeneralLog.WriteToLog("<--");

            // Each pass waits at most 500 ms, so a set stop flag ends the loop shortly after the
            // current batch finishes.
            while (this.stop == false)
            {
                int availableThreads;
                int availableCompletionPortThreads;

                ThreadPool.GetAvailableThreads(out availableThreads, out availableCompletionPortThreads);

                // Holds back processing while the thread pool reports no free worker threads,
                // re-checking every 100 ms.
                while (availableThreads == 0)
                {
                    Thread.Sleep(100);
                    ThreadPool.GetAvailableThreads(out availableThreads, out availableCompletionPortThreads);
                }

                if (this.workQueuedEvent.WaitOne(500, true))
                {
                    // Reset comes before counting. A client enqueued after the count is read sets
                    // the event again and is taken on the next pass, while one enqueued earlier is
                    // already included in the count.
                    this.workQueuedEvent.Reset();

                    int count;
                    lock (this.workQueue)
                    {
                        count = this.workQueue.Count;
                    }

                    // Exactly the counted number is dequeued. With a count of 2 and a third client
                    // arriving mid-loop, two are processed now and the third after the next wait.
                    for (int i = 0; i < count; i++)
                    {
                        LogClass.GeneralLog.WriteToLog("ein client ist in der Warteschlange");
                        TcpClient connectedClient;
                        lock (this.workQueue)
                        {
                            connectedClient = this.workQueue.Dequeue();
                        }

                        LogClass.GeneralLog.WriteToLog(string.Format(CultureInfo.InvariantCulture, "{0} {1}", "Bearbeite Client aus der Warteschlange", connectedClient.Client.RemoteEndPoint),
                                         LogEventType.Aud);

                        ClientHandler clientHandler = new ClientHandler(connectedClient);
                        // Runs synchronously on this thread, so clients are served one at a time
                        // in arrival order, and a slow product agent delays every client queued
                        // behind it.
                        clientHandler.ProcessIncommingClientMessages();
                    }
                }
            }
        }
    }
}

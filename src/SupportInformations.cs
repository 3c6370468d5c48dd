/*
 * Writes a fixed set of runtime and machine details to the general log at audit level: CLR
 * version, system directory, user domain, user name and machine name. MainListener calls it before
 * reading each client request, so these entries precede every request in the log.
 */
namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    using System;
    using RalriNia.GatewayAgent.Utils;

    /// <summary>
    /// Stellt Systeminformationen zur Verfügung
    /// </summary>
    public class SupportInformations
    {
        /// <summary>
        /// Gibt einen Systemmeldung mit diversen Systeminformationen aus
        /// </summary>
        public static void Dump()
        {
            // Any exception while gathering or logging these values is swallowed, so a failure
            // here never reaches the caller. Entries written before the failure remain in the log.
            try
            {
                LogClass.GeneralLog.WriteToLog("support informations:", LogEventType.Aud);
                LogClass.GeneralLog.WriteToLog(
                    string.Format(
                        "system version: {0}", Environment.Version), 
                        LogEventType.Aud);
                LogClass.GeneralLog.WriteToLog(
                    string.Format(
                        "system directory: {0}", Environment.SystemDirectory), 
                        LogEventType.Aud);
                LogClass.GeneralLog.WriteToLog(
                    string.Format(
                        "user domain: {0}", Environment.UserDomainName), 
                        LogEventType.Aud);
                LogClass.GeneralLog.WriteToLog(
                    string.Format(
                        "user name: {0}", Environment.UserName), 
                        LogEventType.Aud);
                LogClass.GeneralLog.WriteToLog(
                    string.Format(
                        "local host: {0}", Environment.MachineName), 
                        LogEventType.Aud);
            }
            catch (Exception)
            {
            }
        }
    }
}

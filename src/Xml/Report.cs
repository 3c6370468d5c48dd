using System;
using System.Xml;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Xml
{
    /// <summary>
    /// Container for the result-code enum used when reading agent replies.
    /// </summary>
    class Report
    {
        /// <summary>
        /// The values are explicit and not consecutive. General errors use 1 to 15, a batch result
        /// uses 50, install and uninstall outcomes use 100 to 110, duplicate jobs use 200 and 201,
        /// and hard failures use 501 and 997 to 999. Because each name stands for a numeric code,
        /// changing a value changes the code reported for that case. NotAvailable is -1, so zero
        /// always means Success and never means "unset".
        /// </summary>
        internal enum ReportReturnCode
        {
            /// <summary>
            /// Not Available
            /// </summary>
            NotAvailable = -1,
            /// <summary>
            /// Success
            /// </summary>
            Success = 0,
            /// <summary>
            /// Failed
            /// </summary>
            Failed = 1,
            /// <summary>
            /// Access Denied
            /// </summary>
            AccessDenied = 2,
            /// <summary>
            /// Out of Memory
            /// </summary>
            OutOfMemory = 3,
            /// <summary>
            /// Invalid Message
            /// </summary>
            InvalidMessage = 4,
            /// <summary>
            /// Invalid Function
            /// </summary>
            InvalidFunction = 10,
            /// <summary>
            /// Invalid Parameter
            /// </summary>
            InvalidParameter = 11,
            /// <summary>
            /// Invalid Parameter Value
            /// </summary>
            InvalidParameterValue = 12,
            /// <summary>
            /// Malformed Transaction
            /// </summary>
            MalformedTransaction = 13,
            /// <summary>
            /// Object ID collision
            /// </summary>
            ObjectIdCollision = 14,
            /// <summary>
            /// Object ID not found
            /// </summary>
            ObjectIdNotFound = 15,
            /// <summary>
            /// One or more operations failed
            /// </summary>
            OneOrMoreOperationsFailed = 50,
            /// <summary>
            /// Installation Succeeded
            /// </summary>
            InstallationSucceeded = 100,
            /// <summary>
            /// Installation Failed
            /// </summary>
            InstallationFailed = 101,
            /// <summary>
            /// Installation Succeeded - need reboot
            /// </summary>
            InstallationSucceededNeedReboot = 102,
            /// <summary>
            /// Uninstall Succeeded
            /// </summary>
            UninstallSucceeded = 103,
            /// <summary>
            /// Uninstall Failed
            /// </summary>
            UninstallFailed = 104,
            /// <summary>
            /// Uninstall Succeeded - need reboot
            /// </summary>
            UninstallSucceededNeedReboot = 105,
            /// <summary>
            /// Product Update Available
            /// </summary>
            ProductUpdateAvailable = 108,
            /// <summary>
            /// Machine Rebooted
            /// </summary>
            MachineRebooted = 110,
            /// <summary>
            /// OOD_Inventory Job Duplicate
            /// </summary>
            OOD_AutoJobDuplicate = 200,
            /// <summary>
            /// OOD_Screensaver Job Duplicate
            /// </summary>
            OOD_ScreensaverJobDuplicate = 201,
            /// <summary>
            /// Database Failure
            /// </summary>
            DatabaseFailure = 501,
            /// <summary>
            /// GatewayAgent Communication Failure
            /// </summary>
            GatewayAgentConnectionFailure = 997,
            /// <summary>
            /// Product Agent Failure
            /// </summary>
            ProductAgentFailure = 998,
            /// <summary>
            /// Gateway Agent Failure
            /// </summary>
            GatewayAgentFailure = 999,
        }
    }
}

#region Using directives

using System;
using System.IO;
using System.Security;
using Microsoft.Win32;
using System.Globalization;
using RalriNia.GatewayAgent.Utils;
using RalriNia.GatewayAgent.GatewayAgentLIB.Properties;

#endregion

namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    /// <summary>
    /// Includes static methods to read and set the registry keys
    /// </summary>
    public static class RegistryAccess
    {
        /// <summary>
        /// Enum that defines the different applications of the handler package that use the class
        /// </summary>
        public enum enmApplication
        {
            /// <summary>
            /// Client application
            /// </summary>
            console,
            /// <summary>
            /// Orchestration service
            /// </summary>
            service,
            /// <summary>
            /// The portalgateway
            /// </summary>
            gatewayagent,
            /// <summary>
            /// The report summarizer
            /// </summary>
            reportsummarizer,
            /// <summary>
            /// Unidentified caller of the class
            /// </summary>
            unknown
        }

        /// <summary>
        /// Creates a register entry when it does not exist already
        /// </summary>
        /// <param name="keyToCreate">The register entry</param>
        /// <returns>The new register path or an exception</returns>
        public static RegistryKey CreateRegistryKey(string keyToCreate)
        {
            // Opens the key if it already exists instead of failing. For example, major version 3
            // and key "Settings" give Software\<publisher>\3.0\Settings under HKLM.
            return Registry.LocalMachine.CreateSubKey(string.Format(CultureInfo.CurrentCulture, @"{0}\{1}\{2}.0\{3}", "Software", Resources.PublisherRegistryPath, Constants.MajorEntryAssemblyVersion, keyToCreate));
        }

        /// <summary>
        /// Creates the registry path.
        /// </summary>
        /// <returns></returns>
        public static string CreateRegistryPath()
        {
            // RegistryKey.ToString gives "HKEY_LOCAL_MACHINE", the root form Registry.GetValue and
            // SetValue expect. This path ends at the version key, without a subkey.
            return string.Format(CultureInfo.CurrentCulture, @"{0}\{1}\{2}\{3}.0", Registry.LocalMachine, "Software", Resources.PublisherRegistryPath, Constants.MajorEntryAssemblyVersion);
        }

        /// <summary>
        /// Gets us the registry key with the specific name
        /// </summary>
        /// <param name="keyToFind">the registry key to find</param>
        /// <returns>Returns the regitry key</returns>
        public static RegistryKey GetRegistryKey(string keyToFind)
        {
            // Opens read-only. Returns null when the key does not exist.
            return Registry.LocalMachine.OpenSubKey(string.Format(CultureInfo.CurrentCulture, @"{0}\{1}\{2}.0\{3}", "Software", Resources.PublisherRegistryPath, Constants.MajorEntryAssemblyVersion, keyToFind));
        }

        /// <summary>
        /// Returns the value of the <paramref name="valuename"/> from the subkey-structure of ProductRegistryPath
        /// </summary>
        /// <param name="valuename">Name of theregistry value.</param>
        /// <returns>String containing the value of the registry entry</returns>
        public static string ReadFromRegistry(string valuename)
        {
            try
            {
                // it can be null at the enterprise registry !
                object val = Registry.GetValue(CreateRegistryPath(), valuename, string.Empty);
                // GetValue gives null for a missing key and the empty default for a missing value.
                // Both end up as "".
                return val == null ? string.Empty : val.ToString();
            }
            catch (SecurityException ex)
            {
                // Access and I/O failures are logged and then look the same to callers as a
                // missing value.
                LogClass.GeneralLog.LogException(ex, 1010, false);
                return string.Empty;
            }
            catch (IOException ex)
            {
                LogClass.GeneralLog.LogException(ex, 1010, false);
                return string.Empty;
            }
            catch (ArgumentException ex)
            {
                LogClass.GeneralLog.LogException(ex, 1010, false);
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes the given <paramref name="valueName"/> to the registry path and returns an empty string or message
        /// </summary>
        /// <param name="valueName">Name of the registry value.</param>
        /// <param name="keyValue">The new registry Value.</param>
        /// <returns>empty string of operation was successful, otherwise error message as string</returns>
        public static string WriteToRegistry(string valueName, string keyValue)
        {
            try
            {
                // SetValue creates the key if it is missing and stores the value as a string.
                Registry.SetValue(CreateRegistryPath(), valueName, keyValue);
            }
            // If the length of the name of VALUE parameter exceeds the maximum length allowed (16,383
            // characters, or 32,767 for Unicode).
            catch (ArgumentException ex)
            {
                LogClass.GeneralLog.LogException(ex, 1009, false);
                return ex.Message;
            }
            catch (SecurityException ex)
            {
                LogClass.GeneralLog.LogException(ex, 1009, false);
                return ex.Message;
            }
            catch (UnauthorizedAccessException ex)
            {
                LogClass.GeneralLog.LogException(ex, 1009, false);
                return ex.Message;
            }
            return string.Empty;
        }
    }

}

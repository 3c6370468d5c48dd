/*
 * Checks RegistryAccess and SettingsClass against the registry under the program's path in
 * LocalMachine. Values the tests write or delete stay changed after the run.
 */
using Microsoft.Win32;
using RalriNia.GatewayAgent.GatewayAgentLIB.Properties;
using Xunit;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ValueWrittenToTheRegistryIsReadBack()
        {
            RegistryAccess.WriteToRegistry("SettingsTestValue", "written");

            Assert.Equal("written", RegistryAccess.ReadFromRegistry("SettingsTestValue"));
        }

        [Fact]
        public void MissingPortIsWrittenAndReturnedAsTheDefault()
        {
            // CreateRegistryPath returns a full name that starts with the LocalMachine root's name
            // and a backslash. Cutting that off leaves the subkey path that CreateSubKey expects.
            string path = RegistryAccess.CreateRegistryPath().Substring(Registry.LocalMachine.Name.Length + 1);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                // With false, a value that is already missing is not an error. Reading the port
                // afterwards must write the default back as well as return it.
                key.DeleteValue(Resources.GatewayAgentPortRegKeyName, false);
            }

            Assert.Equal(int.Parse(Resources.DefaultGatewayAgentPort), SettingsClass.GatewayAgentPort);
            Assert.Equal(Resources.DefaultGatewayAgentPort, RegistryAccess.ReadFromRegistry(Resources.GatewayAgentPortRegKeyName));
        }

        [Fact]
        public void FailedWriteReturnsItsMessage()
        {
            // A value name of 16384 characters exceeds the registry's limit. The failed write must
            // come back as a non-empty message instead of an exception.
            Assert.NotEqual(string.Empty, RegistryAccess.WriteToRegistry(new string('v', 16384), "written"));
        }
    }
}

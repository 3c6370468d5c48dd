namespace RalriNia.GatewayAgent.GatewayAgentLIB {
    
    
    internal static class SettingsClass {
        
        internal static int GatewayAgentPort {
            get
            {
                string strGatewayAgentPort = RegistryAccess.ReadFromRegistry(RalriNia.GatewayAgent.GatewayAgentLIB.Properties.Resources.GatewayAgentPortRegKeyName);

                if (!Helper.IsNumeric(strGatewayAgentPort))
                {
                    strGatewayAgentPort = Constants.GatewayAgentDefaultListeningPort.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    RegistryAccess.WriteToRegistry(RalriNia.GatewayAgent.GatewayAgentLIB.Properties.Resources.GatewayAgentPortRegKeyName, strGatewayAgentPort);
                }
                int iGatewayAgentPort;
                System.Int32.TryParse(strGatewayAgentPort, out iGatewayAgentPort);
                return iGatewayAgentPort;
            }
            set
            {
                RegistryAccess.WriteToRegistry(RalriNia.GatewayAgent.GatewayAgentLIB.Properties.Resources.GatewayAgentPortRegKeyName, value.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }
        }

        internal static int GatewayAgentSslPort {
            get
            {
                string strGatewayAgentSslPort = RegistryAccess.ReadFromRegistry(RalriNia.GatewayAgent.GatewayAgentLIB.Properties.Resources.GatewayAgentSSLPortRegKeyName);

                if (!Helper.IsNumeric(strGatewayAgentSslPort))
                {
                    strGatewayAgentSslPort = Constants.GatewayAgentDefaultListeningSslPort.ToString();
                    RegistryAccess.WriteToRegistry(RalriNia.GatewayAgent.GatewayAgentLIB.Properties.Resources.GatewayAgentSSLPortRegKeyName, strGatewayAgentSslPort);
                }
                int iGatewayAgentSslPort;
                System.Int32.TryParse(strGatewayAgentSslPort, out iGatewayAgentSslPort);
                return iGatewayAgentSslPort;
            }
            set
            {
                RegistryAccess.WriteToRegistry(RalriNia.GatewayAgent.GatewayAgentLIB.Properties.Resources.GatewayAgentSSLPortRegKeyName, value.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }
        }

        internal static int SocketTimeout {
            get
            {
                string strSocketTimeOut = RegistryAccess.ReadFromRegistry(RalriNia.GatewayAgent.GatewayAgentLIB.Properties.Resources.SocketTimeOutInMilliSecondsRegKey);

                if (!Helper.IsNumeric(strSocketTimeOut))
                {
                    strSocketTimeOut = Constants.DefaultSocketTimeOutInMilliseconds;
                    RegistryAccess.WriteToRegistry(RalriNia.GatewayAgent.GatewayAgentLIB.Properties.Resources.SocketTimeOutInMilliSecondsRegKey, strSocketTimeOut);
                }
                int iSocketTimeOut;
                System.Int32.TryParse(strSocketTimeOut, out iSocketTimeOut);
                return iSocketTimeOut;
            }
            set
            {
                RegistryAccess.WriteToRegistry(RalriNia.GatewayAgent.GatewayAgentLIB.Properties.Resources.SocketTimeOutInMilliSecondsRegKey, value.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }
        }
    }
}

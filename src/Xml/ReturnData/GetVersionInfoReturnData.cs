/*
 * Carries a gateway agent's version and operating-system details in both directions:
 * createObjectFromXML reads them from a reply node, and createXMLFromObject writes them as child
 * elements under a given node. Lookup, parsing and node creation are left to Helper methods.
 */
using System;
using System.Xml;
using RalriNia.GatewayAgent.GatewayAgentLIB.Properties;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Xml.ReturnData
{
    sealed class GetVersionInfoReturnData : IReturnData
    {
        /// <summary>
        /// Read from the reply, but createXMLFromObject does not write it back out.
        /// </summary>
        string m_GatewayAgentVersion;
        bool m_GatewayAgentIsServer;
        string m_GatewayAgentOSInformation;
        string m_GatewayAgentOSVersion;

        internal bool GatewayAgentIsServer
        {
            get { return m_GatewayAgentIsServer; }
            set { m_GatewayAgentIsServer = value; }
        }

        internal string GatewayAgentOSInformation
        {
            get { return m_GatewayAgentOSInformation; }
            set { m_GatewayAgentOSInformation = value; }
        }

        internal string GatewayAgentOSVersion
        {
            get { return m_GatewayAgentOSVersion; }
            set { m_GatewayAgentOSVersion = value; }
        }

        internal string GatewayAgentVersion
        {
            get { return m_GatewayAgentVersion; }
            set { m_GatewayAgentVersion = value; }
        }
        

        /// <summary>
        /// erzeugt ein GetVersionInfoReturnObject aus einem XmlDokument heraus
        /// </summary>
        /// <param name="parentNode">Parent Node</param>
        internal override void createObjectFromXML(XmlNode parentNode)
        {
            // vorsicht reihenfolge ist wichtig
            m_GatewayAgentOSVersion = Helper.GetTextOfChildNodeFirstLevel(Resources.TargetOSVersionNode, parentNode);
            m_GatewayAgentOSInformation = Helper.GetTextOfChildNodeFirstLevel(Resources.TargetOSInformationNode, parentNode);
            // The server flag arrives as text and is turned into a bool by
            // Helper.ParseFriendlyBool.
            String retVal = Helper.GetTextOfChildNodeFirstLevel(Resources.TargetIsServerNode, parentNode);

            m_GatewayAgentIsServer = Helper.ParseFriendlyBool(retVal);
            m_GatewayAgentVersion = Helper.GetTextOfChildNodeFirstLevel(Resources.GatewayAgentVersionNode, parentNode); 
        }




        /// <summary>
        /// Erstellt Ein XML Dokument mit GetVersionInfo zur Übertragung an GW.
        /// </summary>
        internal override XmlNode createXMLFromObject(XmlNode parentNode, XmlDocument xmlDoc)
        {
           // The three nodes are built first and appended afterwards in the order OS version, OS
           // information, server flag, which differs from the build order; the agent version is
           // not written. The flag is passed in as a bool value.
           XmlNode childOSVersionNode = Helper.CreateNewNode(xmlDoc, Resources.TargetOSVersionNode, m_GatewayAgentOSVersion, false);
           XmlNode childIsServerNode = Helper.CreateNewNode(xmlDoc, Resources.TargetIsServerNode, m_GatewayAgentIsServer, false);
           XmlNode childTargetOSInformationNode = Helper.CreateNewNode(xmlDoc, Resources.TargetOSInformationNode, m_GatewayAgentOSInformation, false);

           parentNode.AppendChild(childOSVersionNode);
           parentNode.AppendChild(childTargetOSInformationNode);
           parentNode.AppendChild(childIsServerNode);

            // Returns the same parentNode it was given, now holding the new children, so the
            // caller can keep working on it.
            return parentNode;
        }
    }
}

/*
 * Carries the single Guid of a GetData request, built either directly or from an XML element's
 * text, and writes it back as one Guid child under the command node.
 */
using System;
using System.Xml;
using RalriNia.GatewayAgent.GatewayAgentLIB.Properties;
using static RalriNia.GatewayAgent.Utils.LogClass;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Xml.CommandParameter
{
    internal sealed class GetDataCommandParameter : ITransactionCommandParameter
    {
        private readonly Guid m_GuidOfObject;

        internal Guid GuidOfObject
        {
            get { return m_GuidOfObject; }
        }

        internal GetDataCommandParameter(Guid objectGuid)
        {
            m_GuidOfObject = objectGuid;
        }

        /// <summary>
        /// The element's InnerText must be Guid text that new Guid accepts; if parsing throws, the
        /// exception goes to GeneralLog.LogException and, should that return, the field keeps
        /// Guid.Empty.
        /// </summary>
        internal GetDataCommandParameter(XmlNode objectNode)
        {
            try
            {
                m_GuidOfObject = new Guid(objectNode.InnerText);
            }
            catch (Exception e)
            {
                GeneralLog.LogException(e, 1024, true);
            }
        }
        internal override XmlNode CreateXMLNodeFromObject(XmlDocument xmlDoc, XmlNode parentNode)
        {
            XmlNode GuidNode = Helper.CreateNewNode(xmlDoc, Resources.GuidNode, m_GuidOfObject);
            parentNode.AppendChild(GuidNode);

            return parentNode;
        }
    }
}

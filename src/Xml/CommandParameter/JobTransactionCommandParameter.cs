using System.Xml;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Xml.CommandParameter
{
    /// <summary>
    /// The job of an AddJob, UpdateJob or DeleteJob: the XML that the command element carries,
    /// written back under the command element unchanged.
    /// </summary>
    internal sealed class JobTransactionCommandParameter : ITransactionCommandParameter
    {
        private readonly string m_JobXml;

        internal JobTransactionCommandParameter(XmlNode commandNode)
        {
            m_JobXml = commandNode.InnerXml;
        }

        internal override XmlNode CreateXMLNodeFromObject(XmlDocument xmlDoc, XmlNode parentNode)
        {
            XmlDocumentFragment job = xmlDoc.CreateDocumentFragment();
            job.InnerXml = m_JobXml;
            parentNode.AppendChild(job);
            return parentNode;
        }
    }
}

using System.Xml;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Xml.ReturnData
{
    /// <summary>
    /// This Abstract Class serves as the Interface for the Return Data Classes
    /// 
    /// </summary>
    internal abstract class IReturnData
    {
        internal virtual void createObjectFromXML(XmlNode node)
        {
        }

        /// <summary>
        /// The base version returns null. Transaction reads the result directly, so a subclass used
        /// there must override this and return a node.
        /// </summary>
        internal virtual XmlNode createXMLFromObject(XmlNode parentNode, XmlDocument xmlDoc)
        {
            return null;
        }
    }
}

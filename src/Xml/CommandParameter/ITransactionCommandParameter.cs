using System.Xml;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Xml.CommandParameter
{
    /// <summary>
    /// This Abstract Class serves as the Interface for the Command Parameter Classes
    /// 
    /// </summary>
    internal abstract class ITransactionCommandParameter
    {

        /// <summary>
        /// The base version appends nothing and returns parentNode; subclasses add their own child
        /// nodes to it.
        /// </summary>
        internal virtual XmlNode CreateXMLNodeFromObject(XmlDocument xmlDoc, XmlNode parentNode)
        {
            return parentNode;
        }
    }
}

/*
 * Holds the product details a gateway agent reports back: module name, product name, version,
 * edition and code. Either constructor first resets the fields, and the XML constructor then fills
 * them from the child elements of a reply node through createObjectFromXML. The properties let
 * callers read or replace each value afterwards.
 */
using System;
using System.Xml;
using RalriNia.GatewayAgent.GatewayAgentLIB.Properties;


namespace RalriNia.GatewayAgent.GatewayAgentLIB.Xml.ReturnData
{
    sealed class GetAgentVersionReturnData : IReturnData
    {
      string m_ProductModuleName;
      string m_ProductName;
      Version m_ProductVersion;
      string m_ProductEdition;
      string m_ProductCode;

      internal string ProductEdition
      {
          get { return m_ProductEdition; }
          set { m_ProductEdition = value; }
      }

      internal string ProductCode
      {
        get { return m_ProductCode; }
        set { m_ProductCode = value; }
      }

      internal GetAgentVersionReturnData()
      {
        Clear();
      }

      internal GetAgentVersionReturnData(XmlNode xmlnode)
      {
          Clear();
          createObjectFromXML(xmlnode);
      }

        internal string ProductName
        {
            get { return m_ProductName; }
            set { m_ProductName = value; }
        }

        internal string ProductModuleName
        {
            get { return m_ProductModuleName; }
            set { m_ProductModuleName = value; }
        }
 
        internal Version ProductVersion
        {
            get { return m_ProductVersion; }
            set { m_ProductVersion = value;}
        }

        /// <summary>
        /// Resets name and module name to empty and the version to 0.0; edition and code are not
        /// touched, so they stay null until a matching node sets them.
        /// </summary>
        private void Clear()
        {
            m_ProductName = string.Empty;
            m_ProductVersion = new Version();
            m_ProductModuleName = string.Empty;
        }

        /// <summary>
        /// Walks the direct children only, comparing each element name to the node names in
        /// Resources without regard to case. A field whose node is absent keeps its cleared value,
        /// and if a name repeats, the last node wins.
        /// </summary>
        internal override void createObjectFromXML(XmlNode parentNode)
        {
            foreach (XmlNode childNode in parentNode)
            {
                if (childNode.Name.ToLower().Equals(Resources.ProductNameNode.ToLower(), StringComparison.InvariantCultureIgnoreCase))
                {
                    m_ProductName = childNode.InnerText;
                }
                if (childNode.Name.ToLower().Equals(Resources.ProductVersionNode.ToLower(), StringComparison.InvariantCultureIgnoreCase))
                {
                    m_ProductVersion = new Version(childNode.InnerText);
                }
                if (childNode.Name.ToLower().Equals(Resources.ProductModuleNameNode.ToLower(), StringComparison.InvariantCultureIgnoreCase))
                {
                    m_ProductModuleName = childNode.InnerText;
                }
                if (childNode.Name.ToLower().Equals(Resources.ProductEditionNode.ToLower(), StringComparison.InvariantCultureIgnoreCase))
                {


                    m_ProductEdition = childNode.InnerText;
                }
                if (childNode.Name.ToLower().Equals(Resources.ProductCodeNode.ToLower(), StringComparison.InvariantCultureIgnoreCase))
                {


                    m_ProductCode = childNode.InnerText;
                }

            }
        }
    }
}

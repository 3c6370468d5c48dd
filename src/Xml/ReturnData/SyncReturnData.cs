/*
 * Holds the results of a Sync command: parallel lists of object Guids and creation dates, plus raw
 * module data. createObjectFromXML fills the lists from the children of a return-data element, and
 * createXMLFromObject writes them back as alternating Guid and Created elements paired by index.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using RalriNia.GatewayAgent.GatewayAgentLIB.Properties;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Xml.ReturnData
{
    internal sealed class SyncReturnData : IReturnData
    {
        private List<DateTime> m_ObjectDates;
        private List<Guid> m_ObjectGuids;
        private String m_ModuleData;

        internal  String ModuleData
        {
            get { return m_ModuleData; }
            set { m_ModuleData = value; }
        }

        internal List<DateTime> ObjectDates
        {
            get { return m_ObjectDates; }
            set { m_ObjectDates = value; }
        }

        internal List<Guid> ObjectGuids
        {
            get { return m_ObjectGuids; }
            set { m_ObjectGuids = value; }
        }

        internal SyncReturnData()
        {
            Clear();
        }
        internal SyncReturnData(XmlNode xmlnode)
        {
            Clear();
            createObjectFromXML(xmlnode);
        }

        private void Clear()
        {
            m_ObjectDates = new List<DateTime>();
            m_ObjectGuids = new List<Guid>();
        }

        /// <summary>
        /// Only direct children are read, matched by name while ignoring case; ModuleData keeps its
        /// InnerXml so nested markup survives, and elements with any other name are ignored.
        /// </summary>
        internal override void createObjectFromXML(XmlNode parentNode)
        {
            DateTime date;

            foreach (XmlNode child in parentNode)
            {
                if (child.Name.Equals(Resources.ModuleDataNode, StringComparison.InvariantCultureIgnoreCase))
                {
                    m_ModuleData = child.InnerXml;
                }
                else
                {
                    if (child.Name.Equals(Resources.GuidNode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Text that is not a valid Guid makes the Guid constructor throw, which
                        // ends the parse with the lists partly filled.
                        m_ObjectGuids.Add(new Guid(child.InnerText));
                    }

                    if (child.Name.Equals(Resources.CreatedNode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // If the text does not parse, TryParse sets date to DateTime.MinValue and
                        // that value is still added, so each Created element keeps its place in
                        // the list.
                        DateTime.TryParse(child.InnerText, out date);
                        m_ObjectDates.Add(date);
                    }
                }
            }
        }

        internal override XmlNode createXMLFromObject(XmlNode parentNode, XmlDocument xmlDoc)
        {
            for (int i = 0; i < m_ObjectGuids.Count; i++)
            {
                // Create the Guid XML Node
                XmlNode GuidNode = Helper.CreateNewNode(xmlDoc, Resources.GuidNode, m_ObjectGuids[i]);

                // Example: Guids [A, B] with dates [X] give Guid A, Created X in UTC, Guid B, then
                // Created with the current local time, because B has no date at index 1.
                DateTime objectDate = DateTime.Now;
                if (m_ObjectDates.Count > i)
                {
                    objectDate = m_ObjectDates[i].ToUniversalTime();
                }
                XmlNode CreatedNode = Helper.CreateNewNode(xmlDoc, Resources.CreatedNode, objectDate);

                parentNode.AppendChild(GuidNode);
                parentNode.AppendChild(CreatedNode);
            }

            return parentNode;
        }
    }
}

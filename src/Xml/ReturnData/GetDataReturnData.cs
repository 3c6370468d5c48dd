using System;
using System.Xml;
using System.Collections.ObjectModel;
using RalriNia.GatewayAgent.Utils;
using RalriNia.GatewayAgent.GatewayAgentLIB;
using RalriNia.GatewayAgent.GatewayAgentLIB.Xml;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Xml.ReturnData
{
    /// <summary>
    /// Wraps ObjectXML as node into GetDataReturnData
    /// </summary>
    sealed class GetDataReturnData : IReturnData
   {

       private string m_ObjectAsXMLString;

       internal string ObjectAsXMLString
       {
           get { return m_ObjectAsXMLString; }
           set { m_ObjectAsXMLString = value; }
       }
       /// <summary>
       /// Standard Constructor
       /// </summary>
       internal GetDataReturnData() { }

       /// <summary>
       /// Constructor which fills in an Object
       /// </summary>
       /// <param name="node">node containing the returned data</param>
       internal GetDataReturnData(XmlNode node)
       {
           // OuterXml keeps the node's own element, so the stored string includes the wrapping
           // tag.
           m_ObjectAsXMLString = node.OuterXml;
       }     

       /// <summary>
       /// Splits the data in to a collection based on the given type to split by
       /// </summary>
       /// <param name="getJobs">type to split on</param>
       /// <returns>Collection with for each job a string</returns>
       internal Collection<string> GetJobsOrReportXMLStrings(bool getJobs)
       {
           Collection<string> objectsAsXMLStrings = new Collection<string>();
           XmlDocument xmlDoc = new XmlDocument();
           // With no resolver, external DTDs and entities are not fetched while parsing.
           xmlDoc.XmlResolver = null;

           // A failure is logged and whatever was collected so far is returned, which is empty if
           // parsing failed; nothing escapes this block.
           try
           {
               //create xmldocument with all jobs                
               xmlDoc.InnerXml = m_ObjectAsXMLString;

               //get nodes
               Collection<XmlNode> nodes = new Collection<XmlNode>();

               //get job nodes (if requested)
               if (getJobs)
               {
                   // true selects job nodes and false selects report nodes; exactly one of the two
                   // lookups runs.
                   nodes = Helper.FindNodesByName(RalriNia.GatewayAgent.GatewayAgentLIB.Properties.Resources.JobNodeName, xmlDoc);
               }

               //get report nodes (if requested)
               if (!getJobs)
               {
                   nodes = Helper.FindNodesByName(RalriNia.GatewayAgent.GatewayAgentLIB.Properties.Resources.ReportNodeName, xmlDoc);
               }

               //fill up with each job as seperate xml string
               foreach (XmlNode node in nodes)
               {
                   // Each entry is the complete element markup of one job or report.
                   objectsAsXMLStrings.Add(node.OuterXml);
               }
           }
           catch (System.Exception ex)
           {
               LogClass.GeneralLog.LogException(ex, (int)GAMessageCode.XML_PARSING_ERROR, true);
           }
           return objectsAsXMLStrings;
       }

        #region Inherited Abstract
       /// <summary>
       /// Deserializes Object from given node
       /// </summary>
       /// <param name="node">node as XML node</param>
        internal override void createObjectFromXML(XmlNode node)
        {
            // OuterXml keeps the element markup, as the constructor does.
            m_ObjectAsXMLString = node.OuterXml;       
        }

       /// <summary>
       /// Serializes Object of current class to the given XML document
       /// </summary>
       /// <param name="parentNode">parent node where the object should be attached</param>
       /// <param name="xmlDoc">xml document</param>
       /// <returns>parent node</returns>
        internal override XmlNode createXMLFromObject(XmlNode parentNode, XmlDocument xmlDoc)
        {
            // Setting InnerXml replaces all existing children of parentNode. Malformed markup
            // throws XmlException here, and it is not caught.
            parentNode.InnerXml = m_ObjectAsXMLString;
            return parentNode;            
        }
        #endregion
   }
}

/*
 * Models one XML transaction exchanged with a product agent: return code and message, additional
 * info, the target host and port, a command name with its parameters, and typed return data. The
 * string constructor runs CreateTransactionObjectFromXML, which picks parameter and return-data
 * classes by matching the command name against enmJobType values without regard to case.
 * ToXMLString and ToString go the other way through the static CreateXMLFromObject, which
 * CreateXMLFromData also uses for replies that carry only a result.
 */
using System.Collections.Generic;
using System.Xml;
using RalriNia.GatewayAgent.GatewayAgentLIB.Xml.CommandParameter;
using RalriNia.GatewayAgent.GatewayAgentLIB.Xml.ReturnData;
using RalriNia.GatewayAgent.GatewayAgentLIB.Properties;
using System.Diagnostics.CodeAnalysis;

namespace RalriNia.GatewayAgent.GatewayAgentLIB.Xml
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal class Transaction
    {
        private string m_Command;
		private int m_PortOfProductAgent;
		private string m_HostNameOfProductAgent;
        private int m_ReturnCode;
        private IReturnData m_ReturnData;
        private string m_ReturnMessage;
        private List<ITransactionCommandParameter> m_CommandParameters;

        private string m_AdditionalInfo;

        internal List<ITransactionCommandParameter> CommandParameters
        {
            get { return m_CommandParameters; }
            set { m_CommandParameters = value; }
        }

		internal int PortOfProductAgent
		{
			get { return m_PortOfProductAgent; }
			set { m_PortOfProductAgent = value; }

		}

        internal string Command
        {
            get { return m_Command; }
            set { m_Command = value; }
        }

        internal string AdditionalInfo
        {
            get { return m_AdditionalInfo; }
            set { m_AdditionalInfo = value; }
        }

        internal string HostNameOfProductAgent
        {
            get { return m_HostNameOfProductAgent; }
            set { m_HostNameOfProductAgent = value; }
        }

        internal int ReturnCode
        {
            get { return m_ReturnCode; }
            set { m_ReturnCode = value; }
        }

        internal string ReturnMessage
        {
            get { return m_ReturnMessage; }
            set { m_ReturnMessage = value; }
        }

        internal IReturnData ReturnData
        {
            get { return m_ReturnData; }
            set { m_ReturnData = value; }
        }

        internal Transaction()
        {
            Clear();
        }

        internal Transaction(string xmlStringToParse)
        {
            Clear();
            CreateTransactionObjectFromXML(xmlStringToParse);
        }

        /// <summary>
        /// Builds a reply that carries only a result and the command name, with no parameters, no
        /// return data and port 0.
        /// </summary>
        internal Transaction(int resultCode, string resultMessage, string command)
        {
            Clear();
            m_ReturnCode = resultCode;
            m_ReturnMessage = resultMessage;
            m_Command = command;
        }

        /// <summary>
        /// Message and additional info start as empty strings so that CreateXMLFromObject leaves
        /// their elements out; m_Command and m_ReturnData are not set here and start as null on a
        /// new instance.
        /// </summary>
        private void Clear()
        {
            m_ReturnMessage = string.Empty;
            m_ReturnCode = 0;
            m_AdditionalInfo = string.Empty;

            m_CommandParameters = new List<ITransactionCommandParameter>();

            ///Initialize to this value....if a value comes back in the XML
            ///then we will update this
            m_PortOfProductAgent = 0;
            m_HostNameOfProductAgent = string.Empty;
        }

        internal void CreateTransactionObjectFromXML(string xmLDataToParse)
        {
            XmlDocument xml = new XmlDocument();
            // With no resolver, external DTDs and entities that the incoming text references are
            // not fetched while it is loaded.
            xml.XmlResolver = null;
            xml.InnerXml = xmLDataToParse;
            // The transaction element is looked up by Helper.FindNodeByNameOneLevel, and every
            // value below is read relative to it.
            XmlNode Tx = Helper.FindNodeByNameOneLevel(Resources.TransactionNode, xml);
            if (Tx == null)
            {
                throw new System.Exception("transaction Node is Missing!");
            }

            // A missing or empty return code stays 0, and text that is not an integer also gives 0
            // because TryParse sets its output to 0 on failure.
            string temp = Helper.GetTextOfChildNodeFirstLevel(Resources.ReturnCodeNode, Tx);
            int ret = 0;
            if (!string.IsNullOrEmpty(temp))
            {
                int.TryParse(temp, out ret);
            }
            m_ReturnCode = ret;
            m_ReturnMessage = Helper.GetTextOfChildNodeFirstLevel(Resources.ReturnMessageNode, Tx);
            m_AdditionalInfo = Helper.GetTextOfChildNodeFirstLevel(Resources.AdditionalInfoNode, Tx);
            m_HostNameOfProductAgent = Helper.GetTextOfChildNodeFirstLevel(Resources.HostNameOfProductAgentNode, Tx);

            // The port follows the same rule: for example, an empty element or the text abc gives
            // 0, while 8080 gives 8080.
            temp = Helper.GetTextOfChildNodeFirstLevel(Resources.PortOfProductAgentNode, Tx);
            int iPort = 0;
            if (!string.IsNullOrEmpty(temp))
            {
                int.TryParse(temp, out iPort);
            }
            m_PortOfProductAgent = iPort;


            // The command element is optional, but when it is present its name attribute is
            // required; when it is absent, m_Command is left as it was.
            XmlNode CommandNode = Helper.FindNodeByNameOneLevel(Resources.CommandNode, Tx);

            if (CommandNode != null)
            {
                m_Command = Helper.RetrieveAttributeOfNode(CommandNode,
                                                                       Resources.CommandNameAttribute);

                if (string.IsNullOrEmpty(m_Command))
                {
                    throw new System.Exception("no command object found, failed converting to Object");
                }
                //Create the Parameter Class for Jobs
                //and add it in the list Parameters List
                if (m_Command.ToUpperInvariant().Equals(enmJobType.AddJob.ToString().ToUpperInvariant()) ||
                    m_Command.ToUpperInvariant().Equals(enmJobType.UpdateJob.ToString().ToUpperInvariant()) ||
                    m_Command.ToUpperInvariant().Equals(enmJobType.DeleteJob.ToString().ToUpperInvariant()))
                {
                    // Add, update and delete jobs each get one parameter object, built from the
                    // whole command element.
                    JobTransactionCommandParameter JobParam = new JobTransactionCommandParameter(CommandNode);
                    m_CommandParameters.Add(JobParam);
                }

                // Upper-casing both sides with the invariant culture makes the match ignore case,
                // so a command named getdata also selects GetData.
                if (m_Command.ToUpperInvariant().Equals(enmJobType.GetData.ToString().ToUpperInvariant()))
                {
                    ///GetData can have multiple Guids, each one will have its own <Guid></Guid> Node
                    ///So we have to handle them all
                    System.Collections.ObjectModel.Collection<XmlNode> Nodes = Helper.FindNodesByNameOneLevel
                                        (Resources.GuidNode, CommandNode);
                    // Each Guid element becomes its own GetDataCommandParameter, kept in document
                    // order.
                    foreach (XmlNode GuidNode in Nodes)
                    {
                        GetDataCommandParameter GetDataCommandParam = new GetDataCommandParameter(GuidNode);
                        m_CommandParameters.Add(GetDataCommandParam);
                    }
                }
            }

            // Every return-data element is processed and each match replaces ReturnData, so with
            // several elements only the last one's data is kept; commands with no branch here
            // leave ReturnData as it was.
            System.Collections.ObjectModel.Collection<XmlNode> ReturnNodes = Helper.FindNodesByNameOneLevel(Resources.ReturnDataNode, Tx);

            foreach (XmlNode ReturnNode in ReturnNodes)
            {
                if (m_Command.ToUpperInvariant().Equals(enmJobType.Sync.ToString().ToUpperInvariant()))
                {
                    ReturnData = new SyncReturnData(ReturnNode);
                }

				if (m_Command.ToUpperInvariant().Equals(enmJobType.GetData.ToString().ToUpperInvariant()))
				{
					ReturnData = new GetDataReturnData(ReturnNode);
				}

				if (m_Command.ToUpperInvariant().Equals(enmJobType.GetVersionInfo.ToString().ToUpperInvariant()))
				{
				    // These two return-data types are created empty and then filled by calling
				    // createObjectFromXML on the element.
				    GetVersionInfoReturnData getVersionInfo = new GetVersionInfoReturnData();
				    getVersionInfo.createObjectFromXML(ReturnNode); 
					ReturnData = getVersionInfo;
				}

                if (m_Command.ToUpperInvariant().Equals(enmJobType.GetAgentVersion2.ToString().ToUpperInvariant()))
                {
                    GetAgentVersionReturnData gav2 = new GetAgentVersionReturnData();
                    gav2.createObjectFromXML(ReturnNode);
                    ReturnData = gav2;
                }
            }
        }

        /// <summary>
        /// Returns the same text as ToXMLString, so formatting the object gives its XML.
        /// </summary>
        public override string ToString()
        {
            return ToXMLString();
        }

        /// <summary>
        /// Create the XML from the passed Object
        /// </summary>
        /// <param name="returnCode"></param>
        /// <param name="returnMessage"></param>
        /// <param name="additionalInfo"></param>
        /// <param name="returnData"></param>
        /// <param name="command"></param>
        /// <param name="commandParameters"></param>
        /// <param name="portOfProductAgent"></param>
        /// <returns></returns>
        internal static string CreateXMLFromObject(int returnCode,
                                                   string returnMessage,
                                                   string additionalInfo,
                                                   IReturnData returnData,
                                                   string command,
                                                   List<ITransactionCommandParameter> commandParameters,
                                                   int portOfProductAgent)
        {
            // Create first node and add to XML doc
            XmlDocument xmlDoc = new XmlDocument();
            // The declaration uses version 1.0 and the encoding name from Resources.UTF8; the
            // empty standalone argument leaves the standalone attribute out.
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", Resources.UTF8, string.Empty);

            xmlDoc.AppendChild(xmldecl);

            // Create the Transaction XML Node
            XmlNode TransactionNode = Helper.CreateNewNode(xmlDoc, Resources.TransactionNode, string.Empty, false);

            // Child order is fixed: return code, then message and additional info when they are
            // not empty, then return data, command, and port last; the return code and port are
            // always written, even when they are 0.
            XmlNode ResultNode = Helper.CreateNewNode(xmlDoc, Resources.ReturnCodeNode, returnCode, false);
            TransactionNode.AppendChild(ResultNode);

            if (!string.IsNullOrEmpty(returnMessage))
            {
                XmlNode MessageNode = Helper.CreateNewNode(xmlDoc, Resources.ReturnMessageNode, returnMessage, false);
                TransactionNode.AppendChild(MessageNode);
            }
            if (!string.IsNullOrEmpty(additionalInfo))
            {
                XmlNode AdditionalInfoNode = Helper.CreateNewNode(xmlDoc, Resources.AdditionalInfoNode, additionalInfo, false);
                TransactionNode.AppendChild(AdditionalInfoNode);
            }
            XmlNode ReturnDataNode = Helper.CreateNewNode(xmlDoc, Resources.ReturnDataNode, string.Empty, false);


            if (returnData != null)
            {
                // The return-data object may append to the node or return a different one, and the
                // result is kept only when it has text; for example, a SyncReturnData with no
                // Guids yields an empty node, so no return-data element is written.
                ReturnDataNode = returnData.createXMLFromObject(ReturnDataNode, xmlDoc);
                //Add Return Node only if there is anything in there (Data is valid)
                if (!string.IsNullOrEmpty(ReturnDataNode.InnerText))
                {
                    TransactionNode.AppendChild(ReturnDataNode);
                }
            }

            XmlNode CommandNode = Helper.CreateNewNode(xmlDoc, Resources.CommandNode, string.Empty, false);
            // Create Command Attribute
            XmlAttribute CommandNameAttribute = xmlDoc.CreateAttribute(Resources.CommandNameAttribute);
            // The name attribute is written even when command is empty, as happens through
            // CreateXMLFromData.
            CommandNameAttribute.Value = command;
            CommandNode.Attributes.Append(CommandNameAttribute);

            // Each parameter returns the node that the next one appends to, so parameters are
            // written in list order under one command element unless a parameter returns a
            // different node.
            for (int i = 0; i < commandParameters.Count; i++)
            {
                //Return NodeObject by appending info for each Parameter
                CommandNode = commandParameters[i].CreateXMLNodeFromObject(xmlDoc, CommandNode);
            }

            // add the Command XML node to the Transaction Node
            TransactionNode.AppendChild(CommandNode);

            XmlNode PortNode = Helper.CreateNewNode(xmlDoc, Resources.PortOfProductAgentNode,
                portOfProductAgent, false);
            // add the Port XML node to the Transaction Node
            TransactionNode.AppendChild(PortNode);

            // add the Transaction XML node to the document
            xmlDoc.AppendChild(TransactionNode);

            // Return InnerXML
            return xmlDoc.InnerXml;
        }

        internal string ToXMLString()
        {
            // Passes the current fields to CreateXMLFromObject; HostNameOfProductAgent is not one
            // of its inputs, so it does not appear in the output.
            return CreateXMLFromObject(m_ReturnCode, m_ReturnMessage,
                m_AdditionalInfo, m_ReturnData, m_Command, 
                m_CommandParameters, m_PortOfProductAgent);
        }

        internal static string CreateXMLFromData(string resultMessage, int resultCode)
        {

            // Example: CreateXMLFromData("ok", 5) yields a transaction with return code 5, message
            // ok, a command element with an empty name, and port 0, with no additional info or
            // return data.
            return CreateXMLFromObject(resultCode, resultMessage, string.Empty, null,string.Empty, 
                                        new List<ITransactionCommandParameter>(),0);
        }
    }
}

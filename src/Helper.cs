#region Using directives

using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

#endregion


namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    /// <summary>
    /// Static helpers for lenient parsing and for finding, reading and building XML nodes. Every
    /// name comparison here is ordinal and ignores case, so "Item" matches "item".
    /// </summary>
    public static class Helper
    {

        /// <summary>
        /// Converts a string of "True", "False", "Yes", or "No" to a boolean value
        /// </summary>
        /// <param name="toParse">The string to parse</param>
        /// <returns>
        /// Returns false unless the string is "True" or "Yes"
        /// </returns>
        internal static bool ParseFriendlyBool(string toParse)
        {
            // Null or empty input returns false before ToUpperInvariant is reached.
            if (string.IsNullOrEmpty(toParse))
            {
                return false;
            }

            // Invariant upper-casing makes "yes", "Yes" and "YES" equal, whatever the culture's
            // own casing rules are.
            toParse = toParse.ToUpperInvariant();
            switch (toParse)
            {
                case "TRUE":
                    return true;
                case "FALSE":
                    return false;
                case "YES":
                    return true;
                case "NO":
                    return false;
                // Any other text, such as "1" or "on", gives false instead of throwing.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Removes the given leading characters from each argument of the given string[]
        /// </summary>
        /// <param name="args">The string array whose content have to be processed</param>
        /// <param name="crapToRemove">Teh list of charaters to remove from the content of the array</param>
        public static void RemoveLeadingCrap(string[] args, char[] crapToRemove)
        {
            // Changes the array in place. Each character is trimmed in turn, so a mixed leading
            // run is only fully removed if its characters come in array order. For example, with
            // {'-', '/'}, "/-x" becomes "-x".
            for (int i = 0; i < args.Length; i++)
            {
                foreach (char c in crapToRemove)
                    args[i] = args[i].TrimStart(c);
            }
        }

        /// <summary>
        /// Determines whether the value is numeric. As from Microsoft.VisualBasic.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        internal static bool IsNumeric(object expression)
        {
            double result;
            // Null becomes an empty string and gives false. Parsing uses invariant format with
            // NumberStyles.Any, so "1,234.5", " 7 " and "(5)" all count as numeric.
            bool isNum = double.TryParse(Convert.ToString(expression, System.Globalization.CultureInfo.CurrentCulture), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out result);
            return isNum;
        }

        /// <summary>
        /// Determines whether the value is an int. As from Microsoft.VisualBasic.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        internal static bool IsInt32(object expression)
        {
            Int32 result;
            // NumberStyles.Integer allows only surrounding whitespace and a leading sign. "1,000"
            // and "1.0" fail, and values outside the Int32 range fail instead of wrapping.
            bool isNum = Int32.TryParse(Convert.ToString(expression, System.Globalization.CultureInfo.CurrentCulture), System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out result);
            return isNum;
        }

        /// <summary>
        /// Determines whether the value is an unsigned int. As from Microsoft.VisualBasic.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        internal static bool IsUint(object expression)
        {
            uint result;
            // Same rules as IsInt32 but for uint, so "-1" fails.
            bool isNum = uint.TryParse(Convert.ToString(expression, System.Globalization.CultureInfo.CurrentCulture), System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out result);
            return isNum;
        }

        /// <summary>
        /// Gets the object from XML.
        /// </summary>
        /// <param name="xmlContent">Content of the XML.</param>
        /// <param name="typeOfObject">Type of the object.</param>
        /// <returns></returns>
        internal static object GetObjectFromXml(string xmlContent, Type typeOfObject)
        {
            // Deserialization finishes before the using block disposes the reader. Malformed XML
            // makes Deserialize throw InvalidOperationException.
            using (System.IO.StringReader reader = new System.IO.StringReader(xmlContent))
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeOfObject);
                XmlReader xmlReader = XmlReader.Create(reader);
                return xmlSerializer.Deserialize(xmlReader);
            }
        }

        /// <summary>
        /// Retrieves the inner text of nodes of node.
        /// </summary>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="xmlNodeToSearchIn">The XML node to search in.</param>
        /// <returns></returns>
        internal static Collection<string> RetrieveInnerTextOfNodesOfNode(string nodeName, XmlNode xmlNodeToSearchIn)
        {
            // Returns an empty collection, never null, when nothing matches.
            Collection<string> retval = new Collection<string>();
            // Only the first depth-first match is used, and the text comes from its grandchildren.
            // For example, <list><item><a>1</a><b>2</b></item></list> with "list" gives "1", "2".
            XmlNode foundnode = Helper.FindNodeByName(nodeName, xmlNodeToSearchIn);
            if (foundnode != null)
            {
                foreach (XmlNode nd in foundnode)
                {
                    foreach (XmlNode child in nd.ChildNodes)
                        if (child.InnerText != null)
                            retval.Add(child.InnerText);
                }
            }
            return retval;
        }

        /// <summary>
        /// Retrieves the inner text of nodes of node.
        /// </summary>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <returns></returns>
        internal static string[] RetrieveInnerTextOfNodesOfNode(string nodeName, XmlDocument xmlDoc)
        {
            ArrayList arr = new ArrayList();
            // Unlike the XmlNode overload, this uses every match and takes the text of each
            // match's direct children.
            Collection<XmlNode> foundnodes = Helper.FindNodesByName(nodeName, xmlDoc);
            foreach (XmlNode node in foundnodes)
            {
                foreach (XmlNode child in node.ChildNodes)
                    if (child.InnerText != null)
                        arr.Add(child.InnerText);
            }
            return (string[])arr.ToArray(typeof(string));
        }

        /// <summary>
        /// Gets the text of child node (recursive).
        /// </summary>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        internal static string GetTextOfChildNodeRecursive(string nodeName, XmlNode node)
        {
            // An element that is present but empty gives string.Empty, just like a missing one.
            XmlNode foundnode = Helper.FindNodeByName(nodeName, node);
            if (foundnode != null && !string.IsNullOrEmpty(foundnode.InnerText))
                return foundnode.InnerText;
            return string.Empty;
        }

        /// <summary>
        /// Gets the text of child node (first level).
        /// </summary>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        internal static string GetTextOfChildNodeFirstLevel(string nodeName, XmlNode node)
        {
            // Looks at direct children only and uses the first match. Its InnerText is returned
            // even when empty.
            XmlNode foundnode = Helper.FindNodeByNameOneLevel(nodeName, node);
            if (foundnode == null)
                return string.Empty;
            return foundnode.InnerText;
        }

        /// <summary>
        /// Retrieves the inner text of nodes and childs of node.
        /// </summary>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        internal static string[] RetrieveInnerTextOfNodes(string nodeName, XmlNode node)
        {
            ArrayList arr = new ArrayList();
            // Returns the text of the matched nodes themselves. A match nested inside another
            // match is counted twice: <n>a<n>b</n></n> gives "ab", "b".
            Collection<XmlNode> foundnodes = Helper.FindNodesByName(nodeName, node);
            if (foundnodes != null)
            {
                foreach (XmlNode oNode in foundnodes)
                    if (oNode.InnerText != null)
                        arr.Add(oNode.InnerText);
            }
            return (string[])arr.ToArray(typeof(string));
        }

        /// <summary>
        /// Findes the nodes by name of a node. Includes all sub nodes.
        /// </summary>
        /// <param name="nodeNameToFind">The nodename to find.</param>
        /// <param name="xmlDocument">The XML doc.</param>
        /// <returns></returns>
        public static Collection<XmlNode> FindNodesByName(string nodeNameToFind, XmlDocument xmlDocument)
        {
            // Pre-order depth-first: a node comes before its descendants. The search starts at the
            // document's children, so the root element itself can match.
            List<XmlNode> retval = new List<XmlNode>();
            foreach (XmlNode nd in xmlDocument.ChildNodes)
            {
                if (String.Equals(nd.Name, nodeNameToFind, StringComparison.OrdinalIgnoreCase))
                    retval.Add(nd);

                // Recursion goes one call deeper for each nesting level of the document.
                if (nd.HasChildNodes)
                    retval.AddRange(Helper.FindNodesByName(nodeNameToFind, nd));
            }
            return new Collection<XmlNode>(retval);
        }

        /// <summary>
        /// Finds the node by name in one level. Not using recursive functions.
        /// </summary>
        /// <param name="nodeNameToFind">The node name to find.</param>
        /// <param name="nodeToStart">The node to start within.</param>
        /// <returns>The node or null if it was not found.</returns>
        internal static XmlNode FindNodeByNameOneLevel(string nodeNameToFind, XmlNode nodeToStart)
        {
            if (nodeToStart == null)
                throw new ArgumentNullException("nodeToStart");

            // Returns the first match in document order, or null.
            foreach (XmlNode nd in nodeToStart.ChildNodes)
                if (String.Equals(nd.Name, nodeNameToFind, StringComparison.OrdinalIgnoreCase))
                    return nd;
            return null;
        }

        /// <summary>
        /// Findes the nodes by name in one level.
        /// </summary>
        /// <param name="nodeNameToFind">The node name to find.</param>
        /// <param name="xmlDocument">The XML doc.</param>
        /// <returns></returns>
        internal static Collection<XmlNode> FindNodesByNameOneLevel(string nodeNameToFind, XmlDocument xmlDocument)
        {
            if (xmlDocument == null)
                throw new ArgumentNullException("xmlDocument");

            Collection<XmlNode> retval = new Collection<XmlNode>();
            // A document's direct children are the declaration, comments and the single root
            // element, so at most one element can match.
            foreach (XmlNode nd in xmlDocument.ChildNodes)
                if (String.Equals(nd.Name, nodeNameToFind, StringComparison.OrdinalIgnoreCase))
                    retval.Add(nd);
            return retval;
        }

        /// <summary>
        /// Findes the nodes by name in one level of node.
        /// </summary>
        /// <param name="nodeNameToFind">The node name to find.</param>
        /// <param name="parentnode">The parentnode.</param>
        /// <returns></returns>
        internal static Collection<XmlNode> FindNodesByNameOneLevel(string nodeNameToFind, XmlNode parentnode)
        {
            // Returns matching direct children in order, or an empty collection.
            Collection<XmlNode> retval = new Collection<XmlNode>();
            foreach (XmlNode nd in parentnode.ChildNodes)
                if (String.Equals(nd.Name, nodeNameToFind, StringComparison.OrdinalIgnoreCase))
                    retval.Add(nd);
            return retval;
        }

        /// <summary>
        /// Findes the node of a node by name. Includes all sub nodes.
        /// </summary>
        /// <param name="nodeNameToFind">The node name to find.</param>
        /// <param name="nodeToStart">The node from which to start to search.</param>
        /// <returns></returns>
        internal static XmlNode FindNodeByName(string nodeNameToFind, XmlNode nodeToStart)
        {
            if (nodeToStart == null)
                throw new ArgumentNullException("nodeToStart");

            XmlNode foundNd = null;
            // Each child's whole subtree is searched before its next sibling. So in
            // <r><a><x/></a><x/></r> the x inside a is returned.
            foreach (XmlNode nd in nodeToStart.ChildNodes)
            {
                if (String.Equals(nd.Name, nodeNameToFind, StringComparison.OrdinalIgnoreCase))
                    return nd;

                if (nd.HasChildNodes)
                {
                    foundNd = Helper.FindNodeByName(nodeNameToFind, nd);
                    if (foundNd != null)
                        return foundNd;
                }
            }
            return foundNd;
        }
        /// <summary>
        /// Findes the node of a node by name. Includes all sub nodes.
        /// </summary>
        /// <param name="nodeNameToFind">The node name to find.</param>
        /// <param name="nodeToStart">The node from which to start to search.</param>
        /// <returns></returns>
        internal static Collection<XmlNode> FindNodesByName(string nodeNameToFind, XmlNode nodeToStart)
        {
            // Same traversal as the XmlDocument overload. nodeToStart itself is never included,
            // even if its name matches.
            List<XmlNode> retval = new List<XmlNode>();
            foreach (XmlNode nd in nodeToStart.ChildNodes)
            {
                if (String.Equals(nd.Name, nodeNameToFind, StringComparison.OrdinalIgnoreCase))
                    retval.Add(nd);

                if (nd.HasChildNodes)
                    retval.AddRange(Helper.FindNodesByName(nodeNameToFind, nd));
            }
            return new Collection<XmlNode>(retval);
        }

        /// <summary>
        /// Retrieves an attribute out of a node
        /// </summary>
        /// <param name="nodeName">Name of the node to search in.</param>
        /// <param name="attributeName">Name of the attribute to search for.</param>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <returns></returns>
        internal static string RetrieveAttributeOfNode(string nodeName, string attributeName, XmlDocument xmlDoc)
        {
            // Matches are checked in document order, and the first matching attribute on any of
            // them is returned.
            Collection<XmlNode> foundnodes = Helper.FindNodesByName(nodeName, xmlDoc);
            foreach (XmlNode nd in foundnodes)
                foreach (XmlAttribute attrib in nd.Attributes)
                    if (attrib.Name.Equals(attributeName, StringComparison.OrdinalIgnoreCase))
                        return attrib.InnerText;
            // Empty both when no node and when no attribute is found, so callers cannot tell a
            // missing value from an empty one.
            return string.Empty;
        }

        /// <summary>
        /// Retrieves an attribute out of a node
        /// </summary>
        /// <param name="node">The node which has to be searched for the attribute.</param>
        /// <param name="attributeName">Name of the attribute to search for.</param>
        /// <returns></returns>
        internal static string RetrieveAttributeOfNode(XmlNode node, string attributeName)
        {
            // A null node gives string.Empty.
            if (node != null)
                foreach (XmlAttribute attrib in node.Attributes)
                    if (attrib.Name.Equals(attributeName, StringComparison.OrdinalIgnoreCase))
                        return attrib.InnerText;
            return string.Empty;
        }

        /// <summary>
        /// Creates a new node.
        /// </summary>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="nodeValue">The node value.</param>
        /// <param name="forViewing">if set to <c>true</c> [for viewing].</param>
        /// <returns></returns>
        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, string nodeValue, bool forViewing)
        {
            if (xmlDoc == null)
                throw new ArgumentNullException("xmlDoc");

            // Null becomes an empty value, so the element is written with no text.
            string finalNodeValue = nodeValue ?? string.Empty;
            // The element is created with no namespace URI.
            XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);
            newNode.InnerText = finalNodeValue;
            return newNode;
        }

        /// <summary>
        /// Creates a new node.
        /// </summary>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="forViewing">if set to <c>true</c> [for viewing].</param>
        /// <param name="attributes">The attributes.</param>
        /// <returns></returns>
        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, bool forViewing, Dictionary<string, string> attributes)
        {
            XmlNode newNode = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);
            // Attributes with null or empty values are left out entirely, not written as attr="".
            foreach (KeyValuePair<string, string> kvp in attributes)
            {
                if (!string.IsNullOrEmpty(kvp.Value))
                {
                    XmlAttribute attribute = xmlDoc.CreateAttribute(kvp.Key);
                    attribute.Value = kvp.Value;
                    newNode.Attributes.Append(attribute);
                }
            }
            return newNode;
        }

        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, string nodeValue)
        {
            return CreateNewNode(xmlDoc, nodeName, nodeValue, false);
        }

        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, Guid nodeValue)
        {
            return CreateNewNode(xmlDoc, nodeName, nodeValue, false);
        }

        public static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, DateTime nodeValue)
        {
            // RoundtripKind keeps the DateTime kind in the text: UTC ends in "Z", Local carries
            // its offset, and Unspecified has neither.
            return CreateNewNode(xmlDoc, nodeName, System.Xml.XmlConvert.ToString(nodeValue, XmlDateTimeSerializationMode.RoundtripKind), false);
        }

        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, bool nodeValue)
        {
            // XmlConvert writes lowercase "true"/"false", which ParseFriendlyBool reads back.
            return CreateNewNode(xmlDoc, nodeName, System.Xml.XmlConvert.ToString(nodeValue), false);
        }

        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, int nodeValue)
        {
            return CreateNewNode(xmlDoc, nodeName, System.Xml.XmlConvert.ToString(nodeValue), false);
        }

        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, char nodeValue)
        {
            return CreateNewNode(xmlDoc, nodeName, System.Xml.XmlConvert.ToString(nodeValue), false);
        }

        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, double nodeValue)
        {
            // XmlConvert writes culture-invariant text that can be parsed back. Infinity becomes
            // "INF" and NaN becomes "NaN".
            return CreateNewNode(xmlDoc, nodeName, System.Xml.XmlConvert.ToString(nodeValue), false);
        }

        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, Guid nodeValue, bool forViewing)
        {
            // The text set here is replaced below by the braced form.
            XmlNode newNode = Helper.CreateNewNode(xmlDoc, nodeName, System.Xml.XmlConvert.ToString(nodeValue), forViewing);
            //because guids are written incompatible between sqlxml and .net we added the surrounded brackets here
            StringBuilder sb = new StringBuilder("{");
            sb.Append(nodeValue);
            sb.Append("}");
            // Guid's default format has 36 characters, so the node text is 38 characters including
            // the braces.
            newNode.InnerXml = sb.ToString();
            return newNode;
        }

        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, DateTime nodeValue, bool forViewing)
        {
            // The forViewing text follows the current culture and is meant for display, not for
            // parsing back with XmlConvert.
            return forViewing ? CreateNewNode(xmlDoc, nodeName, nodeValue.ToString(CultureInfo.CurrentCulture), true) :
                CreateNewNode(xmlDoc, nodeName, System.Xml.XmlConvert.ToString(nodeValue, XmlDateTimeSerializationMode.RoundtripKind), false);
        }

        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, bool nodeValue, bool forViewing)
        {
            return CreateNewNode(xmlDoc, nodeName, System.Xml.XmlConvert.ToString(nodeValue), forViewing);
        }

        internal static XmlNode CreateNewNode(XmlDocument xmlDoc, string nodeName, double nodeValue, bool forViewing)
        {
            return CreateNewNode(xmlDoc, nodeName, System.Xml.XmlConvert.ToString(nodeValue), forViewing);
        }
    }
}

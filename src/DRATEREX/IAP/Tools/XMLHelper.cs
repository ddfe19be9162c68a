/*
 * Static helpers for editing XML with namespace-aware XPath. They can add an element with
 * attributes, remove matching nodes, select a single node, and copy nodes from one document into
 * another. ImportNodesIntoDocument combines the private SelectNodes with SelectNode and
 * ImportNode, so that copied subtrees belong to the destination document.
 */
using System.Linq;
using System.Collections.Generic;
using System.Xml;

namespace DRATEREX.IAP.Tools
{
    public class XMLHelper
    {
        /// <summary>
        /// Every attribute gets parametersNamespace, while the element gets elementNamespace. The
        /// new node is appended as the last child of baseNode.
        /// </summary>
        public static void AddNewNode(XmlDocument doc, XmlNode baseNode, string elementName, string elementNamespace, Dictionary<string, string> attributes, string parametersNamespace)
        {
            XmlNode node = doc.CreateNode(XmlNodeType.Element, elementName, elementNamespace);
            XmlAttributeCollection attributeCollection = node.Attributes;
            foreach (var attribute in attributes)
            {
                XmlAttribute newAttribute = doc.CreateAttribute(attribute.Key, parametersNamespace);
                newAttribute.Value = attribute.Value;
                attributeCollection.Append(newAttribute);
            }
            baseNode.AppendChild(node);
        }

        public static void RemoveNodes(string nodesPath, XmlDocument doc, XmlNamespaceManager nsm)
        {
            // The matches are copied into a list before the loop, so removing nodes while looping over
            // it doesn't skip any. If the path matches nothing, nothing is removed.
            var nodeList = doc.DocumentElement.SelectNodes(nodesPath, nsm).Cast<XmlNode>().ToList();
            foreach (XmlNode node in nodeList)
            {
                node.ParentNode.RemoveChild(node);
            }
        }

        /// <summary>
        /// The XPath is evaluated from the root element, and the result is null when nothing
        /// matches.
        /// </summary>
        public static XmlNode SelectNode(XmlDocument doc, string nodePath, XmlNamespaceManager nsm)
        {
            XmlElement root = doc.DocumentElement;
            XmlNode node = root.SelectSingleNode(nodePath, nsm);
            return node;
        }

        public static void ImportNodesIntoDocument(XmlDocument doc, XmlDocument importedDoc, string pathToImportedNode, string pathToParentNode, XmlNamespaceManager nsm)
        {
            var importedNodes = SelectNodes(importedDoc, pathToImportedNode, nsm);
            var parentNode = SelectNode(doc, pathToParentNode, nsm);

            // Throws XmlException before anything is appended when the source path yields no
            // children or the destination parent is missing, so a failed call leaves doc
            // unchanged.
            if (importedNodes.Count == 0 || parentNode == null)
            {
                throw new XmlException("Some nodes were not found in source or destination xml document");
            }

            foreach (var importedNode in importedNodes)
            {
                // A deep copy is made through ImportNode, because a node owned by another document
                // can't be appended to doc directly.
                var importedNodeClone = doc.ImportNode(importedNode, true);
                parentNode.AppendChild(importedNodeClone);
            }
        }

        /// <summary>
        /// Returns the children of each match, not the matches themselves. For a path matching one
        /// list element with three item children, the result is those three children, along with
        /// any text nodes among them.
        /// </summary>
        static List<XmlNode> SelectNodes(XmlDocument doc, string nodePath, XmlNamespaceManager nsm)
        {
            var allNodes = new List<XmlNode>();

            XmlElement root = doc.DocumentElement;
            var levelNodes = root.SelectNodes(nodePath, nsm).Cast<XmlNode>().ToList();
            foreach (var levelNode in levelNodes)
            {
                allNodes.AddRange(levelNode.ChildNodes.Cast<XmlNode>());
            }

            return allNodes;
        }
    }
}

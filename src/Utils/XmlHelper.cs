/*
 * Static helpers that build XmlDocuments with a UTF-8 declaration, append child elements and root
 * attributes, escape text, and write a document to a tab-indented file or to a string.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Quest.MaintenancePlan.PL.Utils
{
    /// <summary>
    /// Helper class for XML.
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// class constructor
        /// </summary>
        private XmlHelper()
        {
        }

        /// <summary>
        /// create an xml document
        /// </summary>
        /// <returns>xml document</returns>
        public static XmlDocument CreateXmlDocument()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration decl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");
            // DocumentElement is still null here, and InsertBefore with a null reference node
            // appends, so the declaration becomes the first node and a root added later follows
            // it.
            xmlDoc.InsertBefore(decl, xmlDoc.DocumentElement);
            return xmlDoc;
        }

        public static XmlDocument CreateXmlDocument(string rootName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration decl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");
            xmlDoc.InsertBefore(decl, xmlDoc.DocumentElement);
            XmlNode root = xmlDoc.CreateElement(rootName);
            xmlDoc.AppendChild(root);
            return xmlDoc;
        }

        /// <summary>
        /// add xml node element
        /// </summary>
        /// <param name="parent">parent node</param>
        /// <param name="name">name of a new element</param>
        /// <param name="value">value</param>
        /// <returns>new xml element</returns>
        public static XmlElement AddChild(XmlNode parent, string name, string value)
        {
            // Null means no element at all and the method returns null; an empty string still
            // creates an empty element.
            if (value == null)
            {
                return null;
            }
            XmlElement newChild = AddChild(parent, name);
            newChild.InnerText = value;
            parent.AppendChild(newChild);
            return newChild;
        }

        public static XmlElement AddChild(XmlNode parent, string name)
        {
            // The parent may be the document itself, whose OwnerDocument is null, so the document
            // is taken directly in that case.
            XmlDocument doc = parent is XmlDocument ? (XmlDocument)parent : parent.OwnerDocument;
            XmlElement child = doc.CreateElement(name);
            parent.AppendChild(child);
            return child;
        }

        public static void AddAttribute(XmlDocument doc, string Attribute, string value, string XMLPrefix, string XMLNameSpace)
        {
            // The attribute always goes on the root element; with no root the call does nothing.
            XmlElement xmlElement = doc.DocumentElement;
            if (xmlElement == null)
            {
	            return;
            }
            XmlAttribute attr = doc.CreateAttribute(XMLPrefix, Attribute, XMLNameSpace);
            attr.Value = value;
            xmlElement.Attributes.Append(attr);
        }

        /// <summary>
        /// save xml document
        /// </summary>
        /// <param name="xmlDoc">xml document</param>
        /// <param name="fileName">file name with path</param>
        public static void Save(XmlDocument xmlDoc, string fileName)
        {
            // false overwrites any existing file rather than appending.
            using (StreamWriter streamWriter = new StreamWriter(fileName, false))
            {
                using (XmlTextWriter xmlDocWriter = new XmlTextWriter(streamWriter))
                {
                    // Tab indentation, one tab per nesting level.
                    xmlDocWriter.Formatting = Formatting.Indented;
                    xmlDocWriter.IndentChar = '\t';
                    xmlDocWriter.Indentation = 1;

                    xmlDoc.WriteTo(xmlDocWriter);
                    xmlDocWriter.Flush();
                }
            }
        }

        /// <summary>
        /// Replaces &amp; first so the ampersands of the entities added afterwards are not escaped
        /// again; the hyphen becomes a character reference. Example: "a-&lt;b" gives
        /// "a&amp;#x2d;&amp;lt;b".
        /// </summary>
        public static string EncodePCDATA(string input)
        {
            return Regex.Replace(
                Regex.Replace(
                    Regex.Replace(
                        Regex.Replace(
                            input,
                            "&",
                            "&amp;"),
                        "<",
                        "&lt;"),
                    ">",
                    "&gt;"),
                "-",
                "&#x2d;");
       }

        /// <summary>
        /// Saving to a StringWriter writes the declaration with the writer's UTF-16 encoding, not
        /// the utf-8 set by CreateXmlDocument.
        /// </summary>
        public static string DocumentToString(XmlDocument xmlDoc)
        {
            StringBuilder sb = new StringBuilder("");
            StringWriter sw = new StringWriter(sb);
            xmlDoc.Save(sw);
            return sw.ToString();
        }

    }
}

/*
 * Maps an element's properties to and from XML and provides the hooks for reading from a
 * connection and generating scripts. Properties tagged with OrderXmlAttributeAttribute come from
 * ProxyLibrary's property cache. Simple values become attributes on the document root, ArrayList
 * values a list of child elements, and byte arrays hex text; ElementMapping values become nested
 * elements written by a recursive save. LoadFromXML, SaveToXML and Read wrap the virtual steps
 * between BeginInit and EndInit, and SaveToXML and Read then clear IsNew and IsChanged.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using Quest.MaintenancePlan.PL.DynamicCode;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.ClientSide;
using Quest.MaintenancePlan.Interfaces.Loggining;
using Quest.MaintenancePlan.Interfaces.Utils;

namespace Quest.MaintenancePlan.PL.Core
{
    [Serializable]
    public abstract class ElementMapping : Element
    {
        private const String PERSIST_LIST = "Array";
        private const String PERSIST_VALUE = "Value";
        protected static readonly String csRollbackScript = "if (@@error <> 0 OR @retCode <> 0) goto EndSave";

        #region protected

        protected virtual void CheckAfterLoad()
        {
        }

        /// <summary>
        /// A new document whose only node is an empty root element named rootName.
        /// </summary>
        protected static XmlDocument XMLDoc(String rootName)
        {
            var doc = new XmlDocument();
            var rootNode = doc.CreateElement(rootName);
            doc.AppendChild(rootNode);
            return doc;
        }

        /// <summary>
        /// Saves item into a separate document rooted at rootName, then imports that root deeply
        /// into doc and appends it under element. For rootName "Property" the item's attributes end
        /// up on a Property child of element.
        /// </summary>
        protected static void XMLSaveItemAttribute(XmlDocument doc, XmlElement element,
                                                   String rootName,
                                                   ElementMapping item)
        {
            var newDoc = XMLDoc(rootName);
            item.OnSaveToXML(newDoc);
            foreach (XmlNode node in newDoc)
            {
                var xmlNode = doc.ImportNode(node, true);
                element.AppendChild(xmlNode);
            }
        }

        /// <summary>
        /// Prefix and namespace are empty by default, so attributes and elements are written and
        /// looked up unqualified.
        /// </summary>
        protected virtual String XMLPrefix
        {
            get { return String.Empty; }
        }

        protected virtual String XMLNameSpace
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// A null element is ignored; EndInit runs even if loading throws.
        /// </summary>
        public void LoadFromXML(XmlElement element)
        {
            if (element == null)
                return;
            BeginInit();
            try
            {
                OnLoadFromXML(element);
            }
            finally
            {
                EndInit();
            }
        }

        /// <summary>
        /// IsNew and IsChanged are cleared only when saving finishes without an exception.
        /// </summary>
        public void SaveToXML(XmlDocument doc)
        {
            BeginInit();
            try
            {
                OnSaveToXML(doc);
            }
            finally
            {
                EndInit();
            }
            IsNew = false;
            IsChanged = false;
        }

        protected virtual void OnLoadFromXML(XmlElement element)
        {
            var setter = XmlPropertySetter.Instance;
            var properties = ProxyLibrary.GetPropertyCache<OrderXmlAttributeAttribute>(GetType());
            foreach (var item in properties)
            {
                var attribute = item.Attribute as OrderXmlAttributeAttribute;
                if (attribute == null)
                    continue;
                // An empty name defaults to the property's own name and is written back into the
                // cached attribute, so later calls reuse it.
                var attributeName = attribute.AttributeName;
                if (String.IsNullOrEmpty(attributeName))
                {
                    attributeName = item.Core.Info.Name;
                    attribute.AttributeName = attributeName;
                }
                var propType = item.Core.InfoType;
                var isMapping = typeof (ElementMapping).IsAssignableFrom(propType);
                // A property of an ElementMapping type is loaded into its existing instance from
                // child elements of that name and is never replaced; any other property without a
                // setter is only logged.
                if (item.Core.Set == null || isMapping)
                {
                    if (isMapping)
                    {
                        var mapping = (ElementMapping)item.Core.Get(this);
                        var nodes = element.SelectNodes(attributeName);
                        if (nodes != null && mapping != null)
                        {
                            foreach (XmlElement itemElement in nodes)
                            {
                                mapping.LoadFromXML(itemElement);
                            }
                        }
                    }
                    else
                        LogManager.Log.InfoFormat("[LoadFromXML: {0}]. Missing property set: '{1}'",
                                                  GetType().Name, attribute.AttributeName);
                }
                else
                {
                    Object propValue = null;
                    try
                    {
                        // Reads NameArray/Name elements with a Value attribute; every value comes
                        // back as a string, and a missing list still sets an empty ArrayList.
                        if (propType == typeof(ArrayList))
                        {
                            propValue = new ArrayList();
                            var listNodeName = attributeName + PERSIST_LIST;
                            var nodeList = element.SelectNodes(listNodeName+"/"+attributeName);
                            if (nodeList != null)
                            {
                                foreach (XmlElement itemElement in nodeList)
                                {
                                    var attr = itemElement.Attributes.GetNamedItem(PERSIST_VALUE, XMLNameSpace);
                                    if (attr != null)
                                        ((IList)propValue).Add(attr.Value);
                                }
                            }
                            item.Core.Set(this, propValue);
                        }
                        else if (propType == typeof(byte[]))
                        {
                            var nodeList = element.SelectNodes(attributeName);
                            if (nodeList != null)
                            {
                                foreach (XmlElement itemElement in nodeList)
                                {
                                    // Hex text with line breaks removed, two characters per byte:
                                    // "0AFF" gives 0x0A, 0xFF. With several matching elements the
                                    // last one wins; with none the property is set to null.
                                    var value = itemElement.InnerText.Replace(Environment.NewLine, String.Empty);
                                    var data = new byte[value.Length >> 1];
                                    for (var i = 0; i < value.Length; i +=2)
                                        data[i >> 1] = Convert.ToByte(value.Substring(i, 2), 16);
                                    propValue = data;
                                }
                            }
                            item.Core.Set(this, propValue);
                        }
                        else
                        {
                            // Simple values come from a root attribute; that node, or null when it
                            // is absent, is handed to XmlPropertySetter to apply.
                            var nodeValue = element.Attributes.GetNamedItem(attributeName, XMLNameSpace);
                            setter.Get(this, item.Core, nodeValue);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing property is logged, and loading goes on with the next one.
                        LogManager.Log.ErrorFormat("[LoadFromXML: {0}]. Property: '{1}'. Error: {2}",
                                                   GetType().Name, attribute.AttributeName, e.Message);
                    }
                }
            }
        }

        protected virtual void OnSaveToXML(XmlDocument doc)
        {
            var rootNode = doc.DocumentElement;
            if (rootNode == null)
                return;
            var properties = ProxyLibrary.GetPropertyCache<OrderXmlAttributeAttribute>(GetType());
            foreach (var item in properties)
            {
                var attribute = item.Attribute as OrderXmlAttributeAttribute;
                if (item.Core.Get == null || attribute == null)
                    continue;
                var propValue = item.Core.Get(this);
                // A null value writes nothing, so loading leaves such a property unchanged, except
                // ArrayList and byte[] ones, which are then set to an empty list or null.
                if (ReferenceEquals(propValue, null))
                    continue;
                var attributeName = attribute.AttributeName;
                if (String.IsNullOrEmpty(attributeName))
                {
                    attributeName = item.Core.Info.Name;
                    attribute.AttributeName = attributeName;
                }
                var propType = propValue.GetType();

                // Nested mappings are chosen by the declared type, the list and byte cases by the
                // runtime type.
                if (typeof(ElementMapping).IsAssignableFrom(item.Core.InfoType))
                    XMLSaveItemAttribute(doc, rootNode, attributeName, (ElementMapping)propValue);
                else if (propType == typeof(ArrayList))
                {
                    var arr = (IList)propValue;
                    // An empty list writes nothing.
                    if (arr.Count > 0)
                    {
                        var listName = attributeName + PERSIST_LIST;
                        var xmlList = doc.CreateElement(XMLPrefix, listName, XMLNameSpace);
                        rootNode.AppendChild(xmlList);
                        foreach (var item1 in arr)
                        {
                            var xmlItem = doc.CreateElement(XMLPrefix, attributeName, XMLNameSpace);
                            xmlList.AppendChild(xmlItem);
                            var attr = doc.CreateAttribute(XMLPrefix, PERSIST_VALUE, XMLNameSpace);
                            attr.Value = item1.ToString();
                            xmlItem.Attributes.Append(attr);
                        }
                    }
                }
                else if (propType == typeof(byte[]))
                {
                    var builder = new StringBuilder();
                    // Starts at 40 so a line break comes before the first byte; each line then
                    // holds 40 bytes (80 hex characters), and a final break closes the text. An
                    // empty array yields a single break.
                    var lineCount = 40;
                    foreach (var b in (byte[])propValue)
                    {
                        if (lineCount == 40)
                        {
                            builder.Append(Environment.NewLine);
                            lineCount = 0;
                        }
                        builder.Append(b.ToString("X2"));
                        lineCount++;
                    }
                    builder.Append(Environment.NewLine);
                    var xmlItem = doc.CreateElement(XMLPrefix, attributeName, XMLNameSpace);
                    xmlItem.InnerText = builder.ToString();
                    rootNode.AppendChild(xmlItem);
                }
                else
                {
                    // Any String property carrying PasswordPropertyTextAttribute, whatever its
                    // flag, is passed through Crypt.EncryptPassword before writing.
                    if (propType == typeof(String) && Attribute.GetCustomAttribute(item.Core.Info, typeof(PasswordPropertyTextAttribute)) != null)
                        propValue = Crypt.EncryptPassword(propValue.ToString());
                    var attributes = doc.CreateAttribute(XMLPrefix, attributeName, XMLNameSpace);
                    // Other values are written with ToString, so their text form depends on each
                    // type.
                    attributes.Value = propValue.ToString();
                    rootNode.Attributes.Append(attributes);
                }
            }
        }

        /// <summary>
        /// Same pattern as LoadFromXML, filling the element from a CoreConnection through OnRead;
        /// the element counts as persisted and unchanged only if OnRead returns normally.
        /// </summary>
        internal void Read(CoreConnection connection)
        {
			BeginInit();
			try
			{
				OnRead(connection);
				IsNew = false;
				IsChanged = false;
			}
			finally
			{
				EndInit();
			}
        }

        /// <summary>
        /// These virtual hooks do nothing here; subclasses supply the reading, script and
        /// description logic.
        /// </summary>
        internal virtual void OnRead(CoreConnection connection)
        {
        }

        internal virtual void GenerateScript(StringBuilder sql)
        {
        }

        internal virtual void GenerateDeleteScript(StringBuilder sql)
        {
            
        }

        internal virtual void FromDescription(object desc)
        {
        }

        #endregion
    }
}

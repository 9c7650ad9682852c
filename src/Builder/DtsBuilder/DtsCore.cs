/*
 * Serves as the base for every object that mirrors a DTS package XML element alongside a
 * maintenance-plan object, called the inner object. Each instance holds its bound XML node and the
 * inner object. It also holds a parent link, through which the namespace manager and the package
 * format version are inherited. LoadFromXML reads the properties marked with DtsAttributeAttribute
 * into the wrapper by reflection and then pushes them into the inner object. SaveToXML first pulls
 * values from the inner object and then writes the properties as DTS:Property elements or nested
 * elements. Format versions above 3 are read from XML attributes, and older versions from Property
 * child elements.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Quest.MaintenancePlan.PL.ClientSide;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.DynamicCode;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Interface;
using Quest.MaintenancePlan.Interfaces.Loggining;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.MaintenancePlan;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
	internal class DtsCore : Disposable, IDtsPersist
	{
		#region Persist Password

		public const string PERSIST_PREFIX = "DTS";
		public const string PERSIST_NAMESPACE = "www.microsoft.com/SqlServer/Dts";
		public const string PERSIST_ObjectData = "ObjectData";
		public const string PERSIST_PROPERTY = "Property";
		public const string PERSIST_NAME = "Name";
		public const string PERSIST_DATATYPE = "DataType";

		#endregion

		#region XmlHelper Tools

		/// <summary>
		/// Qualifies a local name with the DTS prefix. For example, "Executable" becomes
		/// "DTS:Executable", which NamespaceManager resolves in XPath queries.
		/// </summary>
		public static string XmlPrefix(string query)
		{
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:{1}", PERSIST_PREFIX, query);
		}

		/// <summary>
		/// Returns null, not an empty list, while no node is bound, so callers must check for null.
		/// </summary>
		public XmlNodeList SelectNodes(string query)
		{
			return ElementNode == null ? null : ElementNode.SelectNodes(XmlPrefix(query), NamespaceManager);
		}

		public XmlNode SelectSingleNode(string query)
		{
			return ElementNode == null ? null : ElementNode.SelectSingleNode(XmlPrefix(query), NamespaceManager);
		}

		/// <summary>
		/// Requires a bound ElementNode. The new element is created in the DTS namespace but is not
		/// appended anywhere.
		/// </summary>
		public XmlNode CreateElement(string element)
		{
			return ElementNode.OwnerDocument.CreateElement(PERSIST_PREFIX, element, PERSIST_NAMESPACE);
		}

		public XmlAttribute CreateAttribute(string attribute)
		{
			return ElementNode.OwnerDocument.CreateAttribute(attribute, PERSIST_NAMESPACE);
		}

		#endregion

		#region RefId

		public DtsCore Parent { get; protected set; }

		#endregion

		#region Inner Object

		private object innerObject;
		public object InnerObject
		{
			get { return innerObject; }
			// Assigning a non-null inner object immediately copies its values into this wrapper
			// through InitFromInnerObject. Assigning null only clears the reference.
			set
			{
				innerObject = value; 
				if (innerObject != null)
					InitFromInnerObject();
			}
		}

		/// <summary>
		/// A root reports version 1, and descendants return their root's value. The setter here
		/// discards the value, so only an override can store a version.
		/// </summary>
		public virtual int PackageFormatVersion
		{
			get
			{
				return Parent == null ? 1 : Parent.PackageFormatVersion;
			}
			set
			{}
		}

		#endregion

		#region Make Obj

		/// <summary>
		/// Creates T through its public parameterless constructor and then sets Parent. The
		/// constructor of T therefore still sees a null Parent.
		/// </summary>
		public T Make<T>() where T : DtsCore
		{
			T t = (T)Activator.CreateInstance(typeof(T), null);
			t.Parent = this;
			return t;
		}

		/// <summary>
		/// Produces the form {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX} in upper case.
		/// </summary>
		public static string NewGuid()
		{
			return "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
		}

		/// <summary>
		/// Null or empty input yields a new GUID. Only the first character is checked, so "abc"
		/// becomes "{abc}" and "{abc}" is returned unchanged.
		/// </summary>
		public static string ValidId(string id)
		{
			if (string.IsNullOrEmpty(id))
				return NewGuid();

			if (id[0] != '{') id = "{" + id + "}";
			return id;
		}

		#endregion

		#region Attributes

		/// <summary>
		/// Holds the node bound by the most recent LoadFromXML or SaveToXML call. It is null before
		/// either call.
		/// </summary>
		public XmlNode ElementNode { get; protected set; }

		/// <summary>
		/// Returns null at the root, so an override must supply a manager that maps the DTS prefix,
		/// or the prefixed XPath queries fail.
		/// </summary>
		public virtual XmlNamespaceManager NamespaceManager
		{
			get { return Parent == null ? null : Parent.NamespaceManager; }
		}

		#endregion

		#region Init

		/// <summary>
		/// Properties are read from the node before they are copied into the inner object, so
		/// InitializeInnerObject sees the loaded values. Even with a null node, an Element inner
		/// object is still marked as neither new nor changed.
		/// </summary>
		public void LoadFromXML(XmlNode node)
		{
            ElementNode = node;
			if (ElementNode != null)
			{
				OnLoadFromXML();
				InitializeInnerObject();
			}

			var element = innerObject as Element;
			if (element != null)
			{
				element.IsNew = false;
				element.IsChanged = false;
			}
		}

		/// <summary>
		/// Values are pulled from the inner object first, so the XML reflects the inner object
		/// rather than older wrapper values. A null node only unbinds; nothing is written.
		/// </summary>
		public void SaveToXML(XmlNode node)
		{
			ElementNode = node;
			if (ElementNode != null)
			{
				InitFromInnerObject();
				OnSaveToXML();
			}
		}

		#endregion

		#region Prepare

		protected virtual void InitializeInnerObject()
		{
		}

		protected virtual void InitFromInnerObject()
		{
		}

		#endregion

		#region Save To XML

		protected static XmlNode SaveProperty(XmlNode node, string key, object value, DataType dt)
		{
			return SaveProperty(node, PERSIST_PROPERTY, key, value, dt);
		}

		/// <summary>
		/// Appends &lt;DTS:property DTS:Name="key"&gt;value&lt;/DTS:property&gt; to node. Unless dt
		/// is EmptyFieldDataType, it also adds a DataType attribute holding the numeric type code.
		/// FieldDataVariant is replaced by the type derived from the value's runtime type. The
		/// value must not be null, because ToString is called on it.
		/// </summary>
		protected static XmlNode SaveProperty(XmlNode node, string property, string key, object value, DataType dt)
		{
			XmlDocument doc = node.OwnerDocument;
			var p = doc.CreateElement(PERSIST_PREFIX, property, PERSIST_NAMESPACE);

			var attr = doc.CreateAttribute(PERSIST_NAME, PERSIST_NAMESPACE);
			p.Attributes.Append(attr);
			attr.Value = key;

			p.AppendChild(doc.CreateTextNode(value.ToString()));
			node.AppendChild(p);

			switch (dt)
			{
				case DataType.FieldDataVariant:
					dt = Utils.DataRecordTypeToBufferType(value.GetType());
					break;
				case DataType.EmptyFieldDataType:
					return p;
			}

			attr = doc.CreateAttribute(PERSIST_DATATYPE, PERSIST_NAMESPACE);
			p.Attributes.Append(attr);
			attr.Value = ((int)dt).ToString();

			return p;
		}

		#endregion

		#region Save and Load

		/// <summary>
		/// This is the number that stands for true in the XML, -1 by default. Reading compares
		/// against it and writing emits it, so an override changes both directions.
		/// </summary>
		protected virtual int True()
		{
			return -1;
		}

		/// <summary>
		/// Used for format versions 3 and below. For each settable property it finds the
		/// DTS:Property child whose DTS:Name matches, and leaves the property unchanged when there
		/// is no such child. An object-typed property takes its type from the node's DataType
		/// attribute.
		/// </summary>
		protected virtual void OnReadFromNode(IList<DynamicProp> xmlAttributes)
		{
			foreach (DynamicProp dProp in xmlAttributes)
			{
				var attribute = dProp.Attribute as DtsAttributeAttribute;
				if (dProp.Core.Set == null || attribute == null)
					continue;

				string attributeName = attribute.AttributeName;
				XmlNode node =
					ElementNode.SelectSingleNode(string.Format("DTS:Property[@DTS:Name=\"{0}\"]", attributeName), NamespaceManager);
				if (ReferenceEquals(node, null))
					continue;

				string k = node.InnerText;
				var type = dProp.Core.InfoType;
				if (type == typeof(object))
				{
					var a = node.Attributes.GetNamedItem(PERSIST_DATATYPE, PERSIST_NAMESPACE);
					if (a != null)
					{
						string dt = a.Value;
						type = Utils.BufferTypeToDataRecordType((DataType)int.Parse(dt));
					}
				}

				// A number can be given to Enum.Parse, so the int values written by OnSaveToXML
				// load back. With the default True(), a boolean reads "-1" as true and "1" as
				// false.
				object v;
				if (type.IsEnum)
					v = Enum.Parse(type, k);
				else if (type == typeof(bool))
					v = int.Parse(k) == True();
				else
					v = Convert.ChangeType(k, type);

				dProp.Core.Set(this, v);
			}
		}

		/// <summary>
		/// Used for format version 4 and above. Each settable property is read from its attribute
		/// in the DTS namespace through XmlPropertySetter. A failure is logged and the remaining
		/// properties still load.
		/// </summary>
		protected virtual void OnReadFromAttribute(IList<DynamicProp> xmlAttributes)
		{
			var attr = ElementNode.Attributes;
			if (ReferenceEquals(attr, null))
				return;

			var instance = Quest.MaintenancePlan.PL.Utils.XmlPropertySetter.Instance;
			foreach (var dProp in xmlAttributes)
			{
				var attribute = dProp.Attribute as DtsAttributeAttribute;
				if (dProp.Core.Set == null || attribute == null)
					continue;

				try
				{
					instance.Get(this, dProp.Core, attr.GetNamedItem(attribute.AttributeName, PERSIST_NAMESPACE));
				}
				catch (Exception exception)
				{
					LogManager.Log.ErrorFormat("[OnLoadFromXMLAttribute: {0}]. Property: '{1}'. Error: {2}", GetType().Name, attribute.AttributeName, exception.Message);

				}
			}
		}

		/// <summary>
		/// Property metadata comes from a cache keyed by runtime type. For example, version 6 reads
		/// attributes and version 3 reads Property elements.
		/// </summary>
		protected virtual void OnLoadFromXML()
		{
			var xmlAttributes = ProxyLibrary.GetPropertyCache<DtsAttributeAttribute>(GetType());
			if (PackageFormatVersion > 3)
				OnReadFromAttribute(xmlAttributes);
			else
				OnReadFromNode(xmlAttributes);
		}

		/// <summary>
		/// Writes every readable DtsAttribute property whose PackageVersion does not exceed the
		/// current format version. A DtsCore value becomes a child element named after the
		/// attribute and saves itself. An IList value writes one such child per item, and each item
		/// must be a DtsCore.
		/// </summary>
		protected virtual void OnSaveToXML()
		{
			XmlDocument doc = ElementNode.OwnerDocument;
			if (!ReferenceEquals(doc, null))
			{
				var xmlAttributes = ProxyLibrary.GetPropertyCache<DtsAttributeAttribute>(GetType());
				foreach (var dtsProp in xmlAttributes)
				{
					var attribute = dtsProp.Attribute as DtsAttributeAttribute;

					if (dtsProp.Core.Get == null || attribute == null || attribute.PackageVersion > PackageFormatVersion)
						continue;

					object value = dtsProp.Core.Get(this);
					string key = attribute.AttributeName;
					Type type = dtsProp.Core.InfoType;
					if (typeof(DtsCore).IsAssignableFrom(type))
					{
						if (value != null)
						{
							var node = doc.CreateElement(PERSIST_PREFIX, key, PERSIST_NAMESPACE);
							ElementNode.AppendChild(node);
							((DtsCore)value).SaveToXML(node);
						}
						continue;
					}

					if (typeof(IList).IsAssignableFrom(type))
					{
						if (value != null)
							foreach (DtsCore item in ((IList)value))
							{
								var node = doc.CreateElement(PERSIST_PREFIX, key, PERSIST_NAMESPACE);
								ElementNode.AppendChild(node);
								item.SaveToXML(node);
							}
						continue;
					}

					// Null strings become empty and enums become their int value. A boolean
					// becomes True() or 0, so with the default true is saved as -1. A DateTime is
					// converted to a culture-dependent string only when the field type is DT_DATE.
					if (type == typeof(string))
						value = value ?? "";
					else if (type.IsEnum)
						value = (int)value;
					else if (type == typeof(DateTime))
					{
						if (attribute.FieldDataType == DataType.DT_DATE)
							value = (value ?? DateTime.Now).ToString();
					}
					else if (type == typeof(bool))
						value = ((bool)value) ? True() : 0;

					try
					{
						SaveProperty(ElementNode, key, value, attribute.FieldDataType);
					}
					catch (Exception ee)
					{
						// The exception is printed to the console and then rethrown, so a failing
						// property still aborts the save.
						Console.WriteLine(ee);
						throw;
					}
				}
			}
		}
		#endregion

		#region Free

		/// <summary>
		/// Drops the references to the inner object and the node, so a freed object no longer
		/// queries or writes XML.
		/// </summary>
		protected override void Free()
		{
			base.Free();
			innerObject = null;
			ElementNode = null;
		}

		#endregion
	}
}

/*
 * List of DTS objects owned by a parent DtsCore, with lookup by Name, loading from XML and
 * disposal of its items. LoadFromXML builds an XPath from DtsElementNameAttribute on the item
 * type, and also on the collection type for package formats above 3, then asks the parent for
 * matching nodes. It creates one item per node through GetDtsElement, which subclasses override,
 * and lets each item load itself. Dispose disposes every item, empties the list and drops the
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
    class DtsCollection<T> : List<T>, IDisposable where T : DtsNativeObject
    {

        public DtsCollection() : this(null)
        {
        }

        public DtsCollection(DtsCore parent)
        {
            Parent = parent;
        }

        public Type Type
        {
            get
            {
                return typeof(T);
            }
        }

        protected DtsCore Parent { get; set; }

        /// <summary>
        /// Linear search by Name using case-sensitive string.Equals; the getter returns the first
        /// match or null, and null items are skipped.
        /// </summary>
        public T this[string name]
        {
            get
            {
                foreach (T item in this)
                {
                    if (item != null)
                    {
                        if (item.Name.Equals(name))
                        {
                            return item;
                        }
                    }
                }
                return null;
            }
            // Replaces the first item with that Name and returns at once, so the enumeration is
            // not advanced after the list changes; if nothing matches, nothing is added.
            set
            {
                int index = 0;
                foreach (T item in this)
                {
                    if (item != null)
                    {
                        if (item.Name.Equals(name))
                        {
                            this[index] = value;
                            return;
                        }
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// The default ignores the node and makes a T through the parent; returning null makes
        /// LoadFromXML skip the node.
        /// </summary>
        protected virtual T GetDtsElement(XmlNode elementNode)
        {
            return Parent.Make<T>();
        }

        public void LoadFromXML() 
        {
            // ElementClass and SelectNodes both read Parent, so loading requires a collection
            // created with a parent.
            string elementClass = ElementClass();
            if (!string.IsNullOrEmpty(elementClass))
            {
                XmlNodeList nodes = Parent.SelectNodes(elementClass);
                if (nodes != null)
                {
                    T dts;
                    foreach (XmlNode node in nodes)
                    {
                        dts = GetDtsElement(node);
                        if (dts != null)
                        {
                            dts.LoadFromXML(node);
                            Add(dts);
                        }
                    }
                }
            }
        }
        public void SaveToXML() { }
        /// <summary>
        /// At format 3 or lower the path is the item type's field alone. Above 3, when the
        /// collection type also has the attribute, it becomes that field, a slash, and then
        /// XmlPrefix applied to the item's field. An empty result makes LoadFromXML load nothing.
        /// </summary>
        protected string ElementClass()
        {
            string storageField = string.Empty;
            var name = (DtsElementNameAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(DtsElementNameAttribute));
            if (!ReferenceEquals(name, null))
            {
                storageField = name.Field;
            }
            if (Parent.PackageFormatVersion > 3)
            {
                name = (DtsElementNameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(DtsElementNameAttribute));
                if (!ReferenceEquals(name, null))
                {
                    storageField = name.Field + "/" + DtsCore.XmlPrefix(storageField);
                }
            }

            return storageField;
        }

        #region IDisposable

        protected bool Disposed { get; private set; }

        ~DtsCollection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// All cleanup happens only when disposing is true, so the finalizer path does nothing.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing && !Disposed)
            {
                foreach (T obj in this)
                {
                    obj.Dispose();
                }
                Clear();
                Parent = null;
            }
        }

        #endregion
    }
}

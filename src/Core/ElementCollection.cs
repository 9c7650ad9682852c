/*
 * Keeps an element's typed children in two lists: live children accepted by OnAppendChild, and
 * removed children that had already been persisted, held until Pack or Free disposes them.
 * Lifecycle calls (MarkOld, MarkNew, Delete, Free and validation) fan out to the children. XML
 * save and load write the children as a typed list beside the collection's own properties. MakeNew
 * creates a child and makes the collection its Parent, GetUniqName and CorrectName keep sibling
 * names distinct, and Clear and Pack work under the SyncRoot lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Utils;
using System.ComponentModel;

namespace Quest.MaintenancePlan.PL.Core
{
    [Serializable]
    public abstract class ElementCollection : ElementNamed
    {
        #region Elements

        /// <summary>
        /// Live children in insertion order; outside code sees them only through read-only views,
        /// so changes go through the append and delete hooks.
        /// </summary>
        [NotPersistent]
        readonly private List<Element> allowedItems = new List<Element>();
        /// <summary>
        /// Removed children that were not new when deleted; they stay here until Pack or Free
        /// disposes them, or until Delete drops them.
        /// </summary>
        [NotPersistent]
        readonly private List<Element> deletedItems = new List<Element>();
        /// <summary>
        /// Base type every child must be assignable to; with MixClassTypes off it is also the only
        /// type XML loading creates.
        /// </summary>
        private readonly Type childType;

        protected ElementCollection(Type childType)
        {
            this.childType = childType;
            // Off by default, so loading builds every child as childType and ignores the saved
            // Type attribute.
            MixClassTypes = false;
        }

        protected const String PERSIST_COLLECTION_LIST = "List";
        protected const String PERSIST_COLLECTION_TYPE = "Type";
        protected const String PERSIST_COLLECTION_PROP = "Property";

        /// <summary>
        /// When set, OnSaveToXML writes no child list, only the collection's own properties.
        /// </summary>
        protected bool DoNotSaveChild { get; set; }

        internal override void MarkOld()
        {
            foreach (Element item in allowedItems)
                item.MarkOld();
            base.MarkOld();
        }

        internal override void MarkNew()
        {
            foreach (Element item in allowedItems)
                item.MarkNew();
            base.MarkNew();
        }

        /// <summary>
        /// Accepts a child only when childType is set, the child's runtime type derives from it and
        /// the same child is not already present; for example a second append of one child returns
        /// false and the list keeps a single entry.
        /// </summary>
        protected override bool OnAppendChild(Element child)
        {
            Boolean result = ((childType != null) && (childType.IsAssignableFrom(child.GetType()))
                && (!allowedItems.Contains(child)));
            if (result)
                allowedItems.Add(child);
            return result;
        }

        /// <summary>
        /// A child that was never persisted (IsNew) is simply dropped; an existing one moves to
        /// deletedItems. A child not in the live list is ignored.
        /// </summary>
        protected override void OnDeleteChild(Element child)
        {
            if (allowedItems.Contains(child))
            {
                allowedItems.Remove(child);
                if (!child.IsNew)
                    deletedItems.Add(child);

            }
        }

        protected override void OnFreeChild(Element child)
        {
            allowedItems.Remove(child);
            deletedItems.Remove(child);
        }

        #endregion

        /// <summary>
        /// Disposes live and deleted children, walking each list from its end so the loop stays
        /// valid if an item leaves the list while being disposed, then empties both lists before
        /// the base cleanup.
        /// </summary>
        protected override void Free()
        {
            for (int i = allowedItems.Count - 1; i > -1; i--)
            {
                allowedItems[i].Dispose();
            }
            for (int i = deletedItems.Count - 1; i > -1; i--)
            {
                deletedItems[i].Dispose();
            }
            deletedItems.Clear();
            allowedItems.Clear();
            base.Free();
        }

        /// <summary>
        /// Deletes every live child, then clears both lists, so no child, live or removed, is still
        /// tracked afterwards.
        /// </summary>
        public override void Delete()
        {
            for (Int32 i = allowedItems.Count - 1; i > -1; i--)
            {
                allowedItems[i].Delete();
            }
            allowedItems.Clear();
            deletedItems.Clear();
            base.Delete();
        }

        /// <summary>
        /// True only if every child validates; it stops at the first failing child, and an empty
        /// collection counts as valid.
        /// </summary>
        protected override bool GetValidate()
        {
            Boolean result = true;
            foreach (Element child in allowedItems)
            {
                result &= child.Validate;
                if (!result)
                    break;
            }
            return result;
        }

        /// <summary>
        /// Element name for each saved child; the list wrapper appends "List", so the default gives
        /// an ElementList holding Element entries.
        /// </summary>
        protected virtual String XMLElement { get { return "Element"; } }

        /// <summary>
        /// Children are written before the collection's own properties, as
        /// &lt;XMLElement&gt;List/&lt;XMLElement Type="full type
        /// name"&gt;&lt;Property&gt;...&lt;/Property&gt;. DoNotSaveChild is tested first, because
        /// AllowedItems may read the children from a server (a connection's databases).
        /// </summary>
        protected override void OnSaveToXML(XmlDocument doc)
        {
            var rootNode = doc.DocumentElement;
            if (rootNode == null)
                return;

            if (!DoNotSaveChild && AllowedItems.Count > 0)
            {
                var allowedList = doc.CreateElement(XMLElement + PERSIST_COLLECTION_LIST);
                
                rootNode.AppendChild(allowedList);
                foreach (var item in AllowedItems)
                {
                    var newItem = doc.CreateElement(XMLElement);
                    allowedList.AppendChild(newItem);

                    // The Type attribute carries the child's full type name; loading reads it back
                    // only when MixClassTypes is set.
                    var attr = doc.CreateAttribute(XMLPrefix, PERSIST_COLLECTION_TYPE, XMLNameSpace);
                    attr.Value = item.GetType().FullName;
                    newItem.Attributes.Append(attr);
                    
                    // The child's own properties go into a nested Property element built by
                    // XMLSaveItemAttribute.
                    XMLSaveItemAttribute(doc, newItem, PERSIST_COLLECTION_PROP, (ElementMapping)item);
                }
            }
            // The base call runs after the list is appended, so the collection's own attributes
            // land on the same root.
            base.OnSaveToXML(doc);
        }

        protected override void OnLoadFromXML(XmlElement element)
        {
            // Existing children are deleted first, so the loaded ones replace them rather than
            // join them.
            Clear();
            base.OnLoadFromXML(element);
            var allowedList = element.SelectSingleNode(XMLElement + PERSIST_COLLECTION_LIST);
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            if (allowedList != null)
            {
                foreach (XmlElement node in allowedList.ChildNodes)
                {
                    var childTypeReal = childType;
                    if (MixClassTypes)
                    {
                        var xmlType = node.Attributes.GetNamedItem(PERSIST_COLLECTION_TYPE, XMLNameSpace);
                        // Saved type names are resolved only in the executing assembly.
                        childTypeReal = asm.GetType(xmlType.Value);
                    }
                    // MakeNew makes this collection the child's Parent before the saved properties
                    // are applied from each Property element.
                    var item = MakeNew(childTypeReal) as ElementMapping;
                    if (item != null)
                    {
                        var nodes = node.SelectNodes(PERSIST_COLLECTION_PROP);
                        if (nodes != null)
                            foreach (XmlElement itemElement in nodes)
                            {
                                item.LoadFromXML(itemElement);
                            }
                    }
                }
            }
        }

        protected Boolean MixClassTypes { get; set; }

        public void Clear()
        {
            // Deletes from the end because each Delete may take the child out of allowedItems; the
            // lists are not emptied here directly.
            lock (SyncRoot)
            {
                for (Int32 i = allowedItems.Count - 1; i > -1; i--)
                {
                    allowedItems[i].Delete();
                }
            }
        }

        /// <summary>
        /// Disposes every pending deleted child, first recursing into deleted and live
        /// sub-collections so their own deleted children are disposed too. Each item leaves
        /// deletedItems before its Dispose runs.
        /// </summary>
        protected void Pack()
        {
            lock (SyncRoot)
            {
                for (Int32 i = deletedItems.Count - 1; i > -1; i--)
                {
                    var item = deletedItems[i];
                    if (item is ElementCollection)
                        ((ElementCollection)item).Pack();
                    deletedItems.RemoveAt(i);
                    item.Dispose();
                }
                foreach (Element item in allowedItems)
                    if (item is ElementCollection)
                        ((ElementCollection)item).Pack();
            }
        }

        /// <summary>
        /// Returns "&lt;class description&gt; N" for the smallest N from 1 that no live child's
        /// name matches under that child's IgnoreCase rule; with "Task 1" and "Task 2" present it
        /// returns "Task 3". A null item gives an empty string.
        /// </summary>
        internal String GetUniqName(Element item)
        {
            var result = String.Empty;
            if (!ReferenceEquals(item, null))
            {
                int counter = 1;
                bool founded;
                var itemDescription = item.ClassDescription();
                do
                {
                    result = String.Format("{0} {1}", itemDescription, counter);
                    founded = false;
                    foreach (ElementNamed tmp in AllowedItems)
                    {
                        founded = (tmp.CompareByName(result) == 0);
                        if (founded)
                            break;
                    }
                    counter++;
                } while (founded);
            }
            return result;
        }

        [NotPersistent, NonSerialized]
        private static readonly Regex regex = new Regex(@"\((?<counter>\d*)\)\s?$");

        /// <summary>
        /// Gives a name that clashes with its siblings a "(n)" suffix. With siblings "Task" and
        /// "Task (2)", an item named "Task" becomes "Task (3)"; with only "Task" it becomes "Task
        /// (1)". With no clash the name, including any suffix, stays as it is.
        /// </summary>
        protected static void CorrectName(ElementNamed item)
        {
            if (ReferenceEquals(item, null))
                return;
            var items = ((ElementCollection)item.Parent).AllowedItems;
            if (!ReferenceEquals(items, null) && items.Count > 0)
            {
                int counter = 0;
                bool correctCounter = false;
                string name = item.Name;
                var match = regex.Match(name);

                if (match.Success)
                {
                    // Strips the trailing counter from the local copy only, giving the base name
                    // that siblings are compared against.
                    var pos = name.IndexOf("(" + match.Result("${counter}") + ")");
                    if (pos > -1)
                        name = name.Remove(pos).Trim();
                }

                for (int i = items.Count - 1; i > -1; i--)
                {
                    var itemCollecion = items[i] as ElementNamed;
                    if (ReferenceEquals(itemCollecion, null) || ReferenceEquals(item, itemCollecion)) continue;
                    if (itemCollecion.CompareByName(name) == 0)
                    {
                        // A plain duplicate raises the counter only until a suffixed sibling has
                        // set it; from then on the counter follows the highest suffix plus one.
                        if (!correctCounter) counter++;
                    }
                    else
                    {
                        var otherMatch = regex.Match(itemCollecion.Name);
                        if (!otherMatch.Success) continue;
                        var otherCounterText = otherMatch.Result("${counter}");
                        // Only a sibling named exactly as the base name plus " (k)" counts.
                        if (itemCollecion.CompareByName(String.Format("{0} ({1})", name, otherCounterText)) != 0) continue;
                        // Skipped if the captured counter is empty, as in "Task ()", because \d*
                        // also matches zero digits.
                        int otherCounter;
                        if (!Int32.TryParse(otherCounterText, out otherCounter)) continue;
                        counter = Math.Max(counter, otherCounter + 1);
                        correctCounter = true;
                    }
                }
                if (counter > 0)
                    item.Name = String.Format("{0} ({1})", name, counter);
            }
        }

        /// <summary>
        /// Creates the instance through ReflectionUtils and makes this collection its Parent; a
        /// nameless ElementNamed gets a generated name in OnChangeParent when its owner is a
        /// collection.
        /// </summary>
        public ElementNamed MakeNew(Type type)
        {
            var result = (ElementNamed)ReflectionUtils.MakeNew(type, null);
            result.Parent = this;
            return result;
        }

        public ElementNamed MakeNew()
        {
            return MakeNew(childType);
        }

        public T MakeNew<T>() where T : ElementNamed
        {
            return (T)MakeNew(typeof(T));
        }

        /// <summary>
        /// Returns the first live child whose name compares equal under that child's IgnoreCase
        /// rule, or null if none does.
        /// </summary>
        public virtual Element Of(String name)
        {
            foreach (ElementNamed item in AllowedItems)
            {
                if (item.CompareByName(name) == 0)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Reads the field directly, not the virtual AllowedItems, so checking the count never
        /// triggers the reload that SqlElementCollection performs.
        /// </summary>
        [Browsable(false)]
        public int Count
        {
            get { return allowedItems.Count; }
        }

        [Browsable(false)]
        public virtual IList<Element> AllowedItems
        {
            // Read-only view over the live list, so it shows later adds and removes.
            get { return allowedItems.AsReadOnly(); }
        }

        [Browsable(false)]
        public IList<Element> DeletedItems
        {
            get { return deletedItems.AsReadOnly(); }
        }

        /// <summary>
        /// A snapshot copy: live children first, then deleted ones.
        /// </summary>
        [Browsable(false)]
        internal IList<Element> Items
        {
            get
            {
                var list = new List<Element>(allowedItems);
                list.AddRange(deletedItems);
                return list.AsReadOnly();
            }
        }

    }
}

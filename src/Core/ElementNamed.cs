/*
 * Gives elements an ID, a name and a description, with name comparison whose case rule is
 * inherited through the parent chain. An element that joins an ElementCollection without a name
 * takes one from GetUniqName. UseElementName switches equality and hashing from identity to the
 * name.
 */
using System;
using System.Data.Common;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Quest.MaintenancePlan.PL.MaintenanceHead;

namespace Quest.MaintenancePlan.PL.Core
{
    [Serializable]
    public abstract class ElementNamed : ElementMapping, IComparable
    {
        /// <summary>
        /// Neither persisted nor serialized; subclasses read and write it through OriginalName.
        /// </summary>
        [NotPersistent, NonSerialized]
        private String originalName = String.Empty;

        private String id = String.Empty;
        private String name = String.Empty;
        private String description = String.Empty;

        protected override void OnEndEdit()
        {
            // Names are stored trimmed once editing ends.
            name = name.Trim();
            base.OnEndEdit();
        }

        protected String OriginalName
        {
            get { return originalName; }
            set { originalName = value; }
        }

        /// <summary>
        /// When true, Equals and GetHashCode go by name instead of identity.
        /// </summary>
        protected virtual Boolean UseElementName
        {
            get { return false; }
        }

        protected override void OnChangeParent(Element owner)
        {
            base.OnChangeParent(owner);
            var collection = owner as ElementCollection;
            if (!ReferenceEquals(collection, null) && String.IsNullOrEmpty(name))
                name = collection.GetUniqName(this);
        }

        #region Public

        public virtual String ID
        {
            get { return id; }
            set
            {
                value = value ?? String.Empty;
                if (!id.Equals(value))
                {
                    id = value;
                    OnPropertyChanged();
                }
            }
        }

        public virtual String Name
        {
            get { return name; }
            set
            {
                // Null becomes empty; with IgnoreCase a change in case only, such as "task" to
                // "Task", is not stored and raises no change.
                value = value ?? String.Empty;
                if (CompareString(name, value, IgnoreCase) != 0)
                {
                    name = value;
                    OnPropertyChanged();
                }
            }
        }

        public virtual String Description
        {
            get { return description; }
            set
            {
                value = value ?? String.Empty;
                if (!description.Equals(value))
                {
                    description = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True only when the parent is an ElementNamed whose IgnoreCase is true, so some ancestor
        /// must override this to return true; the setter does nothing.
        /// </summary>
        [Browsable(true), Bindable(true)]
        public virtual Boolean IgnoreCase
        {
            get
            {
                return Parent is ElementNamed && ((ElementNamed)Parent).IgnoreCase;
            }
            protected internal set
            {
                return;
            }
        }

        /// <summary>
        /// Culture-aware comparison, not ordinal.
        /// </summary>
        public static int CompareString(String left, String right, Boolean ignoreCase)
        {
            return String.Compare(left, right, ignoreCase ? StringComparison.CurrentCultureIgnoreCase :
                StringComparison.CurrentCulture);
        }

        public int CompareByName(String compare)
        {
            return CompareString(ToString(), compare, IgnoreCase);
        }

        #endregion


        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// With UseElementName, the hash uses the Name with the same culture and case rules as
        /// Equals, so equal elements hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return !UseElementName ? base.GetHashCode() : (IgnoreCase ? StringComparer.CurrentCultureIgnoreCase :
                StringComparer.CurrentCulture).GetHashCode(ToString());
        }

        public override bool Equals(object obj)
        {
            return !UseElementName ? ReferenceEquals(this, obj) : CompareTo(obj) == 0;
        }

        public virtual int CompareTo(object obj)
        {
            // Anything that is not an ElementNamed, null included, gives 1, so this element
            // compares greater.
            var item = obj as ElementNamed;
            if (!ReferenceEquals(item, null))
                return CompareByName(item.ToString());
            return 1;
        }
    }
}

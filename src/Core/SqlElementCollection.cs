/*
 * Fills its children lazily: reading AllowedItems on an empty collection calls RefreshChild, which
 * deletes and packs the current children, then parents every element returned by
 * GetChildElementList.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quest.MaintenancePlan.PL.Core
{
    [Serializable]
    public abstract class SqlElementCollection : ElementCollection
    {
        protected SqlElementCollection(Type childType) : base(childType) { }

        protected virtual Object GetChildElementList()
        {
            return new List<Element>();
        }

        public void RefreshChild()
        {
            Clear();
            Pack();
            foreach (Element item in (IEnumerable)GetChildElementList())
                item.Parent = this;
        }

        public override IList<Element> AllowedItems
        {
            get
            {
                // With the default empty list, every read refreshes again.
                if (Count == 0)
                    RefreshChild();
                return base.AllowedItems;
            }
        }
    }
}

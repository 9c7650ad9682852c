using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
    /// <summary>
    /// Identity is the descriptor text, compared case-insensitively in the current culture. The
    /// checked state plays no part in equality, hashing or ordering.
    /// </summary>
    public class CheckedDescriptor : IComparable, INotifyPropertyChanged
    {
        private bool fChecked;
        private readonly string descriptor = "";
        public CheckedDescriptor(string descriptor) : this(descriptor, false) { }

        public CheckedDescriptor(string descriptor, bool @checked)
        {
            this.descriptor = descriptor;
            fChecked = @checked;
        }

        public string Descriptor
        {
            get { return descriptor; }
        }
        public bool Checked
        {
            get { return fChecked; }
            set
            {
                // Notifies only on a real change, so assigning the same value again raises
                // nothing.
                if (fChecked != value)
                {
                    fChecked = value;
                    OnPropertyChanged();
                }
            }
        }

        public override string ToString()
        {
            return descriptor;
        }

        public override bool Equals(object obj)
        {
            CheckedDescriptor c = obj as CheckedDescriptor;
            if (c == null || string.Compare(descriptor, c.descriptor, true) != 0)
                return false;
            return true;

        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive current-culture rule as Equals, so "Data" and "DATA"
            // hash alike. A null or empty descriptor gives 0 instead of going to the comparer.
            return !string.IsNullOrEmpty(descriptor) ? StringComparer.CurrentCultureIgnoreCase.GetHashCode(descriptor) : 0;
        }
        public int CompareTo(object obj)
        {
            CheckedDescriptor c = obj as CheckedDescriptor;
            if (c != null)
            {
                return string.Compare(descriptor, c.descriptor, true);
            }
            // Anything that is not a CheckedDescriptor, including null, gives -1.
            return -1;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called from a setter with no argument, the compiler passes the property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }

        #endregion
    }

    /// <summary>
    /// Simple wrapper around a list of CheckedDescriptor items. Makes using several
    /// methods to access/determine the state of the checkbox items easier.
    /// </summary>
    public class CheckedDescriptorList : List<CheckedDescriptor>
    {
        public CheckedDescriptorList() { }

        /// <summary>
        /// Constructor that supplies a list of items in a string IEnumbeable collection.
        /// </summary>
        /// <param name="descriptionList">List of string items</param>
        public CheckedDescriptorList(IEnumerable<string> descriptionList)
        {
            Clear();
            foreach (string s in descriptionList)
                Add(new CheckedDescriptor(s));
        }

        /// <summary>
        /// Constructor that supplies a list of items in a string IEnumbeable collection.
        /// </summary>
        /// <param name="descriptionList">List of string items</param>
        /// <param name="selectedList">List of "checked" items</param>
        public CheckedDescriptorList(IEnumerable<string> descriptionList, IEnumerable<string> selectedList)
        {
            Clear();
            List<string> checkedList = new List<string>(selectedList);
            checkedList.Sort();
            // Matching against selectedList is exact and case-sensitive, unlike Equals. Selected
            // names that are not in descriptionList are ignored.
            foreach (string s in descriptionList)
                Add(new CheckedDescriptor(s, checkedList.Contains(s)));
        }

        /// <summary>
        /// Un-checks all the items in the list.
        /// </summary>
        public void UncheckAll()
        {
            foreach (CheckedDescriptor d in this) d.Checked = false;
        }

        /// <summary>
        /// Checks all the items in the list.
        /// </summary>
        public void CheckAll()
        {
            foreach (CheckedDescriptor d in this) d.Checked = true;
        }

        /// <summary>
        /// Sets the check state for an item
        /// </summary>
        /// <param name="index">The index of the item to check</param>
        public void Checked(int index)
        {
            // An index outside the list throws ArgumentOutOfRangeException.
            this[index].Checked = true;
        }

        /// <summary>
        /// Sets the check state for an item
        /// </summary>
        /// <param name="descriptor">The descripter of the item to check</param>
        public void Checked(string descriptor)
        {
            // IndexOf goes through Equals, so the match ignores case and only the first match is
            // checked. An unknown descriptor changes nothing.
            int i = IndexOf(new CheckedDescriptor(descriptor));
            if (i > -1) this[i].Checked = true;
        }

        /// <summary>
        /// ArrayList property which uses ToString of objects in CheckedDescriptor 
        /// collection.
        /// </summary>
        public ArrayList SelectedList
        {
            get
            {
                List<string> list = new List<string>();
                foreach (CheckedDescriptor d in this)
                {
                    if (d.Checked)
                        list.Add(d.Descriptor);
                }
                // A new copy on each read, so changing it does not check or uncheck any item.
                return new ArrayList(list);
            }
            set
            {
                if (value != null)
                {
                    List<string> selectedItems = new List<string>(value.Count);
                    // Values are matched by their ToString text. A null element throws.
                    foreach (object o in value)
                    {
                        selectedItems.Add(o.ToString());
                    }

                    selectedItems.Sort();

                    // Every item not named in value is unchecked. Matching here is case-sensitive.
                    foreach (CheckedDescriptor d in this)
                    {
                        d.Checked = selectedItems.Contains(d.Descriptor);
                    }
                }
                else
                    UncheckAll();
            }
        }
    }

}

/*
 * Wraps any object with a DescriptorFlag state so lists can track which entries are checked,
 * deleted or invalidated. Checked is the only flag the class guards: it can be set only while
 * neither Deleted nor Invalidated is set, and assigning State clears it when either one is.
 * Equality and hashing pass through to the wrapped object, while ordering compares its text.
 */
using System;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
    [Serializable]
    public class StateDescriptor : IComparable
    {
        private readonly object descriptor;

        private DescriptorFlag state;
        /// <summary>
        /// Packs the booleans into bits 1, 2 and 4 before the cast, so Checked and Deleted both
        /// true gives 3; the State setter in the chained constructor then drops the Checked bit if
        /// the Deleted or Invalidated flag is among them.
        /// </summary>
        public StateDescriptor(object descriptor, bool Checked, bool Deleted, bool Invalid)
            : this(descriptor,
            (DescriptorFlag)((Checked ? 1 : 0) | (Deleted ? 2 : 0) | (Invalid ? 4 : 0)))
        { }

        public StateDescriptor(object descriptor, DescriptorFlag state)
        {
            this.descriptor = descriptor;
            this.State = state;
        }

        public object Descriptor
        {
            get { return descriptor; }
        }

        public DescriptorFlag State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                if (!CanModifyState)
                {
                    Checked = false;
                }
            }
        }

        public bool Checked
        {
            get
            {
                return (state & DescriptorFlag.Checked) != 0;
            }
            set
            {
                if (value)
                {
                    // A request to check a deleted or invalidated entry is ignored without error,
                    // while unchecking always succeeds.
                    if (CanModifyState)
                        state |= DescriptorFlag.Checked;
                }
                else
                {
                    state &= ~DescriptorFlag.Checked;
                }
            }
        }

        public bool CanModifyState
        {
            get
            {
                return (state & DescriptorFlag.Deleted) == 0 && (state & DescriptorFlag.Invalidated) == 0;
            }
        }

        public string DescriptorName
        {
            get
            {
                // Uses the Name of either known named type and falls back to the wrapped object's
                // ToString for anything else.
                if (descriptor is CoreNamedDescription)
                {
                    return ((CoreNamedDescription)descriptor).Name;
                }

                if (descriptor is Core.ElementNamed)
                {
                    return ((Core.ElementNamed)descriptor).Name;
                }

                return ToString();
            }
        }

        public override string ToString()
        {
            return descriptor.ToString();
        }

        public override bool Equals(object obj)
        {
            // Compares the wrapped descriptor with another wrapper's descriptor, or with obj
            // itself when obj is not a wrapper.
            StateDescriptor other = obj as StateDescriptor;
            if (other != null)
                return descriptor.Equals(other.descriptor);
            return descriptor.Equals(obj);
        }

        public override int GetHashCode()
        {
            return descriptor.GetHashCode();
        }

        #region IComparable Members

        /// <summary>
        /// Compares display text with string.Compare, so two entries with the same text compare as
        /// 0 even when Equals would return false.
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.Compare(this.ToString(), obj.ToString());
        }

        #endregion
    }
}

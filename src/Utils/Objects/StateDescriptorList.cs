/*
 * A list of StateDescriptor entries over one descriptor type, with bulk check and uncheck,
 * one-step reordering and a way to rebuild the checked set from a list of names. SetNamesList
 * matches names against DescriptorName. For a name with no entry, it builds a new object of the
 * stored type and appends it marked Deleted, so the name still appears but cannot be checked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quest.MaintenancePlan.Interfaces;

namespace Quest.MaintenancePlan.PL.Utils.Objects {
    [Serializable]
    public class StateDescriptorList : List<StateDescriptor> {
        public StateDescriptorList(Type desType) {
            this.desType = desType;
        }

        public void Add(object descriptor, DescriptorFlag flag) {
            base.Add(new StateDescriptor(descriptor, flag));
        }

        /// <summary>
        /// Deleted or invalidated entries stay unchecked; the result only says whether the list is
        /// non-empty, not whether anything changed.
        /// </summary>
        public bool SelectAll() {
            foreach (StateDescriptor des in this) {
                des.Checked = true;
            }

            return Count > 0;
        }

        public bool DeselectAll() {
            foreach (StateDescriptor des in this) {
                des.Checked = false;
            }

            return Count > 0;
        }

        /// <summary>
        /// Swaps the entry with the one before it; index 0 or below returns false and leaves the
        /// list unchanged.
        /// </summary>
        public bool MoveUp(int index) {
            bool res = index > 0 && Count > 0;

            if (res) {
                StateDescriptor descrTmp = this[index];
                this[index] = this[index - 1];
                this[index - 1] = descrTmp;
            }

            return res;
        }

        /// <summary>
        /// Accepts 0 through Count-2, so the last entry and any out-of-range index return false.
        /// </summary>
        public bool MoveDown(int index) {
            bool res = index > -1 && index < Count - 1;

            if (res) {
                StateDescriptor descrTmp = this[index];
                this[index] = this[index + 1];
                this[index + 1] = descrTmp;
            }

            return res;
        }

        public virtual ArrayList Objects {
            get {
                ArrayList res = new ArrayList();

                foreach (StateDescriptor item in this) {
                    res.Add(item.Descriptor);
                }

                return res;
            }

            // Appends each object as a Normal entry without clearing the entries already present.
            set {
                foreach (object obj in value) {
                    Add(obj, DescriptorFlag.Normal);
                }
            }
        }

        /// <summary>
        /// Only checked entries contribute, unlike DescriptorNames, which lists every entry.
        /// </summary>
        public ArrayList Names {
            get {
                ArrayList res = new ArrayList();

                foreach (StateDescriptor item in this) {
                    if (item.Checked) {
                        res.Add(item.DescriptorName);
                    }
                }

                return res;
            }
        }

        public ArrayList DescriptorNames {
            get {
                ArrayList res = new ArrayList();

                foreach (StateDescriptor item in this) {
                    res.Add(item.DescriptorName);
                }

                return res;
            }
        }

        public void SetNamesList(ArrayList value, bool ordered) {
            // Dictionary.Add throws ArgumentException if two entries share a DescriptorName.
            Dictionary<string, StateDescriptor> indexTable = new Dictionary<string, StateDescriptor>(this.Count);

            foreach (StateDescriptor item in this) {
                item.Checked = false;
                indexTable.Add(item.DescriptorName, item);
            }

            for( int i = 0; i < value.Count; i++ ) {
                string name = value[i].ToString();

                StateDescriptor item;

                if (indexTable.ContainsKey(name)) {
                    item = indexTable[name];
                    item.Checked = true;
                }
                else {
                    item = new StateDescriptor(ReflectionUtils.MakeNew(this.desType, name), DescriptorFlag.Deleted);

                    Add(item);
                }

                // Moves the matched entry to position i, searching only from i onward with
                // CompareTo. For entries A, B, C and names C, A: C is found at 2 and moved to 0,
                // giving C, A, B; A is then already at 1. C and A end checked and B unchecked.
                if (ordered) {
                    for (int j = i; j < Count; j++) {
                        if (item.CompareTo(this[j]) == 0) {
                            this.RemoveAt(j);
                            this.Insert(i, item);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The type ReflectionUtils.MakeNew instantiates, with the name, for names that match no
        /// entry.
        /// </summary>
        private readonly Type desType;
    }
}

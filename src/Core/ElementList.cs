using System;
using System.Collections.Generic;
using System.ComponentModel;
using Quest.MaintenancePlan.PL.Interfaces;

namespace Quest.MaintenancePlan.PL.Core
{
    /// <summary>
    /// A plain list of elements that knows its owner. Adding an item does not change the item's
    /// Parent.
    /// </summary>
    [Serializable]
    public class ElementList<T> : List<T>, IEditableUI where T : Element
    {
        [NonSerialized]
        private readonly Element parent;

        public ElementList(Element parent)
        {
            this.parent = parent;
        }

        [Browsable(false)]
        public Element Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Opens the list's [ClassEditGUI] editor; false when it cannot be found.
        /// </summary>
        public bool EditGUI(EditModeUI editMode)
        {
            var editorType = Element.FindEditor(GetType());
            return editorType != null && Element.CreateEditor(editorType, this).EditGUI(editMode);
        }

        public bool EditGUI()
        {
            return EditGUI(EditModeUI.AllowEdit);
        }
    }
}

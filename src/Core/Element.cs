using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.PL.ResManager;

namespace Quest.MaintenancePlan.PL.Core
{
    /// <summary>
    /// Base of the object tree: parent link, new/changed/deleted state, change notification that
    /// bubbles up to the parent, init and lock counters, and a field-level edit undo.
    /// </summary>
    [Serializable]
    public abstract class Element : Disposable, INotifyPropertyChanged, ISupportInitialize, ICloneable,
        IEditableObject, IEditableUI
    {
        // The parent is not serialized, so a clone is detached and is re-parented by its caller.
        [NonSerialized]
        private Element parent;
        private bool isNew = true;
        private bool isChanged;
        private bool isDeleted;
        private int initCount;
        private int lockCount;
        [NonSerialized]
        private bool isEdit;
        [NonSerialized]
        private Dictionary<FieldInfo, object> savedState;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public event EventHandler OnDelete;

        protected Element()
        {
            OnAfterConstruction();
        }

        #region Tree

        /// <summary>
        /// The link is set before the new parent is asked; a parent that refuses the child
        /// (OnAppendChild false) still keeps it as parent.
        /// </summary>
        [Browsable(false)]
        public Element Parent
        {
            get { return parent; }
            set
            {
                if (ReferenceEquals(parent, value))
                    return;
                parent = value;
                if (value != null)
                    value.OnAppendChild(this);
                OnChangeParent(value);
            }
        }

        protected virtual void OnChangeParent(Element owner)
        {
        }

        protected virtual bool OnAppendChild(Element child)
        {
            return true;
        }

        protected virtual void OnDeleteChild(Element child)
        {
        }

        protected virtual void OnFreeChild(Element child)
        {
        }

        protected virtual void OnAfterConstruction()
        {
        }

        /// <summary>
        /// The element leaves its parent before the parent is told, so a parent that disposes the
        /// child there does not come back to itself.
        /// </summary>
        protected override void Free()
        {
            var owner = parent;
            parent = null;
            if (owner != null)
                owner.OnFreeChild(this);
            base.Free();
        }

        /// <summary>
        /// Marks the element deleted and tells the parent; the parent link is kept.
        /// </summary>
        public virtual void Delete()
        {
            isDeleted = true;
            if (parent != null)
                parent.OnDeleteChild(this);
            var handler = OnDelete;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region State

        [Browsable(false)]
        public bool IsNew
        {
            get { return isNew; }
            internal set { isNew = value; }
        }

        [Browsable(false)]
        public virtual bool IsChanged
        {
            get { return isChanged; }
            internal set { isChanged = value; }
        }

        [Browsable(false)]
        public bool IsDeleted
        {
            get { return isDeleted; }
        }

        [Browsable(false)]
        public bool IsInitialize
        {
            get { return initCount > 0; }
        }

        [Browsable(false)]
        public bool Validate
        {
            get { return GetValidate(); }
        }

        protected virtual bool GetValidate()
        {
            return true;
        }

        internal virtual void MarkOld()
        {
            IsNew = false;
            IsChanged = false;
        }

        internal virtual void MarkNew()
        {
            IsNew = true;
            IsChanged = true;
        }

        #endregion

        #region Init and lock

        public void BeginInit()
        {
            initCount++;
        }

        public void EndInit()
        {
            if (initCount > 0 && --initCount == 0)
                OnInitializeComplete();
        }

        protected virtual void OnInitializeComplete()
        {
        }

        /// <summary>
        /// While locked, property changes are still announced but do not mark the element (or its
        /// parents) as changed.
        /// </summary>
        public void Lock()
        {
            lockCount++;
        }

        public void Unlock()
        {
            if (lockCount > 0)
                lockCount--;
        }

        #endregion

        #region Notification

        /// <summary>
        /// Ignored while initializing. Otherwise marks the element changed (unless locked), raises
        /// PropertyChanged and passes the change up to the parent.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (IsInitialize)
                return;
            if (lockCount == 0)
                IsChanged = true;
            SendNotifyPropertyChanged(new PropertyChangedEventArgs(propertyName));
            if (lockCount == 0 && parent != null)
                parent.OnChildPropertyChanged(this, propertyName);
        }

        protected void OnEmptyPropertyChanged()
        {
            OnPropertyChanged(String.Empty);
        }

        protected void SendNotifyPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// sender is the direct child the change comes from, at every level.
        /// </summary>
        protected virtual void OnChildPropertyChanged(object sender, String propertyName)
        {
            if (IsInitialize || lockCount > 0)
                return;
            IsChanged = true;
            if (parent != null)
                parent.OnChildPropertyChanged(this, propertyName);
        }

        #endregion

        #region Edit

        /// <summary>
        /// Calls made while an edit is already open are ignored, as are EndEdit and CancelEdit
        /// without one.
        /// </summary>
        public void BeginEdit()
        {
            if (isEdit)
                return;
            isEdit = true;
            SaveState();
        }

        public void EndEdit()
        {
            if (!isEdit)
                return;
            isEdit = false;
            savedState = null;
            OnEndEdit();
        }

        public void CancelEdit()
        {
            if (!isEdit)
                return;
            isEdit = false;
            UndoChanges();
            savedState = null;
        }

        protected virtual void OnEndEdit()
        {
        }

        /// <summary>
        /// Snapshots the instance fields declared below Element, except readonly, [NonSerialized]
        /// and [NotPersistent] ones. The copy is shallow.
        /// </summary>
        protected virtual void SaveState()
        {
            savedState = new Dictionary<FieldInfo, object>();
            for (var type = GetType(); type != typeof(Element); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || field.IsDefined(typeof(NotPersistentAttribute), false))
                        continue;
                    savedState[field] = field.GetValue(this);
                }
            }
        }

        protected virtual void UndoChanges()
        {
            if (savedState == null)
                return;
            foreach (var pair in savedState)
                pair.Key.SetValue(this, pair.Value);
        }

        #endregion

        #region UI

        public string ClassDescription()
        {
            return ClassDescription(GetType());
        }

        /// <summary>
        /// The [ClassDescriptionRes] text of the type, else the type name.
        /// </summary>
        internal static string ClassDescription(Type type)
        {
            var attribute = (ClassDescriptionResAttribute)Attribute.GetCustomAttribute(type, typeof(ClassDescriptionResAttribute), true);
            return attribute != null ? attribute.Description : type.Name;
        }

        /// <summary>
        /// The [DisplayNameRes] text of one of this type's properties, else the property name.
        /// </summary>
        protected string PropertyDisplayName(string propertyName)
        {
            var property = GetType().GetProperty(propertyName);
            var attribute = property == null ? null
                : (DisplayNameResAttribute)Attribute.GetCustomAttribute(property, typeof(DisplayNameResAttribute));
            return attribute != null ? attribute.DisplayName : propertyName;
        }

        /// <summary>
        /// Opens the editor named by [ClassEditGUI] inside an edit: accepted keeps the changes,
        /// anything else undoes them. False when the editor cannot be found.
        /// </summary>
        public virtual bool EditGUI(EditModeUI editMode)
        {
            var editorType = FindEditor(GetType());
            if (editorType == null)
                return false;
            var result = false;
            BeginEdit();
            try
            {
                result = CreateEditor(editorType, this).EditGUI(editMode);
            }
            finally
            {
                if (result)
                    EndEdit();
                else
                    CancelEdit();
            }
            return result;
        }

        public virtual bool EditGUI()
        {
            return EditGUI(EditModeUI.AllowEdit);
        }

        /// <summary>
        /// The editor class named by [ClassEditGUI] of the type, from the caller's UI assembly found
        /// among the loaded assemblies or beside this one; null when there is none.
        /// </summary>
        internal static Type FindEditor(Type type)
        {
            var attributes = (ClassEditGUIAttribute[])type.GetCustomAttributes(typeof(ClassEditGUIAttribute), true);
            if (attributes.Length == 0)
                return null;
            var assembly = FindAssembly(attributes[0].AssemblyFile);
            return assembly != null ? assembly.GetType(attributes[0].TypeName) : null;
        }

        /// <summary>
        /// The editor is built with the edited object as its only argument and implements
        /// IEditableUI.
        /// </summary>
        internal static IEditableUI CreateEditor(Type editorType, object target)
        {
            return (IEditableUI)Activator.CreateInstance(editorType, target);
        }

        private static Assembly FindAssembly(string assemblyFile)
        {
            var name = Path.GetFileNameWithoutExtension(assemblyFile);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (String.Compare(assembly.GetName().Name, name, true) == 0)
                    return assembly;
            }
            var path = Path.Combine(Path.GetDirectoryName(typeof(Element).Assembly.Location), assemblyFile);
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }

        public virtual bool ClassAction(object action, params object[] values)
        {
            return false;
        }

        public virtual object GetActionList()
        {
            return null;
        }

        #endregion

        public object Clone()
        {
            return ObjectCloner.Clone(this);
        }
    }
}

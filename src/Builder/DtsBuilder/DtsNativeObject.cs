/*
 * Gives each DTS object a name, a DTSID, a description and a creation name. It keeps these values
 * in step with the inner object in both directions and builds the refId path from the parent
 * chain. InitFromInnerObject copies from the inner object to the wrapper before saving, and
 * InitializeInnerObject copies back after loading. Both make sure the two objects end up sharing
 * one non-empty ID.
 */
using Quest.MaintenancePlan.PL.ClientSide;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
    using System;
    using System.Text;
	using Attributes;

    internal abstract class DtsNativeObject : DtsCore
    {
		#region Members And Properties

		private string id;

		/// <summary>
		/// Each new object starts with a fresh GUID and empty strings, and its description is
		/// synchronized by default.
		/// </summary>
		protected DtsNativeObject()
		{
			ID = NewGuid();
			Description = string.Empty;
			Name = string.Empty;
			CreationName = string.Empty;
			PersistDescription = true;
            Lock = false;
		}

		/// <summary>
		/// Unlike ValidId, this only replaces null or empty and never adds braces.
		/// </summary>
		public static string CheckId(string id)
		{
			return string.IsNullOrEmpty(id) ? NewGuid() : id;
		}

        protected bool PersistDescription { get; set; }

        /// <summary>
        /// While true, InitFromInnerObject does nothing, so setting InnerObject or saving keeps the
        /// wrapper's values.
        /// </summary>
        public bool Lock { get; set; }

		#endregion

		#region Native Object

		protected override void InitFromInnerObject()
		{
		    if (Lock) return;

			base.InitFromInnerObject();

			object task = InnerObject;
			if (!ReferenceEquals(task, null))
			{
				// An empty ID on the inner object is replaced by a new GUID and written back, so
				// the wrapper and the inner object share it.
				string id = CheckId(ProxyLibrary.Get<string>(task, "ID"));
				ProxyLibrary.Set(task, "ID", id);

				ProxyLibrary.Set(this, "ID", id);
				ProxyLibrary.Set(this, PERSIST_NAME, ProxyLibrary.Get(task, PERSIST_NAME));
				if (PersistDescription)
					ProxyLibrary.Set(this, "Description", ProxyLibrary.Get(task, "Description"));
			}
		}

		protected override void InitializeInnerObject()
		{
			base.InitializeInnerObject();

			object t = InnerObject;
			if (!ReferenceEquals(t, null))
			{
				// The ID getter already applies ValidId, so the inner object receives the braced
				// form. For example, a loaded "abc" is stored as "{abc}".
				string id = CheckId(ProxyLibrary.Get<string>(this, "ID"));
				ProxyLibrary.Set(this, "ID", id);

				ProxyLibrary.Set(t, "ID", id);
				ProxyLibrary.Set(t, PERSIST_NAME, ProxyLibrary.Get(this ,PERSIST_NAME));
				if (PersistDescription)
					ProxyLibrary.Set(t, "Description", ProxyLibrary.Get(this , "Description"));
			}
		}
		#endregion

		#region RefId

		/// <summary>
		/// Recomputed by reflection on every read. Assume a root named P, and a child named T whose
		/// parent is P. Without a container name the child's path is "\P\T". With container name C
		/// it becomes "\P.C[T]".
		/// </summary>
		public virtual string RefId
		{
			get
			{
				StringBuilder b = new StringBuilder();
				var owner = Parent as DtsNativeObject;
				if (!ReferenceEquals(owner, null))
					b.Insert(0, owner.RefId);

				var containerName = (DtsElementContainerNameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(DtsElementContainerNameAttribute));
				string cName = !ReferenceEquals(containerName, null) ? containerName.Field : string.Empty;

				if (string.IsNullOrEmpty(cName))
					b.AppendFormat("\\{0}", Name);
				else
					b.AppendFormat(".{0}[{1}]", cName, Name);
				return b.ToString();
			}
		}
		#endregion

		#region Public Properties

		[DtsAttribute(10100, "ObjectName")]
		public string Name { get; set; }
	
		[DtsAttribute(10110, "DTSID")]
		public string ID
		{
			// An unset id returns a different new GUID on each read until a value is assigned.
			get { return ValidId(id); }
			set { id = value; }
		}

		[DtsAttribute(10120, "Description")]
		public string Description { get; set; }

		[DtsAttribute(10130, "CreationName")]
		public virtual string CreationName { get; set; }
		#endregion
    }
}

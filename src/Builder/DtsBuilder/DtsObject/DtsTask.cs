using System.Xml;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.DtsObject;
using Quest.MaintenancePlan.PL.MaintenanceTask;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder.DtsObject {
	/// <summary>
	/// The SSIS <see cref="DtsTask"/> object. Represents a task in a package.
	/// </summary>
    internal class DtsTask : DtsExecutable {
		/// <summary>
		/// Fired when the instance of this object makes changes.
		/// </summary>
		protected override void OnSaveToXML() {
			base.OnSaveToXML();
			XmlDocument document = this.ElementNode.OwnerDocument;
			XmlAttribute at;
			// -1 means no thread hint, and the attribute is left out.
			if (this.ThreadHint != -1) {
				at = document.CreateAttribute("ThreadHint", PERSIST_NAMESPACE);
				at.Value = this.ThreadHint.ToString();
				this.ElementNode.Attributes.Append(at);
			}

			if ( InnerObject == null ) {
				return;
			}

			// Create ObjectData
			XmlElement objectData = document.CreateElement(PERSIST_PREFIX, PERSIST_ObjectData, PERSIST_NAMESPACE);
			this.ElementNode.AppendChild(objectData);

			// The task writes its own XML into a separate document; each top-level node is
			// imported into ObjectData, since nodes cannot be appended across documents.
			XmlDocument innerDoc = new XmlDocument();
			((CoreSQLTask)InnerObject).SaveToDtsXML(innerDoc);
			foreach (XmlNode node in innerDoc) {
				XmlNode outherDocNode = document.ImportNode(node, true);
				objectData.AppendChild(outherDocNode);
			}
			return;
		}

        /// <summary>
        /// Fired when the instance of this object has been loaded from XML.
        /// </summary>
        protected override void OnLoadFromXML() {
			base.OnLoadFromXML();
			if ( InnerObject == null ) {
				return;
			}

			XmlNode node = this.SelectSingleNode(PERSIST_ObjectData);
			// Only the first child of ObjectData is passed to the task; it is null if that child
			// is not an element.
			if (!ReferenceEquals(null, node) && node.ChildNodes.Count > 0) {
				((CoreSQLTask)InnerObject).LoadFromDtsXML(node.ChildNodes[0] as XmlElement);
			}
			return;
		}

        /// <summary>
        /// Fired when the instance of this object makes changes.
        /// </summary>
        protected override void InitFromInnerObject() {
			base.InitFromInnerObject();
			CorePlanTask coreObject = this.InnerObject as CorePlanTask;
			if (coreObject != null) {
				this.Disable = coreObject.Disabled;
			}
			return;
		}

		/// <summary>
		/// Initialize the inner objects' status.
		/// </summary>
		protected override void InitializeInnerObject() {
			base.InitializeInnerObject();
			CorePlanTask coreObject = this.InnerObject as CorePlanTask;
			if (coreObject != null) {
				coreObject.Disabled = this.Disable;
			}
			return;
		}

        /// <summary>
        /// The constructor of the task.
        /// </summary>
        public DtsTask()
			: base() {
            this.ExecutionAddress = string.Empty;
            this.TaskContact = string.Empty;
            this.ThreadHint = -1;
			this.PersistDescription = false;
            return;
        }

        /// <summary>
        /// Gets the true indicator.
        /// </summary>
        /// <returns>true.</returns>
        protected override int True() {
            return (1);
        }

		/// <summary>
		/// The hint on which thread to run on.
		/// </summary>
		public int ThreadHint {
			get;
			set;
		}

		/// <summary>
        /// The location of where the executable ran, (ExecutingPackage DTS Property): Local.
		/// </summary>
		[
		DtsAttribute(100, "ExecutionLocation"),
		]
		public int ExecutionLocation {
			get;
			set;
		}

		/// <summary>
        /// The path to the context object (ExecutionProcess DTS Property): \\EXCHANGE (\\EXCHANGE\Pipeline for data flow).
		/// </summary>
		[
		DtsAttribute(110, "ExecutionAddress"),
		]
		public string ExecutionAddress {
			get;
			set;
		}

		/// <summary>
		/// Contact information for the executable (for example, who to notify if there are task-specific problems).
		/// </summary>
		[
		DtsAttribute(120, "TaskContact"),
		]
		public string TaskContact {
			get {
				// Always reads as empty, and assigned values are discarded.
				string contact = string.Empty;
				return contact;
			}
			set {
				// Do not save
				return;
			}
		}

        /// <summary>
		/// Overrides the creation name.
		/// </summary>
		[
		DtsAttribute(10130, "CreationName"),
		]
		public override string CreationName {
			get {
				string task = InnerObject == null ? string.Empty : ((CoreSQLTask)InnerObject).CreationMaintenanceClass();
				if ( !string.IsNullOrEmpty(task) ) {
					return task;
				}

				// Falls back to the object's ID when there is no inner task or it returns no class
				// name.
				return this.ID;
            }
            set {
                // Do not save
                return;
            }
        }
    }
}

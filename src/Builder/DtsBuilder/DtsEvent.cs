using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder {
	/// <summary>
	/// The SSIS <see cref="DtsEvent"/> object. Represents a package's event handler.
	/// </summary>
    [DtsElementName("EventHandler")]
    [DtsElementContainerName("EventHandlers")]
    internal class DtsEvent : DtsExecutableHandler {
		/// <summary>
		/// The constructor of the OnPreExecute event.
		/// </summary>
		/// <param name="parent">The parent object of this event.</param>
		/// <returns>The <see cref="DtsEvent"/> instance.</returns>
		public static DtsEvent OnPreExecute(DtsCore parent) {
			DtsEvent item = new DtsEvent();
			item.Parent = parent;
			item.Name = "OnPreExecute";
			return item;
		}

		/// <summary>
		/// The constructor of the OnPostExecute event.
		/// </summary>
		/// <param name="parent">The parent object of this event.</param>
		/// <returns>The <see cref="DtsEvent"/> instance.</returns>
		public static DtsEvent OnPostExecute(DtsCore parent) {
			DtsEvent item = new DtsEvent();
			item.Parent = parent;
			item.Name = "OnPostExecute";
			return item;
		}

		/// <summary>
		/// The constructor of the event.
		/// </summary>
		public DtsEvent()
			: base() {
			// Every event handler carries a System::Propagate variable that is false by default.
			DtsVariable variable = this.Make<DtsVariable>();
			variable.Description = "The propagate property of the event";
			variable.Namespace = "System";
			variable.Name = "Propagate";
			variable.Value = false;
			this.Variables.Add(variable);
		}

		/// <summary>
		/// The ID of this event.
		/// </summary>
		[
		DtsAttribute(100, "EventID"),
		]
		public int EventID {
			get;
			set;
		}

		/// <summary>
		/// The name of the event.
		/// </summary>
		[
		DtsAttribute(110, "EventName"),
		]
		public string EventName {
			get {
				return this.Name;
			}
			set {
				this.Name = value;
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
			// The creation name and event name are both the object's Name, so setting any one of
			// them changes all three.
			get {
				return this.Name;
				}
				set {
				this.Name = value;
				return;
			}
		}
	}
}

/*
 * Extends the executable handler for concrete executables: it owns an event-handler collection and
 * marks its XML element with its creation name as the ExecutableType attribute. Event handlers are
 * loaded after the base content and disposed after base cleanup.
 */
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.Attributes;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.DtsObject;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
	using System;

	[DtsElementName("Executable")]
	internal abstract class DtsExecutable : DtsExecutableHandler
	{
		public const string PERSIST_EXECUTABLE_TYPE = "ExecutableType";

		/// <summary>
		/// Overrides the container default so that a failing executable fails its parent. Event
		/// handlers start enabled.
		/// </summary>
		public DtsExecutable()
		{
			EventHandlers = new DtsEventHandlers(this);
			DisableEventHandlers = false;
			FailParentOnFailure = true;
		}

		/// <summary>
		/// The ExecutableType attribute is appended before the base writes its properties. It takes
		/// its value from CreationName, which must already be set.
		/// </summary>
		protected override void OnSaveToXML()
		{
			var attribute = CreateAttribute(PERSIST_EXECUTABLE_TYPE);
			ElementNode.Attributes.Append(attribute);
			attribute.Value = CreationName;

			base.OnSaveToXML();
		}
		
		/// <summary>
		/// Event handlers load only after the base has loaded properties, variables, logging, child
		/// executables and constraints.
		/// </summary>
		protected override void OnLoadFromXML()
		{
			base.OnLoadFromXML();
			EventHandlers.LoadFromXML();
		}

		protected override void Free()
		{
			base.Free();
			EventHandlers.Dispose();
		}

		[DtsAttribute(30000, "EventHandler")]
		public DtsEventHandlers EventHandlers { get; private set; }

		[DtsAttribute(20130, "DisableEventHandlers")]
		public bool DisableEventHandlers { get; set; }
	}
}

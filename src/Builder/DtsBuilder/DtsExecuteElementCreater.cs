/*
 * Maps an ExecutableType string from the package XML to a new wrapper that has a matching inner
 * object. On first use it scans its own assembly for concrete ElementMapping subclasses and
 * registers each DatabaseMaintenanceClassAttribute field as a lower-case key, then adds two fixed
 * LiteSpeed task names. A registered type produces a DtsTask whose inner object is created by the
 * parent's subplan. "STOCK:SEQUENCE" produces a DtsSequence with a new object from the parent
 * plan, and any other input returns null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.DtsObject;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
    internal static class DtsExecuteElementCreater
	{
		/// <summary>
		/// A registry entry holding the element type to create and whether LiteSpeed is enabled for
		/// it.
		/// </summary>
		private class ResolveType
		{
		    public ResolveType (Type type, SpecificCreate specificCreate) : this (type, specificCreate, string.Empty)
		    {}
			public ResolveType(Type type, SpecificCreate specificCreate, string creation)
		    {
		        Resolve = type;
		        Specific = specificCreate;
		        Creation = creation;
		    }

		    public Type Resolve { get; private set; }

			public SpecificCreate Specific { get; private set; }

			public string Creation { get; set; }

		}

		private static readonly Dictionary<string, ResolveType> elementBuilder = new Dictionary<string, ResolveType>();
		private static bool initResolveType = false;
		public static DtsCore Resolve(string executableType, DtsCore parent)
		{
			DtsCore newItem = null;
			// Matching ignores case and surrounding spaces. For example, " STOCK:Sequence "
			// becomes "stock:sequence", and null becomes the empty string.
			string type = (executableType ?? string.Empty).Trim().ToLowerInvariant();

			// Checked once without the lock and again inside it, so concurrent first calls fill
			// the registry only once.
			if (!initResolveType)
				lock (elementBuilder)
				{
					if (!initResolveType)
					{
						var stub = Assembly.GetAssembly(typeof (DtsExecuteElementCreater));
						foreach (Type item in stub.GetTypes())
						{
							if (!item.IsClass || item.IsAbstract || !item.IsSubclassOf(typeof (ElementMapping)))
								continue;

							var attributes = (DatabaseMaintenanceClassAttribute[])
								Attribute.GetCustomAttributes(item, typeof(DatabaseMaintenanceClassAttribute), false);

							foreach (var attribute in attributes)
							{
								// The attribute's Order value is reinterpreted as a SpecificCreate
								// value. Add throws if two attributes share a field name.
								elementBuilder.Add(attribute.Field.Trim().ToLowerInvariant(), 
									new ResolveType(item, (SpecificCreate)attribute.Order)
									);
							}
						}

						elementBuilder.Add("Quest.SqlServer.MaintenancePlanTasks.DbMaintenanceLiteSpeedBackupTask".ToLowerInvariant(),
							new ResolveType(typeof(LiteSpeedBackupTask), SpecificCreate.LiteSpeed));

						elementBuilder.Add("Quest.SqlServer.MaintenancePlanTasks.DbMaintenanceLiteSpeedFileCleanUpTask".ToLowerInvariant(),
							new ResolveType(typeof(FileCleanupTask), SpecificCreate.LiteSpeed));
					}
					// The flag is set only after the registry is complete and while the lock is
					// still held.
					initResolveType = true;
				}

			ResolveType resolveType;
			if (elementBuilder.TryGetValue(type, out resolveType))
			{
				newItem = parent.Make<DtsTask>();
				object innerObject = parent.InnerObject;
				var subplan = innerObject as CoreMaintenanceSubplan;
				// If the parent's inner object is not a subplan, the DtsTask is returned without
				// an inner object.
				if (subplan != null)
				{
					newItem.InnerObject = subplan.MakeNew(resolveType.Resolve);
					((CoreSQLTask)newItem.InnerObject).LiteSpeedEnabled = resolveType.Specific == SpecificCreate.LiteSpeed;
				}
			}
			else
			{
				// The parent's inner object must be a CoreMaintenancePlan here, or the cast
				// throws.
				if (type.Equals("STOCK:SEQUENCE".ToLowerInvariant()))
				{
					newItem = parent.Make<DtsSequence>();
					newItem.InnerObject = ((CoreMaintenancePlan)parent.InnerObject).MakeNew();
				}
			}

			return newItem;
		}
	}
}

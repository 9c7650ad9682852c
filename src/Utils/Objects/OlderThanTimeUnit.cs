/*
 * Holds an "older than N units" age setting: a count of at least one, a time unit and an on/off
 * switch, each raising OnPropertyChanged only on a real change. ValueTimeUnit builds the unit
 * choices offered for this setting from one shared, localized list and trims it according to
 * whether the owning task or plan uses the old style.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Wizard;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.Interfaces;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	[Serializable]
	public class OlderThanTimeUnit : ElementMapping, IOlderThanTimeUnits
	{
		/// <summary>
		/// Shared by all instances and built once when the type is initialized: localized names in
		/// order Minute through Year. ValueTimeUnit copies it and never changes it.
		/// </summary>
		[NonSerialized]
		[NotPersistent]
		private static readonly NamedKeyValueList<TypeTimeUnit> timeUnitTypes = new NamedKeyValueList<TypeTimeUnit>
			{
				{ResMng.GetString("Minute"), TypeTimeUnit.Minute},
				{ResMng.GetString("Hours"), TypeTimeUnit.Hour},
				{ResMng.GetString("Days"), TypeTimeUnit.Day},
				{ResMng.GetString("Weeks"), TypeTimeUnit.Week},
				{ResMng.GetString("Months"), TypeTimeUnit.Month},
				{ResMng.GetString("Years"), TypeTimeUnit.Year}
			};
		private int olderThanTimeUnits = 1;
		private bool enabled = true;
		private TypeTimeUnit olderThanTimeUnitType;

        [DefaultValue(1)]
		[Browsable(true)]
		[OrderXml(9000)]
		public int OlderThanTimeUnits
		{
			get { return olderThanTimeUnits; }
			set
			{
				// Counts below 1 are raised to 1, so 0 or -5 store 1.
				if( value < 1 )
				{
					value = 1;
				}
				if( olderThanTimeUnits != value )
				{
					olderThanTimeUnits = value;
					OnPropertyChanged();
				}
			}
		}

		[Browsable( true )]
		[DefaultValue( true )]
		[OrderXml( 9002 )]
		public bool EnabledOlderThan
		{
			get
			{
				return enabled;
			}
			set
			{
				if( enabled != value )
				{
					enabled = value;
					OnPropertyChanged();
				}
			}
		}

		[DefaultValue(TypeTimeUnit.Day)]
		[OrderXml(9001)]
		public TypeTimeUnit OlderThanTimeUnitType
		{
			get { return olderThanTimeUnitType; }
			set
			{
				if( olderThanTimeUnitType != value )
				{
					olderThanTimeUnitType = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Works on a copy so removing entries leaves the shared list intact. With no Parent all
		/// six units are returned.
		/// </summary>
		[Browsable( false )]
		[XmlIgnore]
		public IList ValueTimeUnit
		{
			get
			{
				NamedKeyValueList<TypeTimeUnit> list = new NamedKeyValueList<TypeTimeUnit>();
				timeUnitTypes.CopyTo( list );

				if( !ReferenceEquals( Parent, null ) )
				{
					bool bRem = false;
					if( Parent is MaintenanceTask.CorePlanTask )
					{
						bRem = ( Parent as MaintenanceTask.CorePlanTask ).CreateOldStyle;
					}
					else
					{
						if( Parent is CoreMaintenancePlan )
						{
							bRem = ( Parent as CoreMaintenancePlan ).CreateOldStyle;
						}
					}

					// Old style drops the last entry (Years); otherwise the first (Minute) goes. A
					// Parent that is neither a CorePlanTask nor a CoreMaintenancePlan leaves bRem
					// false, so Minute is removed.
					if( bRem )
					{
						list.RemoveAt( list.Count - 1 );
					}
					else
					{
						list.RemoveAt( 0 );
					}
				}

				return list;
			}
		}
	}
}

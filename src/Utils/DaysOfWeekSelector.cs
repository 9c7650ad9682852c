/*
 * Wraps a DaysOfWeek flags value with one boolean property per day. It also provides localized
 * full or short day names keyed by English day name, and a fixed Monday-first list pairing those
 * names with their flags. A new selector starts with only Sunday selected and full names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Attributes;

namespace Quest.MaintenancePlan.PL.Utils
{
	[Serializable]
	public class DaysOfWeekSelector : Element
	{
		public DaysOfWeekSelector()
		{
			ShortestDayNames = false;
		}

		/// <summary>
		/// Starts with Sunday as the only selected day.
		/// </summary>
		private DaysOfWeek daysOfWeek = DaysOfWeek.Sunday;
		public bool ShortestDayNames { get; set; }

		private bool GetBool(DaysOfWeek value)
		{
			// True if any bit of the mask is set; with a combined mask, one matching day is
			// enough.
			return ((daysOfWeek & value) != 0);
		}

		private void SetBool(DaysOfWeek value, bool flag)
		{
			// Sets or clears only the given bits: Sunday|Monday with Sunday cleared leaves Monday.
			// Unlike the DaysOfWeek setter, no change notification is raised.
			if (flag)
				daysOfWeek |= value;
			else
				daysOfWeek &= ~value;
		}
		public DaysOfWeek DaysOfWeek
		{
			get { return daysOfWeek; }
			set
			{
				if (value != daysOfWeek)
				{
					daysOfWeek = value;
					OnPropertyChanged();
				}
			}
		}

		public bool Sunday
		{
			get { return GetBool(DaysOfWeek.Sunday); }
			set { SetBool(DaysOfWeek.Sunday, value); }
		}

		public bool Monday
		{
			get { return GetBool(DaysOfWeek.Monday); }
			set { SetBool(DaysOfWeek.Monday, value); }
		}

		public bool Tuesday
		{
			get { return GetBool(DaysOfWeek.Tuesday); }
			set { SetBool(DaysOfWeek.Tuesday, value); }
		}

		public bool Wednesday
		{
			get { return GetBool(DaysOfWeek.Wednesday); }
			set { SetBool(DaysOfWeek.Wednesday, value); }
		}

		public bool Thursday
		{
			get { return GetBool(DaysOfWeek.Thursday); }
			set { SetBool(DaysOfWeek.Thursday, value); }
		}

		public bool Friday
		{
			get { return GetBool(DaysOfWeek.Friday); }
			set { SetBool(DaysOfWeek.Friday, value); }
		}

		public bool Saturday
		{
			get { return GetBool(DaysOfWeek.Saturday); }
			set { SetBool(DaysOfWeek.Saturday, value); }
		}

		/// <summary>
		/// Filled from resources each time an instance is built. The keys match the names in
		/// keyOfWeek, so an entry of that list can look up its label.
		/// </summary>
		private readonly Hashtable daysOfWeekHash = new Hashtable
			{
				{"Monday", ResMng.GetString("DaysOfWeekMonday")},
				{"Tuesday", ResMng.GetString("DaysOfWeekTuesday")},
				{"Wednesday", ResMng.GetString("DaysOfWeekWednesday")},
				{"Thursday", ResMng.GetString("DaysOfWeekThursday")},
				{"Friday", ResMng.GetString("DaysOfWeekFriday")},
				{"Saturday", ResMng.GetString("DaysOfWeekSaturday")},
				{"Sunday", ResMng.GetString("DaysOfWeekSunday")}
			};

		private readonly Hashtable shortDaysOfWeekHash = new Hashtable
			{
				{"Monday", ResMng.GetString("DaysOfWeekMon")},
				{"Tuesday", ResMng.GetString("DaysOfWeekTue")},
				{"Wednesday", ResMng.GetString("DaysOfWeekWed")},
				{"Thursday", ResMng.GetString("DaysOfWeekThu")},
				{"Friday", ResMng.GetString("DaysOfWeekFri")},
				{"Saturday", ResMng.GetString("DaysOfWeekSat")},
				{"Sunday", ResMng.GetString("DaysOfWeekSun")}
			};

		[XmlIgnore]
		[Browsable(false)]
		public Hashtable DaysOfWeekHash
		{
			// Chosen on each read, so changing ShortestDayNames switches the labels without
			// rebuilding anything.
			get { return (ShortestDayNames ? shortDaysOfWeekHash : daysOfWeekHash); }
		}


		/// <summary>
		/// Shared by all instances, with Monday first and Sunday last.
		/// </summary>
		private static readonly NamedDescription<DaysOfWeek>[] keyOfWeek = new[]
			{
				new NamedDescription<DaysOfWeek>("Monday", DaysOfWeek.Monday),
				new NamedDescription<DaysOfWeek>("Tuesday", DaysOfWeek.Tuesday),
				new NamedDescription<DaysOfWeek>("Wednesday", DaysOfWeek.Wednesday),
				new NamedDescription<DaysOfWeek>("Thursday", DaysOfWeek.Thursday),
				new NamedDescription<DaysOfWeek>("Friday", DaysOfWeek.Friday),
				new NamedDescription<DaysOfWeek>("Saturday", DaysOfWeek.Saturday),
				new NamedDescription<DaysOfWeek>("Sunday", DaysOfWeek.Sunday)
			};

		[XmlIgnore]
		[Browsable(false)]
		public IList KeyOfWeek { get { return new ReadOnlyCollection<NamedDescription<DaysOfWeek>>(keyOfWeek); } }
	}
}

/*
 * Maps rows of the profile listing procedure to objects, with columns matched through DataField.
 * The profile's value is its name, and its hash mixes in the ID.
 */
namespace Quest.MaintenancePlan.PL.Utils.DBMail
{
    using Attributes;

    using Objects;

    [DataReadQuery("exec msdb.dbo.sysmail_help_profile_sp")]
	public class DbMailProfile : NamedDescription
	{
		public override object Value
		{
			get
			{
				// Always reads Name, so whatever value the base holds is ignored on read.
				return Name;
			}
		}

		/// <summary>
		/// Profile name
		/// </summary>
		[DataField(100, "name")]
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		private int id;
		/// <summary>
		/// Profile ID
		/// </summary>
		[DataField(110, "profile_id")]
		public int ID 
		{
			get
			{
				return id;
			}
			internal set
			{
				if (id != value)
				{
					id = value;
				}
			}
		}

		/// <summary>
		/// Profile description
		/// </summary>
		private string description = string.Empty;
		[DataField(120, "description")]
		public string Description
		{
			get 
			{
				return description;
			}
			internal set
			{
				value = (value ?? string.Empty).Trim();
				if (!value.Equals(description))
				{
					description = value;
				}
			}
		}

		public override int GetHashCode()
		{
			// XOR of the base hash with the ID, so two profiles with the same base hash but
			// different IDs usually hash differently.
			return base.GetHashCode() ^ id.GetHashCode();
		}
	}
}

/*
 * Maps rows of the account listing procedure to objects, one property per column as set by
 * DataField. Checked holds a selection flag, and Enabled is true only when an email address is
 * present.
 */
namespace Quest.MaintenancePlan.PL.Utils.DBMail
{
    using Attributes;

    using Objects;
   
    [DataReadQuery("exec msdb.dbo.sysmail_help_account_sp")]
	public class DbMailAccount : CoreNamedDescription
	{
		public bool Checked { get; set; }

		public bool Enabled
		{
			// Email is trimmed on assignment, so an address made only of spaces leaves the account
			// disabled.
			get { return (string.IsNullOrEmpty(Email) == false); }
		}

		/// <summary>
		/// Account name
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
		/// Account ID
		/// </summary>
		[DataField(110, "account_id")]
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
		/// Account description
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
				// Null becomes empty and surrounding spaces are removed. The internal setter
				// limits writes to this assembly.
				value = (value ?? string.Empty).Trim();
				if (!value.Equals(description))
				{
					description = value;
				}
			}
		}

		/// <summary>
		/// E-mail
		/// </summary>
		private string mail = string.Empty;
		[DataField(130, "email_address")]
		public string Email
		{
			get
			{
				return mail;
			}
			internal set
			{
				// Normalized the same way as Description, which is what makes Enabled reliable.
				value = (value ?? string.Empty).Trim();
				if (!value.Equals(mail))
				{
					mail = value;
				}
			}
		}
	}
}

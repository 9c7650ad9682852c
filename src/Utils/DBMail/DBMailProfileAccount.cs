/*
 * DbMailProfileAccount maps each row of the profile-account listing procedure by column name. The
 * helper pairs those rows with full account records and groups the accounts under each profile
 * name, keeping profiles in the order their names first appear.
 */
namespace Quest.MaintenancePlan.PL.Utils.DBMail
{
    using Attributes;

    using System;
	using System.Collections.Generic;

	[DataReadQuery("exec msdb.dbo.sysmail_help_profileaccount_sp")]
	public class DbMailProfileAccount
	{
		[DataField(100, "profile_id")]
		public int ProfileID { get; set; }

		[DataField(110, "account_id")]
		public int AccountID { get; set; }

		[DataField(120, "profile_name")]
		public string ProfileName { get; set; }

		[DataField(130, "account_name")]
		public string AccountName { get; set; }
	}

	public class DbMailProfileAccountHelper
	{
		private readonly Dictionary<string, List<DbMailAccount>> dbMailAccount = new Dictionary<string, List<DbMailAccount>>();
		private readonly List<DbMailProfile> dbMailProfile = new List<DbMailProfile>();

		public DbMailProfileAccountHelper(IEnumerable<DbMailProfileAccount> profileAccounts, List<DbMailAccount> accounts)
		{
			// Sorts the caller's list in place. The account built from each row only serves as a
			// lookup key, and the matching entry from accounts is what gets stored. Rows with no
			// match are skipped.
			accounts.Sort();
			foreach (var account in profileAccounts)
			{
				var profile = new DbMailProfile { ID = account.ProfileID, Name = account.ProfileName };
				var mailAccount = new DbMailAccount { ID = account.AccountID, Name = account.AccountName };
				var mailindex = accounts.IndexOf(mailAccount);
				if (mailindex > -1)
				{
					var mail = accounts[mailindex];
					this.Add(profile, mail);
				}
			}
		}

		public void Add(DbMailProfile profile, DbMailAccount account)
		{
			// Keyed by profile name, so only the first profile object seen for a name is kept. An
			// account added twice appears twice.
			string key = profile.Name;

			if (!dbMailAccount.ContainsKey(key))
			{
				dbMailAccount.Add(key, new List<DbMailAccount>());
				dbMailProfile.Add(profile);
			}
			dbMailAccount[key].Add(account);
		}

		public DbMailProfile[] DbMailProfile
		{
			get
			{
				return dbMailProfile.ToArray();
			}
		}

		public DbMailAccount[] this[string profile]
		{
			get
			{
				// Clears Checked on every account of this profile before returning, so each read
				// resets the selection. The array is new, but the account objects are shared. An
				// unknown profile gives an empty array.
				if (dbMailAccount.ContainsKey(profile))
				{
					var result = dbMailAccount[profile];
					foreach (var account in result)
					{
						account.Checked = false;
					}
					return result.ToArray();
				}

				return (new DbMailAccount[0]);
			}
		}
	}
}

using System;
using Quest.MaintenancePlan.PL.Core;

namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
	/// <summary>
	/// Connection settings of a SmartDisk backup target. Text fields are trimmed; the password is
	/// kept as given.
	/// </summary>
	[Serializable]
	public class SmartDisk : ElementMapping
	{
		private string host = string.Empty;
		private int port;
		private string username = string.Empty;
		private string password = string.Empty;

		public string Host
		{
			get
			{
				return host;
			}
			set
			{
				value = TSMCoreClass.IsNullOrEmpty(value);
				if (string.Compare(host, value, true) != 0)
				{
					host = value;
					OnPropertyChanged();
				}
			}
		}

		public int Port
		{
			get
			{
				return port;
			}
			set
			{
				if (port != value)
				{
					port = value;
					OnPropertyChanged();
				}
			}
		}

		public string Username
		{
			get
			{
				return username;
			}
			set
			{
				value = TSMCoreClass.IsNullOrEmpty(value);
				if (string.Compare(username, value, true) != 0)
				{
					username = value;
					OnPropertyChanged();
				}
			}
		}

		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				value = value ?? string.Empty;
				if (string.Compare(password, value) != 0)
				{
					password = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// A target needs a host and a port.
		/// </summary>
		protected override bool GetValidate()
		{
			return base.GetValidate() && !string.IsNullOrEmpty(host) && port > 0;
		}
	}
}

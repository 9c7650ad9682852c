/*
 * Holds client connection and backup-selection settings. Each setter normalizes its input and
 * raises a change notification only when the value really changes. GetValidate adds its own rules
 * on top of the base validation, and the other read-only properties derive UI state and display
 * strings from the same fields. DeviceTimeoutEnabled is a boolean view over the minutes value.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.Interfaces.TSM;
using Quest.MaintenancePlan.PL.Attributes;

namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
	[Serializable]
	public class TSMCoreClass : ElementMapping, ITSMStorage
	{
		/// <summary>
		/// Despite its name, it returns a trimmed string with null turned into empty and never
		/// returns null: null gives "", and "  node " gives "node".
		/// </summary>
		internal static string IsNullOrEmpty(string s)
		{
			return (s ?? string.Empty).Trim();
		}

		private string clientNode = string.Empty;
		private string clientOwnerPassword = string.Empty;
		private string configurationFile = string.Empty;
		private string managementClass = string.Empty;
		/// <summary>
		/// Both lists are created once. Their setters copy contents into them rather than swapping
		/// the reference, so a list obtained from the getter stays live.
		/// </summary>
		private readonly ArrayList backupTo = new ArrayList();
		private readonly ArrayList backupPath = new ArrayList();	
		private bool usePasswordAccessGenerate;
		private int deviceTimeoutMinutes = 0;
		private bool isArchive = false;
		
		[Bindable(true)]
		[OrderXml]
		public string ClientNode
		{
			get
			{
				return clientNode;
			}
			set
			{
				value = IsNullOrEmpty(value);
				// The comparison ignores case, so assigning "NODE1" when "node1" is stored keeps
				// the old text and raises nothing.
				if (string.Compare(clientNode, value, true) != 0)
				{
					clientNode = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXml]
		[PasswordPropertyText(true)]
		public string ClientOwnerPassword
		{
			get
			{
				return clientOwnerPassword;
			}
			set
			{
				// Unlike the other strings, the password is neither trimmed nor compared without
				// regard to case, so a change of case alone counts as a change.
				value = value ?? string.Empty;
				if (string.Compare(clientOwnerPassword, value) != 0)
				{
					clientOwnerPassword = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXml]
		public string ConfigurationFile
		{
			get
			{
				return configurationFile;
			}
			set
			{
				value = IsNullOrEmpty(value);
				if (string.Compare(configurationFile, value, true) != 0)
				{
					configurationFile = value;
					OnPropertyChanged();
				}
			}
		}
		
		[OrderXml]
		public string ManagementClass
		{
			get
			{
				return managementClass;
			}
			set
			{
				value = IsNullOrEmpty(value);
				if (string.Compare(managementClass, value, true) != 0)
				{
					managementClass = value;
					OnPropertyChanged();
				}
			}
		}
			
		[OrderXml]
		public bool UsePasswordAccessGenerate
		{
			get
			{
				return usePasswordAccessGenerate;
			}
			set
			{
				if (usePasswordAccessGenerate != value)
				{
					usePasswordAccessGenerate = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXml]
		public int DeviceTimeoutMinutes
		{
			get
			{
				return deviceTimeoutMinutes;
			}
			set
			{
				if (deviceTimeoutMinutes != value)
				{
					deviceTimeoutMinutes = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXml]
		public bool IsArchive
		{
			get
			{
				return isArchive;
			}
			set
			{
				if (isArchive != value)
				{
					isArchive = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXml]
		public ArrayList BackupTo
		{
			get
			{
				return backupTo;
			}
			set
			{
				// Assigning the list that is already held does nothing. Any other list replaces
				// the contents, and null empties them. The notification fires even when the new
				// contents equal the old.
				if (!ReferenceEquals(backupTo, value))
				{
					backupTo.Clear();
					if (!ReferenceEquals(value, null))
					{
						backupTo.AddRange(value);
					}
					OnPropertyChanged();
				}
			}
		}

		[OrderXml]
		public ArrayList BackupPath
		{
			get
			{
				return backupPath;
			}
			set
			{
				if (!ReferenceEquals(backupPath, value))
				{
					backupPath.Clear();
					if (!ReferenceEquals(value, null))
					{
						backupPath.AddRange(value);
					}
					OnPropertyChanged();
				}
			}
		}

		protected override bool GetValidate()
		{
			bool result = base.GetValidate();

			if (result)
			{
				// Without generated password access, both the client node and the owner password
				// must be non-empty.
				if (usePasswordAccessGenerate == false && (string.IsNullOrEmpty(clientNode) || string.IsNullOrEmpty(clientOwnerPassword)))
				{
					result = false;
				}
				
				if (result == true)
				{
					result = !string.IsNullOrEmpty(configurationFile);

					// Checks for the exact type, so a subclass of LiteSpeedBackupTask does not get
					// this rule. For that parent, at least one entry is needed in either list.
					if (result == true && Parent.GetType() == typeof(MaintenanceTask.LiteSpeedBackupTask))
					{
						result = backupTo.Count > 0 || backupPath.Count > 0;
					}
				}
			}

			return result;
		}

		[Browsable(false)]
		[Bindable(true)]
		public bool CanModifyPassword
		{
			get
			{
				return (UsePasswordAccessGenerate == false);
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public bool CanSelectObject
		{
			get
			{
				// Uses the same node and configuration-file rules as validation but does not
				// require the password.
				bool result = !string.IsNullOrEmpty(ConfigurationFile);

				if (UsePasswordAccessGenerate == false)
				{
					result = result && !string.IsNullOrEmpty(ClientNode);
				}

				return result;
			}
		}

		[Browsable(false)]
		[Bindable(true)]
		public string TSMPathList
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				// Each element is cast to string, so an entry of any other type throws
				// InvalidCastException.
				foreach (string elem in BackupPath)
				{
					builder.AppendFormat("{0}, ", elem);
				}

				// Removes the trailing ", ": ["a","b"] first builds "a, b, " and ends as "a, b".
				if (builder.Length > 0)
					builder.Length = builder.Length - 2;

				return builder.ToString();
			}
		}

		[Bindable(true)]
		[Browsable(false)]
		public string TSMObjectList
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				foreach (string elem in BackupTo)
				{
					builder.AppendFormat("{0}, ", elem);
				}

				if (builder.Length > 0)
					builder.Length = builder.Length - 2;

				return builder.ToString();
			}
		}

		[Browsable(false)]
		[Bindable(true)]
		public bool DeviceTimeoutEnabled
		{
			get
			{
				return (deviceTimeoutMinutes != 0);
			}
			set
			{
				// Enabling always sets the timeout to 1 minute, overwriting any earlier non-zero
				// value. This setter raises no change notification.
				if (value == true)
					deviceTimeoutMinutes = 1;
				else
					deviceTimeoutMinutes = 0;
			}
		}
	}
}

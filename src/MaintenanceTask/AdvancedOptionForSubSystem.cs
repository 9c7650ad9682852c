/*
 * Holds the output and connection settings for one subsystem step: output file, run-as account,
 * server and database strings, plus four on/off options packed as bits into one integer. The
 * boolean properties read and write single bits through GetFlag and SetFlag, and every change is
 * routed through OutputFlag so that OnPropertyChanged fires. Each setter raises the notification
 * only when the value really changes, and the string setters compare without regard to case, so a
 * change only in letter case is ignored.
 */
using System;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.Interfaces.Utils;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
	[Serializable]
	public class AdvancedOptionForSubSystem : ElementMapping
	{
		/// <summary>
		/// Bit field of SubSystemOutputFlag values; each boolean property below owns one bit.
		/// </summary>
		private int outputFlag;
		private string outputFile = string.Empty;
		private string runAs = string.Empty;
		private string server = string.Empty;
		private string database = string.Empty;

		private bool GetFlag( SubSystemOutputFlag flag )
		{
			if( ( outputFlag & ( int ) flag ) != 0 )
			{
				return true;
			}       
			return false;
		}

		private void SetFlag( SubSystemOutputFlag flag, bool bBool )
		{
			if( bBool )
			{
				OutputFlag |= ( int ) flag;
			}
			else
			{
				// Clears the bit by ANDing with a mask of the low 16 bits minus the flag: for flag
				// 0x2 the mask is 0xFFFD. Assigning through the property, not the field, keeps
				// change notification.
				OutputFlag &= 0xFFFF ^ ( int ) flag;
			}
		}

		internal int OutputFlag
		{
			get
			{
				return outputFlag;
			}
			set
			{
				if( outputFlag != value )
				{
					outputFlag = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXml]
		public string OutputFile
		{
			get
			{
				return outputFile;
			}
			set
			{
				// Case-insensitive comparison, so changing "Log.txt" to "LOG.TXT" keeps the old
				// value and raises no notification.
				if( string.Compare( outputFile, value, true ) != 0 )
				{
					outputFile = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXml]
		public bool AppendOutput
		{
			get
			{
				return GetFlag( SubSystemOutputFlag.AppendToOutput );
			}
			set
			{
				SetFlag( SubSystemOutputFlag.AppendToOutput, value );
			}
		}

		[OrderXml]
		public bool LogToTable
		{
			get
			{
				// Backed by the OverwriteExistingHistory bit.
				return GetFlag( SubSystemOutputFlag.OverwriteExistingHistory );
			}
			set
			{
				SetFlag( SubSystemOutputFlag.OverwriteExistingHistory, value );
			}
		}

		[OrderXml]
		public bool AppendToTable
		{
			get
			{
				return GetFlag( SubSystemOutputFlag.AppendToExistingHistory );
			}
			set
			{
				SetFlag( SubSystemOutputFlag.AppendToExistingHistory, value );
			}
		}

		[OrderXml]
		public bool IncludeStepOutput
		{
			get
			{
				return GetFlag( SubSystemOutputFlag.WriteJobStepOutput );
			}
			set
			{
				SetFlag( SubSystemOutputFlag.WriteJobStepOutput, value );
			}
		}

		[OrderXml]
		public string RunAs
		{
			get
			{
				return runAs;
			}
			set
			{
				if( string.Compare( runAs, value, true ) != 0 )
				{
					runAs = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXml]
		public string Server
		{
			get
			{
				return server;
			}
			set
			{
				if( string.Compare( server, value, true ) != 0 )
				{
					server = value;
					OnPropertyChanged();
				}
			}
		}

		[OrderXml]
		public string Database
		{
			get
			{
				return database;
			}
			set
			{
				if( string.Compare( database, value, true ) != 0 )
				{
					database = value;
					OnPropertyChanged();
				}
			}
		}
	}
}

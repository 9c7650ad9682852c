/*
 * Settings for one report file: name, an extension fixed when the object is built, and an enabled
 * switch, plus the inherited age limit for deleting old report files.
 */
using System;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.Interfaces.Utils;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	[Serializable]
	public class ReportingFile : OlderThanTimeUnit
	{
		/// <summary>
		/// Whether the report is written; separate from the inherited EnabledOlderThan, which
		/// DeleteEnabled exposes.
		/// </summary>
		private bool enabled;
		private string fileName = string.Empty;

		public ReportingFile( string extension )
		{
			Extension = extension;
		}

		public bool DeleteEnabled
		{
			get
			{
				return EnabledOlderThan;
			}
			set
			{
				EnabledOlderThan = value;
			}
		}

		[OrderXml( 102 )]
		public bool Enabled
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

		[OrderXml( 101 )]
		public string Extension { get; private set; }

		[OrderXml( 100 )]
		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				if( string.Compare( fileName, value, true ) != 0 )
				{
					fileName = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// True only when both the report and deletion of old files are enabled.
		/// </summary>
		public bool ThanTimeEnabled
		{
			get
			{
				return DeleteEnabled && enabled;
			}
		}
	}
}

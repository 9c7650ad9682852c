using System;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.TSM;

namespace Quest.MaintenancePlan.PL.Utils
{
	#region class BackupSet

	/// <summary>
	/// This class represent Backup sets - separated entities in a device.
	/// </summary>
	public class BackupSet : IBackupSet 
	{
		#region fields
		//Attributes
		//type of backup set
		PlanBackupType m_BackupSetType;
		//the position of the backup set on a media set
		int m_nPosition;
		//native size
		long m_nativeSize = 0;
		//the name of the backup set
		string m_sName;
		//the name of the media set
		string m_sMediaName;
		//the name of the MSDE/SQL Server Instance  where the backup was made 
		string m_sServerName;
		//the specified database name that was used in a backup operation
		string m_sDatabaseName;
		//any comments associated with the backup set
		string m_sDescription;
		//any comments associated with the media set
		string m_sMediaDescription;
		//the identification of the user who performed the backup operation
		string m_sUserName;
		//Id in core
		int m_nId;
		// GUID
		string m_sGuid;
		//the date of backup
		DateTime m_dtDate;
		//the expiration date of backup
		DateTime m_dtExpiration;
		//the finish date of backup
		DateTime m_dtFinishDate;
		//media of the backup set
		IBackupMedia m_backupMedia;
		//Parent IBackupSet
		IBackupSet m_FullBackupSet;
		#endregion

        #region properties
	    /// <summary>
		/// Gets or sets value indicates whether FILE=* or FILEGROUP=* are set.
		/// </summary>
		public bool FileAndFilegroups { get; set; }


		/// <summary>
		/// Gets or sets the type of backup set.
		/// </summary>
		public PlanBackupType Type 
		{
			get { return m_BackupSetType; }
			set { m_BackupSetType = value; }
		}

		/// <summary>
		/// Gets or sets the position of the backup set on a media set.
		/// </summary>
		public int Position 
		{
			get { return m_nPosition; }
			set { m_nPosition = value; }
		}

		/// <summary>
		/// Gets or sets the Id (In core)
		/// </summary>
		public int Id
		{
			get {return m_nId;}
			set {m_nId=value;}
		}

		/// <summary>
		/// Gets or sets the native size.
		/// </summary>
		public long NativeSize
		{
			get { return m_nativeSize; }
			set { m_nativeSize = value; }
		}

		/// <summary>
		/// Gets or sets the name of the backup set.
		/// </summary>
		public string Name 
		{
			get { return m_sName; }
			set { m_sName = value; }
		}

		/// <summary>
		/// Gets or sets the BackupSet on which current is based.
		/// </summary>
		public IBackupSet FullBackupSet 
		{
			get { return m_FullBackupSet; }
			set { m_FullBackupSet = value; }
		}

		/// <summary>
		/// Gets or sets the name of the MSDE/SQL Server Instance where the backup was made.
		/// </summary>
		public string ServerName 
		{
			get { return m_sServerName; }
			set { m_sServerName = value; }
		}

		/// <summary>
		/// Gets or sets the specified database name that was used in a backup operation.
		/// </summary>
		public string DatabaseName 
		{
			get { return m_sDatabaseName; }
			set { m_sDatabaseName = value; }
		}
		
		/// <summary>
		/// Gets or sets the identification of the user who performed the backup operation.
		/// </summary>
		public string UserName 
		{
			get { return m_sUserName; }
			set { m_sUserName = value; }
		}

		/// <summary>
		/// Gets or sets any comments associated with the backup set.
		/// </summary>
		public string Description 
		{
			get { return m_sDescription; }
			set { m_sDescription = value; }
		}

		/// <summary>
		/// Gets or sets any comments associated with the media set.
		/// </summary>
		public string MediaDescription 
		{
			get { return m_sMediaDescription;}
			set { m_sMediaDescription = value; }
		}

		/// <summary>
		/// Gets or sets the name of the media set.
		/// </summary>
		public string MediaName 
		{
			get { return m_sMediaName;}
			set { m_sMediaName = value; }
		}

		/// <summary>
		/// Gets or sets the date backup was made.
		/// </summary>
		public DateTime Date
		{
			// The ToString result is not used.
			get 
			{
				m_dtDate.ToString();
				// Values at or below MinValue are returned as MinValue.
				if(m_dtDate <= DateTime.MinValue) 
					return DateTime.MinValue;
				return m_dtDate; 
			}
			set { m_dtDate = value; }
		}

		/// <summary>
		/// Gets or sets the date when backup was finished.
		/// </summary>
		public DateTime FinishDate
		{
			get 
			{
				if(m_dtFinishDate <= DateTime.MinValue) 
					return DateTime.MinValue;
				return m_dtFinishDate;
			}
			set { m_dtFinishDate = value; }
		}

		/// <summary>
		/// Gets or sets the expiration date of backup. 
		/// </summary>
		public DateTime Expiration 
		{
			get { return m_dtExpiration; }
			set { m_dtExpiration = value; }
		}

		/// <summary>
		/// Gets the caption of backup set - the name and the date of backup.
		/// </summary>
		public string Caption {
			// Uses the raw date and the current culture format, so an unset date shows as
			// MinValue.
			get { return m_dtDate.ToString() + " - " + m_sName; }
		}
		
		/// <summary>
		/// Gets or sets Media for current BackupSet
		/// </summary>
		public IBackupMedia BackupMedia
		{
			get {return m_backupMedia;}
			set {m_backupMedia = value;}
		}

		/// <summary>
		/// Gets or sets GUID for current BackupSet
		/// </summary>
		public string Guid
		{
			get { return m_sGuid; }
			set { m_sGuid = value; }
		}
	    #endregion
	}

	#endregion	
}

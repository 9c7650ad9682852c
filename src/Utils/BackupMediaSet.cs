/*
 * Holds the values read from a backup media header and, in BackupContentSet, the backup sets found
 * on it. The constructor sets every header field once and starts with an empty list of sets for
 * the caller to fill.
 */
using System;
using System.Collections.Generic;
using Quest.MaintenancePlan.Interfaces;

namespace Quest.MaintenancePlan.PL.Utils
{
	/// <summary>
	/// The media header of a backup media (RESTORE LABELONLY) and the backup sets on it.
	/// </summary>
	public class BackupMediaSet : IBackupMediaSet
	{
		public BackupMediaSet(string name, string description, int familyCount, int familySequenceNumber, int mediaSequenceNumber, DateTime mediaDate)
		{
			Name = name;
			Description = description;
			FamilyCount = familyCount;
			FamilySequenceNumber = familySequenceNumber;
			MediaSequenceNumber = mediaSequenceNumber;
			MediaDate = mediaDate;
			BackupContentSet = new List<IBackupSet>();
		}

		public string Name { get; private set; }

		public string Description { get; private set; }

		public int FamilyCount { get; private set; }

		public int FamilySequenceNumber { get; private set; }

		public int MediaSequenceNumber { get; private set; }

		public DateTime MediaDate { get; private set; }

		/// <summary>
		/// Settable after construction, unlike the header fields.
		/// </summary>
		public bool IsLiteSpeedMediaSetSet { get; set; }

		public IList<IBackupSet> BackupContentSet { get; set; }
	}
}

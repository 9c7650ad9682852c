/*
 * Three enums; in DestinationCreationType, BackupLocation and ManualEntry are aliases equal to
 * Auto and Manual.
 */
using System;

namespace Quest.MaintenancePlan.PL.Attributes
{
	public enum ConvertAttribute
	{
		Auto,
		Type,
		Manual,
	}

	public enum DestinationCreationType
	{
		Auto,
		Manual,
		BackupLocation = Auto,
		ManualEntry = Manual,
	}

	public enum SpecificCreate
	{
		Native,
		LiteSpeed
	}
}

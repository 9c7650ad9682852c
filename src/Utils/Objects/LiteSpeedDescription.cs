/*
 * Holds the backup engine's version and licence details for one server, each reportable property
 * tagged with a DataField order and column name. The constructor sets placeholder values (no
 * licence, evaluation, CPUs -1, earliest DateTime), which stay until internal code assigns real
 * ones.
 */
using System;

using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
	[Serializable]
	public class LiteSpeedDescription : Disposable
	{
		public LiteSpeedDescription()
		{
			EngineVersion = VersionTaskAttribute.EmptyEngineVersion;

			RegistrationName = string.Empty;
			License = LiteSpeedLicense.None;
			Evaluation = true;
			CPUs = -1;
			ExpireDate = DateTime.MinValue;
		}

		[DataField(10, "EngineVersion")]
		public Version EngineVersion { get; internal set; }

		string registrationName = string.Empty;
		[DataField(20, "Registration")]
		public string RegistrationName
		{
			get { return registrationName; }
			// Null becomes an empty string, so RegistrationName never returns null.
			internal set
			{
				registrationName = value ?? string.Empty;
			}
		}
		[DataField(30, "RestoreOnly")]
		public bool RestoreOnly { get; internal set; }
		[DataField(40, "License")]
		public LiteSpeedLicense License { get; internal set; }
		[DataField(50, "Cpu")]
		public int CPUs { get; internal set; }
		[DataField(60, "EncryptionSupport")]
		public bool EncryptionSupport { get; internal set; }
		[DataField(70, "GigabyteLimit")]
		public int GigabyteLimit { get; internal set; }
		[DataField(80, "ExpireDate")]
		public DateTime ExpireDate { get; internal set; }
		[DataField(90, "Evaluation")]
		public bool Evaluation { get; internal set; }
		[DataField(100, "Supported")]
		public bool Supported { get; internal set; }

		public string Exception { get; internal set; }

		/// <summary>
		/// Text for the current License, looked up from the enum's descriptions on each read.
		/// </summary>
		public string LicenseString
		{
			get
			{
				string str = ReflectionUtils.EnumDescription(typeof(LiteSpeedLicense), License);
				return str;
			}
		}
	}
}

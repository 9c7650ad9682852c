/*
 * Holds, as string constants, the element and property names used in the DTS package XML, so that
 * readers and writers share one spelling.
 */
namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
	internal class DtsConstants
    {
		public const string Package = "Package";

		/// <summary>
		/// Container element names. Each is the plural of an item element name listed below.
		/// </summary>
		public const string ConnectionManagers = "ConnectionManagers";
		public const string Variables = "Variables";
		public const string PackageVariables = "PackageVariables";
		public const string Executables = "Executables";
		public const string PrecedenceConstraints = "PrecedenceConstraints";
		public const string DesignTimeProperties = "DesignTimeProperties";
		public const string EventHandlers = "EventHandlers";

		/// <summary>
		/// This one is lower-case, unlike the other names. XML name matching is case-sensitive, so
		/// the casing must stay as it is.
		/// </summary>
		public const string RefId = "refId";

		public const string Executable = "Executable";
		public const string PrecedenceConstraint = "PrecedenceConstraint";
		public const string EventHandler = "EventHandler";
		public const string Variable = "Variable";
		public const string ConnectionManager = "ConnectionManager";
		
		/// <summary>
		/// ObjectName and DTSID are the names that DtsNativeObject attaches to its Name and ID
		/// properties.
		/// </summary>
		public const string CreationDate = "CreationDate";
		public const string PackageType = "PackageType";
		public const string VersionMajor = "VersionMajor";
		public const string VersionMinor = "VersionMinor";
		public const string VersionBuild = "VersionBuild";
		public const string VersionGUID = "VersionGUID";
		public const string ObjectName = "ObjectName";
		public const string DTSID = "DTSID";
		public const string Description = "Description";
		public const string VersionComments = "VersionComments";
	}
}

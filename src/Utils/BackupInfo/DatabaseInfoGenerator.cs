/*
 * Collects the database selection of each backup task in a subplan into BaseJobSaverItem entries
 * and returns the script generated from them. Only tasks whose exact type is LiteSpeedBackupTask
 * or SmartDiffTask are included. Each entry records the parent plan's local server, whether the
 * task is native, the selection type, the database names or patterns, and three exclusion flags.
 */
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.ResManager;
using System;
using System.Collections.Specialized;
using System.Reflection;

namespace Quest.MaintenancePlan.PL.Utils.BackupInfo
{
	static class DatabaseInfoGenerator
	{
		public static string DatabaseInfo( CoreMaintenanceSubplan sp )
		{
			BaseJobSaver saver = new BaseJobSaver( string.Empty,
						string.Format( ResMng.GetString( "DatabaseInfoRegionCaption" ), Assembly.GetExecutingAssembly().GetName().Version ),
						SerializeMode.Save );
			string server = ((CoreMaintenancePlan)sp.Parent).LocalServerConnection.ServerName;
			foreach ( CorePlanTask item in sp.AllowedItems ) {
				Type type = item.GetType();
				// Compares exact types, so subclasses of these task types are skipped.
				if ( type == typeof( LiteSpeedBackupTask ) || type == typeof( SmartDiffTask ) ) {
					// Converts by name, so each of the task's selection values needs a member of
					// the same name in BackupInfoDatabaseSelectionType, or Enum.Parse throws.
					BackupInfoDatabaseSelectionType dbSelectionType = (BackupInfoDatabaseSelectionType)Enum.Parse( typeof( BackupInfoDatabaseSelectionType ), item.DatabaseSelectionType.ToString() );
					StringCollection databases = new StringCollection();
					switch ( dbSelectionType ) { 
						case BackupInfoDatabaseSelectionType.WildcardExpression:
							foreach ( object include in item.IncludeMask ) {
								databases.Add( include.ToString() );
							}
							break;
						case BackupInfoDatabaseSelectionType.RegexExpression:
							foreach ( object include in item.IncludeRegex ) {
								databases.Add( include.ToString() );
							}
							break;
						default:
							foreach ( object databaseName in item.SelectedDatabases ) {
								databases.Add( databaseName.ToString() );
							}
							break;
					}
					ExcludeMode exlude = item.Exclude;
					// The entry counts as native when LiteSpeed is off.
					BaseJobSaverItem temp = new BaseJobSaverItem( !item.LiteSpeedEnabled, server, dbSelectionType,
						databases);					
					// Each flag is a bit test on the exclude mask; a mask holding ExcludeUser and
					// ExcludeOffline sets the first two flags and clears the third.
					temp.DatabasesExcluded = (exlude & ExcludeMode.ExcludeUser) > 0;
					temp.DatabasesOfflineExcluded = (exlude & ExcludeMode.ExcludeOffline) > 0;
					temp.DatabasesLogShippingExcluded = (exlude & ExcludeMode.ExcludeStandby) > 0;
					saver.Items.Add( temp );
				}		
			}
			
			return saver.GenerateScript();
		}
	}
}

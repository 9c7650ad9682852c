/*
 * Checks the T-SQL that each maintenance task type generates, by opening a CoreServer from the
 * shared StandIn fixture. The first test reads the package-style script of every task type, and
 * then the legacy style, where each task becomes one call to an extended procedure with switches.
 * The second test writes a legacy plan, loads it back through the server and compares both the
 * scripts and every setting, so script generation and parsing must stay symmetric. Each test opens
 * and disposes its own server, and the fixture is shared across the collection.
 */
using System;
using System.Collections;
using System.Linq;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Xunit;

namespace Quest.MaintenancePlan.PL.Tests
{
    /// <summary>
    /// The collection attribute ties this class to StandInCollection, so xUnit builds one StandIn
    /// for every class in that collection and does not run those classes in parallel with each
    /// other.
    /// </summary>
    [Collection("StandIn")]
    public class ScriptTests
    {
        private readonly StandIn standIn;

        /// <summary>
        /// xUnit passes the collection's single fixture instance in through this constructor.
        /// </summary>
        public ScriptTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void GeneratesTheTSqlAndSwitchScriptOfEveryTaskType()
        {
            // The using block disposes the server at the end of the test, even when an assertion
            // throws partway through.
            using (var server = standIn.NewServer())
            {
                // Package style: each task's own T-SQL, here without the backup engine.
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                // Every lookup below uses Single, so the built subplan must hold exactly one task
                // of each type queried, or the lookup throws.
                var tasks = PlanTests.BuildSubplan(plan).AllowedItems.Cast<CorePlanTask>().ToList();
                // Clearing the flag on every task selects the plain T-SQL form; the notify task is
                // switched back on later to check its other form.
                tasks.ForEach(t => t.LiteSpeedEnabled = false);
                // Matches the exact runtime type, so subclasses do not count, and it rereads
                // SqlBatchCommands on each call, so settings changed after this line show up in
                // later reads.
                Func<Type, string> sql = type => tasks.Single(t => t.GetType() == type).SqlBatchCommands;
                // VerifyIntegrity is set before the script is read, so the RESTORE VERIFYONLY and
                // raiserror parts checked below are generated.
                var backup = (LiteSpeedBackupTask)tasks.Single(t => t.GetType() == typeof(LiteSpeedBackupTask));
                backup.VerifyIntegrity = true;
                // Uses an is check rather than the exact-type lookup, so a subclass of
                // NotifyOperatorTask would also match here.
                var notify = (NotifyOperatorTask)tasks.Single(t => t is NotifyOperatorTask);
                notify.Subject = "Maintenance";

                Assert.Contains("DBCC CHECKDB(N'Sales') WITH NO_INFOMSGS", sql(typeof(CheckIntegrityTask)));
                Assert.Contains("ALTER INDEX [IX_Orders_CustomerID] ON [dbo].[Orders] REORGANIZE", sql(typeof(DefragmentIndexTask)));
                Assert.Contains("ALTER INDEX [PK_Orders] ON [dbo].[Orders] REBUILD WITH (", sql(typeof(ReindexTask)));
                Assert.Contains("UPDATE STATISTICS [dbo].[vOpenOrders]", sql(typeof(UpdateStatisticsTask)));
                Assert.Contains("DBCC SHRINKDATABASE(N'HR'", sql(typeof(ShrinkTask)));
                Assert.Contains("exec msdb.dbo.sp_start_job @job_id=N'3C1B5A10-7F2E-4D8B-9A61-0E5F4C3B2A01'", sql(typeof(ExecuteAgentJobTask)));
                // Trim allows surrounding whitespace, while Equal requires that no other statement
                // is emitted.
                Assert.Equal("exec dbo.usp_ArchiveOrders", sql(typeof(TSQLExecuteTask)).Trim());
                Assert.Equal("exec msdb.dbo.sp_notify_operator @name=N'DBA Team',@subject=N'Maintenance',@body=N'Nightly maintenance finished'",
                    sql(typeof(NotifyOperatorTask)).Trim());
                // With the backup engine the operator's DB Mail account is mailed, its profile list unread.
                notify.LiteSpeedEnabled = true;
                Assert.Equal("execute msdb..sp_send_dbmail @recipients = N'dba@standin.local',@subject = N'Maintenance',@body = N'Nightly maintenance finished'",
                    sql(typeof(NotifyOperatorTask)).Trim());
                var backupSql = sql(typeof(LiteSpeedBackupTask));
                Assert.Contains("BACKUP DATABASE [Sales] TO", backupSql);
                Assert.Contains("raiserror(N'Verify failed. Backup information for database ''Sales'' not found.', 16, 1)", backupSql);
                // A database name containing a quote must have that quote doubled inside the N''
                // literal, as well as the quotes that wrap the name.
                Assert.Contains("raiserror(N'Verify failed. Backup information for database ''O''Brien'' not found.', 16, 1)", backupSql);
                Assert.Contains("RESTORE VERIFYONLY FROM DISK = N'", backupSql);
                Assert.Contains("' WITH FILE = @backupSetId, NOUNLOAD, NOREWIND", backupSql);
                Assert.Contains("msdb.dbo.sp_delete_backuphistory", sql(typeof(HistoryCleanupTask)));
                Assert.Contains("xp_delete_file", sql(typeof(FileCleanupTask)));

                // Legacy style: the subplan's switch script holds each task's own switch.
                var legacy = (CoreMaintenancePlan)server.CreatePlan();
                // Set before any subplan is made, so every task script below takes the switch
                // form.
                legacy.CreateOldStyle = true;
                // Only task types with at least one switch key are checked, and each gets a fresh
                // subplan holding that single task.
                foreach (var defined in legacy.UtilizeTasks.Where(d => d.Scripts.Length > 0))
                {
                    var sub = legacy.MakeNew<CoreMaintenanceSubplan>();
                    var task = (CorePlanTask)sub.MakeNew(defined.CoreClass);
                    PlanTests.SetUp(task);
                    var script = task.SqlBatchCommands;
                    // The plan ID switch must come first and be followed by a space.
                    Assert.StartsWith("execute master.dbo.xp_slssqlmaint N'-PlanID " + legacy.ID + " ", script);
                    // Passes when at least one of the type's keys appears with a space on both
                    // sides, so a key that only occurs inside a longer token does not count.
                    Assert.Contains(defined.Scripts, key => script.Contains(" " + key + " "));
                    // Deleting the subplan keeps the plan to one task per iteration.
                    sub.Delete();
                }
            }
        }

        [Fact]
        public void SwitchScriptsReadBackWithTheSameSettings()
        {
            using (var server = standIn.NewServer())
            {
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                plan.CreateOldStyle = true;
                plan.Name = "J-A switch scripts";
                // The load call below rebuilds this value with new Guid, so it must be a valid
                // GUID string or that constructor throws.
                plan.ID = "4A5C1E77-3B2D-4C8E-9F10-2A3B4C5D6E70";
                // Cleanup first: a legacy step is read back into tasks in the order of the task types.
                var sub = plan.MakeNew<CoreMaintenanceSubplan>();
                var cleanup = sub.MakeNew<FileCleanupTask>();
                var backup = sub.MakeNew<LiteSpeedBackupTask>();
                // The Masks selection is expected to read back as Wildcard.
                backup.DatabaseSelectionType = DatabaseSelectionType.Masks;
                backup.IncludeMask = new ArrayList { "Sales*" };
                backup.BackupAction = ActionTypeBackup.LogBackup;
                backup.DestinationAutoFolderPath = @"D:\Backup\Logs";
                backup.BackupFileExtension = "trn";
                backup.VerifyIntegrity = true;
                backup.CreateSubFolder = true;
                backup.EnabledOlderThan = true;
                backup.OlderThanTimeUnits = 3;
                backup.OlderThanTimeUnitType = TypeTimeUnit.Week;
                backup.Comment = "nightly logs";
                backup.BackupThreads = 3;
                backup.CompressionLevel = 4;
                cleanup.FolderPath = @"D:\Backup\Logs";
                cleanup.FileExtension = "trn";
                cleanup.CleanSubFolders = true;
                cleanup.AgeBased = true;
                cleanup.OlderThanTimeUnits = 4;
                cleanup.OlderThanTimeUnitType = TypeTimeUnit.Week;
                // A second subplan holds this task, so on reload it is expected at subs[1], apart
                // from the backup and cleanup steps.
                var diff = plan.MakeNew<CoreMaintenanceSubplan>().MakeNew<SmartDiffTask>();
                diff.FullBackupUnits = 7;
                diff.PercentChanged = 40;
                diff.ExcludeDaysOfWeek = DaysOfWeek.Saturday | DaysOfWeek.Sunday;
                diff.Notification = NotificationOption.FailureOnly;
                diff.AgentOperator = "DBA Team";
                diff.BackupEscalation = false;
                // Both scripts are captured before loading, so the equality checks compare against
                // what was generated from the settings written above.
                string backupScript = backup.SqlBatchCommands, diffScript = diff.SqlBatchCommands;

                // The stand-in keeps these two scripts as the job steps of the plan's two jobs.
                var loaded = (CoreMaintenancePlan)server.LoadPlan(new MaintenanceDescription(new Guid(plan.ID), plan.Name,
                    "planner", DateTime.Now, 10, true, DateTime.MinValue, RunResult.Unknown, server));
                var subs = loaded.SubPlanList;
                // OfType with Single requires exactly one backup and one cleanup task in the first
                // subplan after reading it back.
                var backupBack = subs[0].AllowedItems.OfType<LiteSpeedBackupTask>().Single();
                var cleanupBack = subs[0].AllowedItems.OfType<FileCleanupTask>().Single();
                // Single on all items means the differential subplan must read back with no task
                // other than this one.
                var diffBack = (SmartDiffTask)subs[1].AllowedItems.Single();
                Assert.Equal(backupScript, backupBack.SqlBatchCommands);
                Assert.Equal(diffScript, diffBack.SqlBatchCommands);

                Assert.Equal(DatabaseSelectionType.Wildcard, backupBack.DatabaseSelectionType);
                Assert.Equal(new ArrayList { "Sales*" }, backupBack.IncludeMask);
                Assert.Equal(ActionTypeBackup.LogBackup, backupBack.BackupAction);
                // DestinationCreationType is never set above, yet Auto is expected, since only an
                // auto folder path was given.
                Assert.Equal(DestinationCreationType.Auto, backupBack.DestinationCreationType);
                Assert.Equal(@"D:\Backup\Logs", backupBack.DestinationAutoFolderPath);
                // A single combined assertion, so a failure does not show which of the three flags
                // was lost.
                Assert.True(backupBack.VerifyIntegrity && backupBack.CreateSubFolder && backupBack.EnabledOlderThan);
                Assert.Equal(3, backupBack.OlderThanTimeUnits);
                Assert.Equal(TypeTimeUnit.Week, backupBack.OlderThanTimeUnitType);
                Assert.Equal("nightly logs", backupBack.Comment);
                Assert.Equal(3, backupBack.BackupThreads);
                Assert.Equal(4, backupBack.CompressionLevel);
                Assert.Equal(@"D:\Backup\Logs", cleanupBack.FolderPath);
                Assert.Equal("trn", cleanupBack.FileExtension);
                Assert.True(cleanupBack.CleanSubFolders && cleanupBack.AgeBased);
                Assert.Equal(4, cleanupBack.OlderThanTimeUnits);
                Assert.Equal(TypeTimeUnit.Week, cleanupBack.OlderThanTimeUnitType);
                Assert.Equal(7, diffBack.FullBackupUnits);
                Assert.Equal(40, diffBack.PercentChanged);
                Assert.Equal(DaysOfWeek.Saturday | DaysOfWeek.Sunday, diffBack.ExcludeDaysOfWeek);
                Assert.Equal(NotificationOption.FailureOnly, diffBack.Notification);
                Assert.Equal("DBA Team", diffBack.AgentOperator);
                Assert.False(diffBack.BackupEscalation);
                // A queue reader step keeps the advanced database its user name field carries.
                Assert.Equal("Sales", subs[0].AllowedItems.OfType<TSQLExecuteTask>().Single().AdvancedOption.Database);
                // Read back or not, the differential backup stays refused without a licence.
                Assert.False(diffBack.Validate);
            }
        }
    }
}

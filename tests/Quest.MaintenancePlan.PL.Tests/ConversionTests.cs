using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.BackupTemplate;
using Quest.MaintenancePlan.Interfaces.Delegates;
using Quest.MaintenancePlan.Interfaces.Edit;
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
    [Collection("StandIn")]
    public class ConversionTests
    {
        private readonly StandIn standIn;

        public ConversionTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void ConvertsAPlanToTheBackupEngineAndUpgradesIt()
        {
            using (var server = standIn.NewServer())
            {
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                plan.Name = "JC plan to convert";
                var subplan = (CoreMaintenanceSubplan)plan.MakeNew();
                subplan.Name = "Backups";
                subplan.MakeNew(typeof(LiteSpeedBackupTask));
                subplan.MakeNew(typeof(FileCleanupTask));
                // Every task starts with the engine disabled, so the saved plan is unconverted.
                foreach (CorePlanTask task in subplan.AllowedItems)
                    task.LiteSpeedEnabled = false;
                ((IPlanEdit)plan).Save();
                // Refers to the saved plan by its id for the server calls below.
                var saved = new MaintenanceDescription(new Guid(plan.ID), plan.Name, plan.Owner, plan.CreateDate, 10, false, DateTime.MinValue, RunResult.Unknown, server);

                // No task on the engine yet: nothing to upgrade.
                Assert.False(server.UpgradePlanToLastVersion(saved));
                server.ConvertToLiteSpeed(saved);
                var converted = (CoreMaintenancePlan)server.LoadPlan(saved);
                // After conversion every task of the reloaded plan has the engine enabled, and an
                // upgrade now has work to do.
                Assert.All(((CoreMaintenanceSubplan)converted.AllowedItems.Single()).AllowedItems, t => Assert.True(((CorePlanTask)t).LiteSpeedEnabled));
                Assert.True(server.UpgradePlanToLastVersion(saved));

                // The caller's workers on the opened plan: converting again is refused with a
                // warning, saving succeeds.
                var done = HistoryTests.Run(new ConvertPlanWorker(converted));
                Assert.Equal(WorkCompleteResult.Failure, done.Result);
                Assert.Equal("Converting maintenance plan JC plan to convert", done.Caption);
                Assert.IsType<MaintenancePlanWarning>(done.Exception);
                done = HistoryTests.Run(new SavePlanWorker(converted));
                Assert.Equal(WorkCompleteResult.Success, done.Result);
                Assert.Equal("Saving maintenance plan JC plan to convert", done.Caption);
            }
        }

        /// <summary>The old plan's job saved disabled.</summary>
        private const string Disabled = @"set @JobID = 'b7e2d4c6-1a3f-4e59-8c70-2d1e0f9a8b02'\nexecute @retCode = msdb\.dbo\.sp_update_job @job_id = @JobID,\n" +
            @" @new_name = N'[^']*',\n @enabled = 0,";

        [Fact]
        public void DeploysABackupTemplateForEachDeploymentType()
        {
            using (var server = standIn.NewServer())
            {
                // Over the legacy plan of the template's name: rewritten in place.
                var mark = standIn.Log().Length;
                // The returned plan takes the legacy plan's id, and the legacy job is deleted.
                var plan = (CoreMaintenancePlan)server.CreateFromTemplate(new Template { DeploymentType = DeploymentType.ReDeploy });
                Assert.Equal("9B3F7D22-4E18-4A6C-B0F5-1C2D3E4F5002", plan.ID);
                var sent = standIn.Log().Substring(mark);
                Assert.Contains("update msdb.dbo.sysdbmaintplans set\n plan_name = N'Maintenance Plan 1',", sent);
                Assert.Contains("sp_delete_job @job_id = 'b7e2d4c6-1a3f-4e59-8c70-2d1e0f9a8b02'", sent);
                Assert.Contains("xp_slssqlmaint", sent);

                // The old plan renamed and disabled, a new package plan in its place.
                mark = standIn.Log().Length;
                plan = (CoreMaintenancePlan)server.CreateFromTemplate(new Template { DeploymentType = DeploymentType.RenameAndDisableOldDeployNew });
                sent = standIn.Log().Substring(mark);
                Assert.Contains("plan_name = N'Maintenance Plan 1 (Disabled)',", sent);
                // Disabled is a pattern: the old job is renamed to any name and saved with
                // @enabled = 0.
                Assert.Matches(Disabled, sent);
                Assert.Contains("package store: put 'Maintenance Plan 1'", sent);
                Assert.Equal(new[] { "LiteSpeed Backup Database(s)", "LiteSpeed Backup TransactionLog(s)" },
                    plan.AllowedItems.Select(s => ((CoreMaintenanceSubplan)s).Name));
                var full = (CoreMaintenanceSubplan)plan.AllowedItems[0];
                var backup = (LiteSpeedBackupTask)full.AllowedItems.Single();
                // BackupLocation plus the server subdirectory gives the automatic folder
                // D:\Backup\%SERVER%. The instance subdirectory is off.
                Assert.Equal(DestinationCreationType.Auto, backup.DestinationCreationType);
                Assert.Equal(@"D:\Backup\%SERVER%", backup.DestinationAutoFolderPath);
                Assert.Equal("DBA Team", full.NotifyEmail.Operator);
                // The template's OnFailure notification and its operator carry over to the
                // subplan.
                Assert.Equal(CompletionAction.OnFailure, full.NotifyEmail.Action);
                // Adaptive compression needs an Enterprise licence; the engine has none.
                Assert.Equal(AdaptiveCompression.Off, backup.AdaptiveCompression);

                // Fast compression: the differential task keeps the template's notification, and
                // without a licence it does not validate.
                plan = (CoreMaintenancePlan)server.CreateFromTemplate(new Template
                    { DeploymentType = DeploymentType.RenameAndDisableOldDeployNew, BackupType = PolicyBackupType.FastCompression });
                var smartDiff = (SmartDiffTask)((CoreMaintenanceSubplan)plan.AllowedItems[0]).AllowedItems.Single();
                Assert.Equal(NotificationOption.FailureOnly, smartDiff.Notification);
                Assert.Equal("DBA Team", smartDiff.AgentOperator);
                Assert.Equal(DestinationCreationType.Manual, smartDiff.DestinationCreationType);
                Assert.False(smartDiff.ValidLicense);
                Assert.False(smartDiff.Validate);

                // Disable: the old plan saved again, nothing new written.
                mark = standIn.Log().Length;
                plan = (CoreMaintenancePlan)server.CreateFromTemplate(new Template { DeploymentType = DeploymentType.Disable });
                sent = standIn.Log().Substring(mark);
                Assert.Contains("update msdb.dbo.sysdbmaintplans set\n plan_name = N'Maintenance Plan 1',", sent);
                Assert.Matches(Disabled, sent);
                Assert.DoesNotContain("package store: put", sent);
                // Disable returns a plan with no subplans.
                Assert.Empty(plan.AllowedItems);

                // RemoveOnly: the old plan removed.
                mark = standIn.Log().Length;
                server.CreateFromTemplate(new Template { DeploymentType = DeploymentType.RemoveOnly });
                // RemoveOnly deletes the legacy plan by its id.
                Assert.Contains("exec msdb.dbo.sp_delete_maintenance_plan @plan_id = N'9B3F7D22-4E18-4A6C-B0F5-1C2D3E4F5002'", standIn.Log().Substring(mark));
            }
        }

        /// <summary>
        /// The caller's backup template and its deployment, all parts in one object; "Maintenance
        /// Plan 1" is the plan of that name on the server.
        /// </summary>
        private sealed class Template : IDeployment, IBackupTemplate, ITLogScheduleOptions, IDatabaseSelection, IBackupDestination,
            IEncryption, IBackupExpire, IAdvancedOptions, INotification, IFastCompressionOptions, ISchedule
        {
            /// <summary>
            /// Every section property returns this, so one object answers all parts of the
            /// template.
            /// </summary>
            public IBackupTemplate BackupTemplate => this;
            public DeploymentType DeploymentType { get; set; }
            /// <summary>
            /// No custom list is needed, since the selection is all user databases.
            /// </summary>
            public ICollection CustomDatabaseList => null;
            public StringCollection BackupLocation { get; } = new StringCollection { @"D:\Backup" };
            public string NotificationOperator => "DBA Team";

            public IBackupDestination BackupDestination => this;
            public IEncryption Encryption => this;
            public IBackupExpire BackupExpire => this;
            public IAdvancedOptions AdvancedOptions => this;
            public INotification Notification => this;
            public VerificationOption VerificationType => VerificationOption.Last;
            public LoggingType LoggingType => LoggingType.VerboseOnFailure;
            public AdaptiveCompression AdaptiveCompression => AdaptiveCompression.WithBetterCompression;
            public int CleanUpDays => 14;
            public bool IsOptimizeOLR => false;
            public bool IsDoubleClickRestore => false;
            public bool IsDCRStubloaderOnly => false;
            public bool PerformChecksum => true;
            public bool ContinueOnError => false;
            public bool CopyOnly => false;

            public string TemplateName => "Maintenance Plan 1";
            public PolicyBackupType BackupType { get; set; }
            public IDatabaseSelection DatabaseSelection => this;
            public ISchedule Schedule => this;
            public IFastCompressionOptions FastCompressionOptions => this;
            public ITLogScheduleOptions TLogScheduleOptions => this;
            public bool AllowTLogSchedule => true;

            public DatabaseSelectionType SelectionType => DatabaseSelectionType.AllUserDatabases;
            /// <summary>
            /// Zero is no exclusion.
            /// </summary>
            public ExcludeMode ExcludeMode => 0;
            public StringCollection Expressions { get; } = new StringCollection();

            public string BackupFileNameFormat => "%D_%T_%z.bak";
            public bool CreateSubdirectoryForDatabase => true;
            public bool CreateSubdirectoryForServer => true;
            public bool CreateSubdirectoryForInstance => false;

            public bool UseEncryption => false;
            public EncryptionLevelType EncryptionLevel => EncryptionLevelType.BitsAES_256;
            public string EncryptionPassword => string.Empty;

            public BackupExpireType ExpireType => BackupExpireType.None;
            public int ExpireAfterDays => 0;
            public DateTime ExpireOnDate => DateTime.MinValue;

            public int Throttle => -1;
            public PriorityType Priority => PriorityType.none;
            public int BufferCount => -1;
            public int Affinity => -1;
            public int Threads => -1;
            public long MaxTransferSize => -1;
            public int Compression => -1;
            public int RetryAttempts => 2;
            public int RetryInterval => 10;

            public NotificationOption NotificationType => global::Quest.MaintenancePlan.Interfaces.BackupTemplate.NotificationType.OnFailure;

            public DayOfWeek[] ExcludeDays => new[] { DayOfWeek.Sunday };
            public SmartDiffBackupSet FastCompressionType => SmartDiffBackupSet.SeparateBackup;
            public SmartDiffSizeMode SizeMode => SmartDiffSizeMode.SkipOnChangeSmallerThreshold;
            public bool VerifyBackupExists => false;
            public string AlternateBackupFolder => string.Empty;
            public bool EnableBackupEscalation => true;
            public int TimeIntervalDays => 7;
            public int DataChangeThreshold => 35;

            public bool Enabled => true;
            public FreqTypes FrequencyType => FreqTypes.Daily;
            public int FrequencyInterval => 1;
            public FreqSubDayTypes FrequencySubDayType => FreqSubDayTypes.At;
            public int FrequencySubDayInterval => 0;
            public int FrequencyRelativeInterval => 0;
            public int FrequencyRecurrenceFactor => 0;
            public DateTime ActiveStartDate => new DateTime(2024, 1, 1);
            public DateTime ActiveEndDate => ScheduleUtil.ActiveEndLastDate;
            public DateTime ActiveStartTimeOfDay => new DateTime(2024, 1, 1, 1, 30, 0);
            public DateTime ActiveEndTimeOfDay => new DateTime(2024, 1, 1, 23, 59, 59);
        }
    }
}

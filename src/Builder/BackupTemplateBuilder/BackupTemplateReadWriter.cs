/*
 * Turns a backup-template deployment into maintenance plan contents on the plan's server. Read
 * looks up any existing plan with the template's name and its "(Disabled)" counterpart, then
 * applies the deployment type: disable, remove, redeploy, or rename-and-disable. For the building
 * cases it clears the target plan and fills it with a full-backup subplan and, when enabled, a
 * transaction-log subplan. The static Set* helpers copy template options onto the task and
 * schedule objects. GetLiteSpeedValue fills unset advanced values from server defaults on older
 * task versions. Only reading is supported; the write-side members throw NotSupportedException.
 */
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.BackupTemplate;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Loggining;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.Utils.Objects;
using System.Collections;
using System.Collections.Generic;

namespace Quest.MaintenancePlan.PL.Builder.BackupTemplateBuilder
{
    /// <summary>
    /// Read-writer wrapped around a single IDeployment; BuilderManager creates one for each
    /// template write, and only its Read does any work.
    /// </summary>
    internal class BackupTemplateReadWriter : IReadWriter
    {
        #region Implementation of IReader

        public BackupTemplateReadWriter(IDeployment deployment)
        {
            Deployment = deployment;
        }

        /// <summary>
        /// Null is accepted; Read then does nothing and returns an empty string.
        /// </summary>
        public IDeployment Deployment { get; private set; }

        public void ReadSubplanDetail(CoreMaintenanceSubplan subplan)
        {
            // Subplan detail is not read from a template, so any call here fails.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Linear, case-sensitive ordinal match on Name. Returns the first plan whose name equals
        /// name, or null when none does; the callers treat null as "no such plan".
        /// </summary>
        static IPlan GetExsistPlan(IEnumerable<IPlan> planList, string name)
        {
            foreach (IPlan plan in planList)
            {
                LogManager.Log.DebugFormat("foreach: \"{0}\"", plan.Name);

                 if(plan.Name.Equals(name))
                {
                    return plan;
                }
            }
           
            return null;
        }

        /// <summary>
        /// Does nothing for null, so Read can pass lookup results straight through whether or not a
        /// plan was found.
        /// </summary>
        static void Remove(IMPServer server, IPlan current)
        {
            if (! ReferenceEquals(current, null))
            {
                LogManager.Log.DebugFormat("Remove \"{0}\"", current.Name);

                server.RemovePlan(current);
            }
        }

        /// <summary>
        /// Opens the stored plan, disables all of its subplans so nothing in it runs, optionally
        /// renames it, and saves it back. Nothing happens when current is null or does not open as
        /// a CoreMaintenancePlan.
        /// </summary>
        static void RenameAndDisableOld(CoreServer server, IPlan current, string disablePlanName)
        {
           
           if (! ReferenceEquals(current, null))
            {
                LogManager.Log.DebugFormat("Try open \"{0}\"", current.Name);

                CoreMaintenancePlan old = server.Open(current) as CoreMaintenancePlan;

                if(!ReferenceEquals(old, null))
                {
                    LogManager.Log.DebugFormat("Open \"{0}\"", current.Name);

                    foreach (CoreMaintenanceSubplan subplan in old.AllowedItems)
                    {
                        subplan.Enabled = false;
                    }


                    // An empty name, as passed in the Disable case, keeps the original name, so
                    // the plan is only disabled in place.
                    if (!string.IsNullOrEmpty(disablePlanName))
                    {
                        LogManager.Log.DebugFormat("Rename \"{0}\" to \"{1}\"", old.Name, disablePlanName);

                       old.Name = disablePlanName;
                    }

                    LogManager.Log.DebugFormat("Save \"{0}\"", old.Name);

                    old.Save(! old.CreateOldStyle);
                }

              
            }
        }

        /// <summary>
        /// Always returns an empty string; its effect lies in the changes made on the server and on
        /// maintenancePlan. Disable and RemoveOnly end by throwing BuilderException(Ignore) instead
        /// of returning, so nothing is built for them.
        /// </summary>
        public string Read(CoreMaintenancePlan maintenancePlan)
        {
           
            if (!ReferenceEquals(Deployment, null))
            {
                IBackupTemplate template = Deployment.BackupTemplate;

                // Copy of the custom database list, used only when the selection type is ListBox;
                // it stays empty when no list is supplied.
                ArrayList objects = new ArrayList();

                if (! ReferenceEquals(Deployment.CustomDatabaseList, null))
                {
                    objects.AddRange(Deployment.CustomDatabaseList);
                }

              

                string name = template.TemplateName;

                LogManager.Log.DebugFormat( "Make \"{0}\"", name);

                // Assumes the plan's parent is a CoreServer; the cast throws otherwise.
                CoreServer server = (CoreServer)maintenancePlan.Parent;
                IPlan[] plans = server.MaintenancePlans;

                IPlan current = GetExsistPlan(plans, name);

                // Name of the parked copy left by an earlier rename-and-disable deployment,
                // derived from the template name.
                string disablePlanName = ScriptConsts.Format("{0} (Disabled)", name);
                IPlan disabled = GetExsistPlan(plans, disablePlanName);


                // DeploymentType values without a case here skip straight to building the new
                // plan.
                switch (Deployment.DeploymentType)
                {
                    case DeploymentType.Disable:
                    {
                        LogManager.Log.Debug("DeploymentType.Disable");

                            RenameAndDisableOld(server, current, string.Empty);

                        throw new BuilderException(BuilderResult.Ignore);
                    }

                    case DeploymentType.RemoveOnly:
                    {
                        LogManager.Log.Debug("DeploymentType.Remove");

                        // The disabled copy is removed first, then the current plan; each removal
                        // is a no-op if that plan was not found.
                        Remove(server, disabled);
                        Remove(server, current);

                        throw new BuilderException(BuilderResult.Ignore);
                    }
                   
                    case DeploymentType.ReDeploy:
                    {
                        LogManager.Log.Debug("DeploymentType.ReDeploy");

                        // Only the disabled copy is removed; the live plan is loaded into
                        // maintenancePlan and then cleared and rebuilt below.
                        Remove(server, disabled);

                        maintenancePlan.Open(current);
                        break;
                    }

                    case DeploymentType.RenameAndDisableOldDeployNew:
                    {
                        LogManager.Log.Debug("DeploymentType.RenameAndDisableOldDeployNew");

                        // The previous disabled copy is removed first so that renaming current
                        // below does not leave two plans with the same disabled name.
                        Remove(server, disabled);

                        RenameAndDisableOld(server, current, disablePlanName);
                        break;
                    }
                }

                // Whatever was opened or already present is cleared, so the plan is rebuilt from
                // the template alone.
                maintenancePlan.Clear();
                maintenancePlan.Name = name;
               
                CoreMaintenanceSubplan plan = maintenancePlan. MakeNew<CoreMaintenanceSubplan>();
               
                if (template.BackupType == PolicyBackupType.LiteSpeed)
                {
                    plan.Name = "LiteSpeed Backup Database(s)";
                }
                else
                {
                    plan.Name = "Fast Compression Database(s)";
                }

                // Task type follows the backup type: LiteSpeed gives a LiteSpeedBackupTask, any
                // other value gives a SmartDiffTask.
                ElementNamed task = plan.MakeNew(template.BackupType == PolicyBackupType.LiteSpeed 
                                                        ? typeof(LiteSpeedBackupTask)
                                                        : typeof(SmartDiffTask));
                // The cast is applied to both task types, so it relies on SmartDiffTask being a
                // LiteSpeedBackupTask; the shared options are then set through this base view.
                LiteSpeedBackupTask spTask = (LiteSpeedBackupTask)task;
                spTask.PlanBackupType = PlanBackupType.Full;

                SetBackupTaskProperty(spTask, objects, template.DatabaseSelection, template, Deployment.BackupLocation);

                // This exact type test matches the one inside SetBackupTaskProperty and selects
                // the type-specific extra settings.
                if (task.GetType() == typeof (SmartDiffTask))
                {
                    SetSmartDiffTaskExtendProperty((SmartDiffTask)task, template, Deployment.NotificationOperator);
                }
                else
                {
                    SetBackupTaskExtendProperty((LiteSpeedBackupTask)task, template, Deployment.NotificationOperator);
                }

                SetScheduleProperty(plan.Schedule, template.Schedule);

                // Second subplan for transaction-log backups; it always uses a LiteSpeed task,
                // whatever the main backup type is.
                if (template.TLogScheduleOptions.AllowTLogSchedule)
                {
                    plan = maintenancePlan.MakeNew<CoreMaintenanceSubplan>();
                    plan.Name = "LiteSpeed Backup TransactionLog(s)";

                    LiteSpeedBackupTask lsTask = plan.MakeNew<LiteSpeedBackupTask>();
                    lsTask.PlanBackupType = PlanBackupType.Log;

                    // TLogScheduleOptions supplies the backup options here, so cleanup days,
                    // encryption and the file name format come from the log settings. The database
                    // selection and backup locations are shared with the full backup.
                    SetBackupTaskProperty(lsTask, objects, template.DatabaseSelection, template.TLogScheduleOptions, Deployment.BackupLocation);

                    SetScheduleProperty(plan.Schedule, template.TLogScheduleOptions.Schedule);

                    // Notification and verification still come from the main template, not from
                    // the log options.
                    SetBackupTaskExtendProperty(lsTask, template, Deployment.NotificationOperator);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Notification is configured on the task's parent subplan, hence the cast to
        /// CoreMaintenanceSubplan. It only takes effect when an operator is named and the
        /// notification type is not None.
        /// </summary>
        static void SetBackupTaskExtendProperty(LiteSpeedBackupTask backupTask, IBackupOptions backupOptions, string @operator)
        {
            INotification notification = backupOptions.Notification;

            if (!string.IsNullOrEmpty(@operator) && notification.NotificationType != NotificationType.None)
            {
                CoreMaintenanceSubplan subplan = (CoreMaintenanceSubplan)backupTask.Parent;

                // Notification types other than the two handled leave Action as it was, though the
                // operator is still set.
                switch (notification.NotificationType)
                {
                    case NotificationType.OnFailure:
                    {
                        subplan.NotifyEmail.Action = PL.Enumerations.CompletionAction.OnFailure;
                        break;
                    }
                    case NotificationType.Always:
                    {
                        subplan.NotifyEmail.Action = PL.Enumerations.CompletionAction.Always;
                        break;
                    }
                }

                subplan.NotifyEmail.Operator = @operator;
            }

            // Any verification option except None turns on integrity verification.
            backupTask.VerifyIntegrity = !(backupOptions.VerificationType == VerificationOption.None);
        }

        /// <summary>
        /// Maps fast-compression options onto a SmartDiffTask. Verification is carried by
        /// Verification rather than VerifyIntegrity, excluded days become a bit mask, and retention
        /// is split into full/differential and log parts.
        /// </summary>
        private static void SetSmartDiffTaskExtendProperty(SmartDiffTask smartDiffTask, IBackupTemplate backupTemplate, string @operator)
        {
            smartDiffTask.VerifyIntegrity = false;

            smartDiffTask.Verification = backupTemplate.VerificationType;

            IFastCompressionOptions fastCompressionOptions = backupTemplate.FastCompressionOptions;

            DaysOfWeek daysOfWeek = 0;

            foreach (System.DayOfWeek dayOfWeek in fastCompressionOptions.ExcludeDays)
            {
                // Each System.DayOfWeek value n sets bit 1 << n: Sunday (0) gives 1 and Saturday
                // (6) gives 64, so excluding both yields 65.
                daysOfWeek = daysOfWeek | (DaysOfWeek)(1 << (int)dayOfWeek);
            }

            smartDiffTask.ExcludeDaysOfWeek = daysOfWeek;

            smartDiffTask.BackupSet = fastCompressionOptions.FastCompressionType;

            // Page-change checking is on only for the SkipOnChangeSmallerThreshold size mode.
            smartDiffTask.IsDatabasePagesChanged = fastCompressionOptions.SizeMode == SmartDiffSizeMode.SkipOnChangeSmallerThreshold;

            smartDiffTask.VerifyExistsPrior = fastCompressionOptions.VerifyBackupExists;
            
            // Alternate folder settings are written only when prior-backup verification is on;
            // CheckAlternateFolder then follows whether a folder was given.
            if (smartDiffTask.VerifyExistsPrior)
            {
                string alternateFolder = fastCompressionOptions.AlternateBackupFolder;

                smartDiffTask.CheckAlternateFolder = !string.IsNullOrEmpty(alternateFolder);

                smartDiffTask.AlternateFolder = alternateFolder;
            }

            smartDiffTask.BackupEscalation = fastCompressionOptions.EnableBackupEscalation;

            // The full-backup interval is always expressed in days.
            smartDiffTask.FullBackupUnitType = PL.Enumerations.TypeTimeUnit.Day;

            smartDiffTask.FullBackupUnits = fastCompressionOptions.TimeIntervalDays;

            smartDiffTask.PercentChanged = fastCompressionOptions.DataChangeThreshold;

            // Example: CleanUpDays 7 with log CleanUpDays 0 turns cleanup on, sets
            // full/differential retention to 7 days and leaves log retention off. Zero or negative
            // days count as no retention.
            bool isBackup = backupTemplate.CleanUpDays > 0;
            bool isTLog = backupTemplate.TLogScheduleOptions.CleanUpDays > 0;

            smartDiffTask.UseBackupCleanup = isBackup || isTLog;

            smartDiffTask.UseFullDiffBackupRetention = isBackup;

            if (isBackup)
            {
                smartDiffTask.FullDiffBackupRetention = backupTemplate.CleanUpDays;
            }

            smartDiffTask.UseLogBackupRetention = isTLog;

            if (isTLog)
            {
                smartDiffTask.LogBackupRetention = backupTemplate.TLogScheduleOptions.CleanUpDays;
            }

            INotification notification = backupTemplate.Notification;

            // Same rule as for LiteSpeed tasks, but here the notification is stored on the task
            // itself instead of on the parent subplan.
            if (!string.IsNullOrEmpty(@operator) && notification.NotificationType != NotificationType.None)
            {
                smartDiffTask.Notification = notification.NotificationType;
                
                smartDiffTask.AgentOperator = @operator;
            }

            smartDiffTask.FullDiffBackupRetention = backupTemplate.CleanUpDays;
        }

        /// <summary>
        /// Copies the options shared by LiteSpeed and SmartDiff tasks: performance and reliability
        /// flags, database selection, destination, cleanup, encryption, expiration and advanced
        /// tuning. Several settings depend on the task's version through GreaterThanEquals.
        /// </summary>
        static void SetBackupTaskProperty(LiteSpeedBackupTask backupTask, ArrayList selectedDatabase,
                                          IDatabaseSelection databaseSelection, IBackupOptions backupOptions, System.Collections.Specialized.StringCollection backupLocation)
        {
            backupTask.OptimizeOLRSpeed = backupOptions.IsOptimizeOLR;

            backupTask.DblClick = backupOptions.IsDoubleClickRestore;

            if (backupTask.GreaterThanEquals(ScriptConsts.Version700))
            {
                backupTask.DblClickStubloaderOnly = backupOptions.IsDCRStubloaderOnly;
            }

            // The checksum and continue-on-error flags are OR-ed onto the existing reliability
            // value, so flags already set are kept and never cleared here.
            backupTask.Reliability = backupTask.Reliability |
                                     (backupOptions.PerformChecksum ? Reliability.performs_checksum : Reliability.none) |
                                     (backupOptions.ContinueOnError ? Reliability.continues_on_error : Reliability.none);

            backupTask.BackupCopyOnly = backupOptions.CopyOnly;
           
            backupTask.Logging = backupOptions.LoggingType;

            backupTask.DatabaseSelectionType = databaseSelection.SelectionType;
            backupTask.Exclude = databaseSelection.ExcludeMode;

            // Only the list matching the selection type is filled; expressions are appended to
            // IncludeMask or IncludeRegex rather than replacing earlier entries.
            switch (backupTask.DatabaseSelectionType)
            {
                case DatabaseSelectionType.ListBox:
                {
                    backupTask.SelectedDatabases = selectedDatabase;
                    break;
                }
                case DatabaseSelectionType.Mask:
                {
                    backupTask.IncludeMask.AddRange(databaseSelection.Expressions);
                    break;
                }
                case DatabaseSelectionType.RegularExpression:
                {
                    backupTask.IncludeRegex.AddRange(databaseSelection.Expressions);
                    break;
                }
            }

            // False only for an exact SmartDiffTask.
            bool isLite = backupTask.GetType() != typeof(SmartDiffTask);

            IBackupDestination backupDestination = backupOptions.BackupDestination;

            // Manual entry is used for more than one location or for any SmartDiff task; a single
            // location on a LiteSpeed task uses the automatic folder path. Example: one location
            // with a LiteSpeed task gives BackupLocation, and two locations give ManualEntry.
            backupTask.DestinationCreationType = (backupLocation.Count > 1) || !isLite
                                                     ? PL.Attributes.DestinationCreationType.ManualEntry
                                                     : PL.Attributes.DestinationCreationType.BackupLocation;

            string fileNameFormat = backupDestination.BackupFileNameFormat;

            backupTask.CreateSubFolder = backupDestination.CreateSubdirectoryForDatabase;

            if (backupTask.DestinationCreationType == PL.Attributes.DestinationCreationType.BackupLocation)
            {
                backupTask.BackupFileTemplate = fileNameFormat;

                // This branch reads the first location, so backupLocation must hold at least one
                // entry.
                string autoFolderPath = backupLocation[0];

                // Server and instance subfolders are appended only for tasks at or above the
                // Version650 level, with the server segment placed before the instance segment
                // when both are set.
                if(backupTask.GreaterThanEquals(ScriptConsts.Version650))
                {
                    if (backupDestination.CreateSubdirectoryForServer)
                    {
                        autoFolderPath = ScriptConsts.IncludeTrailingPathDelimiter(autoFolderPath) + "%SERVER%";
                    }

                    if (backupDestination.CreateSubdirectoryForInstance)
                    {
                        autoFolderPath = ScriptConsts.IncludeTrailingPathDelimiter(autoFolderPath) + "%INSTANCE%";
                    }
                }

                backupTask.DestinationAutoFolderPath = autoFolderPath;
            }
            else
            {
                // Manual entry turns each location into a disk backup device, using the same
                // subfolder rules as the automatic path.
                ArrayList locations = new ArrayList();

                foreach (string loc in backupLocation)
                {
                    string location = loc;
                    
                    if (backupTask.GreaterThanEquals(ScriptConsts.Version650))
                    {
                        if (backupDestination.CreateSubdirectoryForServer)
                        {
                            location = ScriptConsts.IncludeTrailingPathDelimiter(location) + "%SERVER%";
                        }

                        if (backupDestination.CreateSubdirectoryForInstance)
                        {
                            location = ScriptConsts.IncludeTrailingPathDelimiter(location) + "%INSTANCE%";
                        }
                    }

                    // LiteSpeed tasks get the file name format appended to every location;
                    // SmartDiff destinations stay plain folders.
                    if (isLite)
                    {
                        location = ScriptConsts.IncludeTrailingPathDelimiter(location) + fileNameFormat;
                    }

                    locations.Add(new ReadWriteBackupDevice(location, location, LiteSpeedBackupDeviceType.Disk));
                }

                backupTask.DestinationBackupList = locations;
            }

            // Cleanup of older backups is enabled only for a positive day count, and that count is
            // measured in days.
            backupTask.EnabledOlderThan = backupOptions.CleanUpDays > 0;

            if (backupTask.EnabledOlderThan)
            {
                backupTask.OlderThanTimeUnits = backupOptions.CleanUpDays;
                backupTask.OlderThanTimeUnitType = PL.Enumerations.TypeTimeUnit.Day;
            }

            IEncryption encryption = backupOptions.Encryption;

            backupTask.SecureBackup = encryption.UseEncryption;
            backupTask.EncryptionLevel = encryption.EncryptionLevel;
            backupTask.Password = encryption.EncryptionPassword;
            
            IBackupExpire backupExpire = backupOptions.BackupExpire;

            // Any expire type except None enables expiration. InDays is true only for
            // DaysSpecific, and both the date and the day count are copied whichever one applies.
            backupTask.UseExpiration = !(backupExpire.ExpireType == BackupExpireType.None);

            if (backupTask.UseExpiration)
            {
                backupTask.InDays = backupExpire.ExpireType == BackupExpireType.DaysSpecific;
                backupTask.ExpireDate = backupExpire.ExpireOnDate;
                backupTask.RetainDays = backupExpire.ExpireAfterDays;
            }

            IAdvancedOptions advancedOptions = backupOptions.AdvancedOptions;

            // Server-wide LiteSpeed defaults fill in advanced values the template leaves unset on
            // older tasks; see GetLiteSpeedValue.
            LiteSpeedDefaults defaults = backupTask.TaskConnection.ServerInfo.LiteSpeedDefaults;

            bool onlyCurrent = backupTask.GreaterThanEquals(ScriptConsts.Version610);

            // -1, or PriorityType.none for priority, is passed as the sentinel that marks an unset
            // value for each property.
            backupTask.Throttle = GetLiteSpeedValue(onlyCurrent, -1, advancedOptions.Throttle, defaults.Throttle);
            backupTask.Priority = GetLiteSpeedValue(onlyCurrent, PriorityType.none, advancedOptions.Priority, defaults.Priority);
            backupTask.BufferCount = GetLiteSpeedValue(onlyCurrent, -1, advancedOptions.BufferCount, defaults.BufferCount);
            backupTask.Affinity = GetLiteSpeedValue(onlyCurrent, -1, advancedOptions.Affinity, defaults.Affinity);
            backupTask.BackupThreads = GetLiteSpeedValue(onlyCurrent, -1, advancedOptions.Threads, defaults.BackupThreads);
            backupTask.MaxTransferSize = GetLiteSpeedValue(onlyCurrent, -1L, advancedOptions.MaxTransferSize, defaults.MaxTransferSize);
            backupTask.CompressionLevel = GetLiteSpeedValue(onlyCurrent, -1, advancedOptions.Compression, defaults.CompressionLevel);
            // Retry settings are copied as they are, with no fallback to defaults.
            backupTask.DiskRetryCount = advancedOptions.RetryAttempts;
            backupTask.DiskRetryWait = advancedOptions.RetryInterval;

            // Adaptive compression is kept only at or above Version650 with an Enterprise license;
            // otherwise it is forced Off.
            if (backupTask.GreaterThanEquals(ScriptConsts.Version650) &&
                backupTask.TaskConnection.ServerInfo.LiteSpeedDescription.License == LiteSpeedLicense.Enterprise)
            {
                backupTask.AdaptiveCompression = backupOptions.AdaptiveCompression;
            }
            else
            {
                backupTask.AdaptiveCompression = AdaptiveCompression.Off;
            }
        }

        /// <summary>
        /// Returns defValue only when the task is below the Version610 level (onlyCurrent false)
        /// and curValue equals the unset sentinel check; otherwise returns curValue. Example: a
        /// Throttle of -1 on an older task yields the server default, while on a newer task it
        /// stays -1.
        /// </summary>
        private static T GetLiteSpeedValue<T>(bool onlyCurrent, T check, T curValue, T defValue)
        {
            if (!onlyCurrent && curValue.Equals(check))
            {
                return defValue;
            }

            return curValue;
        }

        /// <summary>
        /// Copies schedule fields one to one; the relative interval needs a cast to
        /// FreqRelativeIntervals.
        /// </summary>
        private static void SetScheduleProperty( CoreSchedule schedule, ISchedule backupSchedule)
        {
            schedule.FrequencyTypes = backupSchedule.FrequencyType;
            schedule.FrequencySubDayTypes = backupSchedule.FrequencySubDayType;
            schedule.FrequencyRelativeIntervals = (FreqRelativeIntervals)backupSchedule.FrequencyRelativeInterval;
            schedule.FrequencyRecurrenceFactor = backupSchedule.FrequencyRecurrenceFactor;
            schedule.FrequencyInterval = backupSchedule.FrequencyInterval;
            schedule.FrequencySubDayInterval = backupSchedule.FrequencySubDayInterval;
            schedule.ActiveStartDate = backupSchedule.ActiveStartDate;
            schedule.ActiveEndDate = backupSchedule.ActiveEndDate;
            System.DateTime startTime = backupSchedule.ActiveStartTimeOfDay;
            // Only hour, minute and second are kept: a start of 14:30:15.500 on any date becomes
            // 14:30:15, and the date part is dropped.
            schedule.ActiveStartTimeOfDay = new System.TimeSpan(startTime.Hour, startTime.Minute, startTime.Second);
            System.DateTime endTime = backupSchedule.ActiveEndTimeOfDay;
            schedule.ActiveEndTimeOfDay = new System.TimeSpan(endTime.Hour, endTime.Minute, endTime.Second);
            schedule.IsEnabled = backupSchedule.Enabled;
        }

        #endregion Implementation of IReadWriter

        #region Implementation of IWriter

        public void Write(CoreMaintenancePlan maintenancePlan, string data)
        {
            // Writing a template back is not supported; this read-writer only feeds the build.
            throw new System.NotSupportedException();
        }

        #endregion
    }
}

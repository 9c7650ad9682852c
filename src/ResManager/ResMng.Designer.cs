namespace Quest.MaintenancePlan.PL.ResManager
{
    using System.Reflection;

    internal sealed class ResMng
    {
        internal const string SmartDiffTaskDesc = "SmartDiffTaskDesc";
        internal const string BackupTaskDesc = "BackupTaskDesc";
        internal const string LiteSpeedBackupTaskDesc = "LiteSpeedBackupTaskDecs";
        internal const string CheckIntegrityTaskDesc = "CheckIntegrityTaskDesc";
        internal const string DefragmentIndexTaskDesc = "DefragmentIndexTaskDesc";
        internal const string ExecuteAgentJobTaskDesc = "ExecuteAgentJobTaskDesc";
        internal const string FileCleanupTaskDesc = "FileCleanupTaskDesc";
        internal const string HistoryCleanupTaskDesc = "HistoryCleanupTaskDesc";
        internal const string NotifyOperatorTaskDesc = "NotifyOperatorTaskDesc";
        internal const string ReindexTaskDesc = "ReindexTaskDesc";
        internal const string ShrinkTaskDesc = "ShrinkTaskDesc";
        internal const string TSQLExecuteTaskDesc = "TSQLExecuteTaskDesc";
        internal const string UpdateStatisticsTaskDesc = "UpdateStatisticsTaskDesc";
        internal const string IncludeIndexesDesc = "IncludeIndexesDesc";
        internal const string CompactLargeObjectsDesc = "CompactLargeObjectsDesc";
        internal const string JobnameDesc = "JobnameDesc";
        internal const string BackupDesc = "BackupDesc";
        internal const string MaintenancePlanDesc = "MaintenancePlanDesc";
        internal const string SubplanDesc = "SubplanDesc";
        internal const string ScheduleDesc = "ScheduleDesc";
        internal const string ConnectionDesc = "ConnectionDesc";
        internal const string ConnectionListDesc = "ConnectionListDesc";
        internal const string rmLiteSpeedActivity = "rmLiteSpeedActivity";
        internal const string rmLiteSpeedCentalActivity = "rmLiteSpeedCentalActivity";
        internal const string rmPurgeInfoDeleted = "rmPurgeInfoDeleted";
        internal const string rmRemoveLogshipping = "rmRemoveLogshipping";
        internal const string rmRemoveStatus = "rmRemoveStatus";
        internal const string JobDesc = "JobDesc";
        internal const string OperatorDesc = "OperatorDesc";
        internal const string KeepIndexOnlineWhileReindexingDesc = "KeepIndexOnlineWhileReindexingDesc";
        internal const string SortResultsInTempdbDesc = "SortResultsInTempdbDesc";
        internal const string OfFreeSpaceDesc = "OfFreeSpaceDesc";
        internal const string OriginalAmountOfFreeSpaceDesc = "OriginalAmountOfFreeSpaceDesc";
        internal const string LimitMBDesc = "LimitMBDesc";
        internal const string SampleByDesc = "SampleByDesc";
        internal const string ScanTypeDesc = "ScanTypeDesc";
        internal const string UpdateDesc = "UpdateDesc";
        internal const string FreeSpaceDesc = "FreeSpaceDesc";
        internal const string DatabasesDesc = "DatabasesDesc";
        internal const string ObjectDesc = "ObjectDesc";
        internal const string ExcludeDesc = "ExcludeDesc";
        internal const string SelectionDesc = "SelectionDesc";
        internal const string TypeDesc = "TypeDesc";
        internal const string DestinationDiskDesc = "DestinationDiskDesc";
        internal const string DestinationDiviceDesc = "DestinationDiviceDesc";
        internal const string shrinkReturnToDB = "shrinkReturnToDB";
        internal const string shrinkReturntToSys = "shrinkReturntToSys";
        internal const string BackupTaskImg = "BackupTaskImg";
        internal const string LiteSpeedBackupTaskImg = "LiteSpeedBackupTaskImg";
        internal const string CheckIntegrityTaskImg = "CheckIntegrityTaskImg";
        internal const string DefragmentIndexTaskImg = "DefragmentIndexTaskImg";
        internal const string ExecuteAgentJobTaskImg = "ExecuteAgentJobTaskImg";
        internal const string FileCleanupTaskImg = "FileCleanupTaskImg";
        internal const string HistoryCleanupTaskImg = "HistoryCleanupTaskImg";
        internal const string NotifyOperatorTaskImg = "NotifyOperatorTaskImg";
        internal const string ReindexTaskImg = "ReindexTaskImg";
        internal const string ShrinkTaskImg = "ShrinkTaskImg";
        internal const string TSQLExecuteTaskImg = "TSQLExecuteTaskImg";
        internal const string UpdateStatisticsTaskImg = "UpdateStatisticsTaskImg";
        internal const string SmartDiffTaskImg = "smartImg";
        internal const string BackupTaskIco = "BackupTaskIco";
        internal const string LiteSpeedBackupTaskIco = "LiteSpeedBackupTaskIco";
        internal const string CheckIntegrityTaskIco = "CheckIntegrityTaskIco";
        internal const string DefragmentIndexTaskIco = "DefragmentIndexTaskIco";
        internal const string ExecuteAgentJobTaskIco = "ExecuteAgentJobTaskIco";
        internal const string FileCleanupTaskIco = "FileCleanupTaskIco";
        internal const string HistoryCleanupTaskIco = "HistoryCleanupTaskIco";
        internal const string NotifyOperatorTaskIco = "NotifyOperatorTaskIco";
        internal const string ReindexTaskIco = "ReindexTaskIco";
        internal const string ShrinkTaskIco = "ShrinkTaskIco";
        internal const string TSQLExecuteTaskIco = "TSQLExecuteTaskIco";
        internal const string UpdateStatisticsTaskIco = "UpdateStatisticsTaskIco";
        internal const string SmartDiffTaskIco = "smartIco";
        internal const string Minute = "Minute";
        internal const string Hours = "Hours";
        internal const string Days = "Days";
        internal const string Weeks = "Weeks";
        internal const string Months = "Months";
        internal const string Years = "Years";
        internal const string Rows = "Rows";
        internal const string Percent = "Percent";
        internal const string updateStatFullScan = "updateStatFullScan";
        internal const string updateStatSampleBy = "updateStatSampleBy";
        internal const string csAllExistingStatistics = "csAllExistingStatistics";
        internal const string csColumnStatisticsOnly = "csColumnStatisticsOnly";
        internal const string csIndexStatisticsOnly = "csIndexStatisticsOnly";
        internal const string AlldatabasesShot = "AlldatabasesShot";
        internal const string SystemdatabasesShot = "SystemdatabasesShot";
        internal const string SystemdatabasesLong = "SystemdatabasesLong";
        internal const string AlluserdatabasesShot = "AlluserdatabasesShot";
        internal const string AlluserdatabasesLong = "AlluserdatabasesLong";
        internal const string SpecificdatabasesShot = "SpecificdatabasesShot";
        internal const string SpecificdatabasesLong = "SpecificdatabasesLong";
        internal const string SelectoneormoreShot = "SelectoneormoreShot";
        internal const string MatchingWildcardLong = "MatchingWildcardLong";
        internal const string MatchingWildcardShort = "MatchingWildcardShort";
        internal const string MatchingRegexLong = "MatchingRegexLong";
        internal const string MatchingRegexShort = "MatchingRegexShort";
        internal const string TransactSQL = "TransactSQL";
        internal const string ActiveScripting = "ActiveScripting";
        internal const string CommandLine = "CommandLine";
        internal const string ReplicationSnapshot = "ReplicationSnapshot";
        internal const string ReplicationTransactionLogReader = "ReplicationTransactionLogReader";
        internal const string ReplicationDistribution = "ReplicationDistribution";
        internal const string ReplicationMerge = "ReplicationMerge";
        internal const string ReplicationQueueReader = "ReplicationQueueReader";
        internal const string AnalysisQuery = "AnalysisQuery";
        internal const string AnalysisCommand = "AnalysisCommand";
        internal const string SSISpackageExecution = "SSISpackageExecution";
        internal const string VBScript = "VBScript";
        internal const string JScript = "JScript";
        internal const string Other = "Other";
        internal const string AllExistingStatistics = "AllExistingStatistics";
        internal const string ColumnStaticticsOnly = "ColumnStaticticsOnly";
        internal const string IndexStatisticsOnly = "IndexStatisticsOnly";
        internal const string AllObjects = "AllObjects";
        internal const string SelectOneOrMore = "SelectOneOrMore";
        internal const string SpecificObjects = "SpecificObjects";
        internal const string Table = "Table";
        internal const string View = "View";
        internal const string TablesAndViews = "TablesAndViews";
        internal const string ReportingDesc = "ReportingDesc";
        internal const string ConstraintDesc = "ConstraintDesc";
        internal const string EmailOperatorDesc = "EmailOperatorDesc";
        internal const string PageOperatorDesc = "PageOperatorDesc";
        internal const string NetSendOperatorDesc = "NetSendOperatorDesc";
        internal const string WriteToWinLogDesc = "WriteToWinLogDesc";
        internal const string AutomaticallyDeleteJobDesc = "AutomaticallyDeleteJobDesc";
        internal const string NotSheduledDesc = "NotSheduledDesc";
        internal const string LoggingTypeNone = "LoggingTypeNone";
        internal const string LoggingTypeCrashDump = "LoggingTypeCrashDump";
        internal const string LoggingTypeVerbose = "LoggingTypeVerbose";
        internal const string LoggingTypeVerboseOnFailure = "LoggingTypeVerboseOnFailure";
        internal const string LoggingTypeErrorsOnly = "LoggingTypeErrorsOnly";
        internal const string valueCompletion = "valueCompletion";
        internal const string valueConstraint = "valueConstraint";
        internal const string valueExpression = "valueExpression";
        internal const string valueExpressionAndConstraing = "valueExpressionAndConstraing";
        internal const string valueExpressionOrConstraing = "valueExpressionOrConstraing";
        internal const string valueFailure = "valueFailure";
        internal const string valueFalse = "valueFalse";
        internal const string valueSuccess = "valueSuccess";
        internal const string valueTrue = "valueTrue";
        internal const string csCleanBackupFiles = "csCleanBackupFiles";
        internal const string csCleanReportsFiles = "csCleanReportsFiles";
        internal const string csCleanAnyFiles = "csCleanAnyFiles";
        internal const string csFreqTypesAutoStart = "FreqTypesAutoStart";
        internal const string csFreqTypesOnIdle = "FreqTypesOnIdle";
        internal const string csFreqTypesRecurring = "FreqTypesRecurring";
        internal const string csFreqTypesOneTime = "FreqTypesOneTime";
        internal const string csFreqTypesDaily = "FreqTypesDaily";
        internal const string csFreqTypesMonthly = "FreqTypesMonthly";
        internal const string csFreqTypesWeekly = "FreqTypesWeekly";
        internal const string csFreqRelativeIntervalsFirst = "FreqRelativeIntervalsFirst";
        internal const string csFreqRelativeIntervalsSecond = "FreqRelativeIntervalsSecond";
        internal const string csFreqRelativeIntervalsThird = "FreqRelativeIntervalsThird";
        internal const string csFreqRelativeIntervalsFourth = "FreqRelativeIntervalsFourth";
        internal const string csFreqRelativeIntervalsLast = "FreqRelativeIntervalsLast";
        internal const string csDaysOfWeekMonday = "DaysOfWeekMonday";
        internal const string csDaysOfWeekSaturday = "DaysOfWeekSaturday";
        internal const string csDaysOfWeekSunday = "DaysOfWeekSunday";
        internal const string csDaysOfWeekFriday = "DaysOfWeekFriday";
        internal const string csDaysOfWeekThursday = "DaysOfWeekThursday";
        internal const string csDaysOfWeekTuesday = "DaysOfWeekTuesday";
        internal const string csDaysOfWeekWednesday = "DaysOfWeekWednesday";
        internal const string csDaysOfWeekMon = "DaysOfWeekMon";
        internal const string csDaysOfWeekSat = "DaysOfWeekSat";
        internal const string csDaysOfWeekSun = "DaysOfWeekSun";
        internal const string csDaysOfWeekFri = "DaysOfWeekFri";
        internal const string csDaysOfWeekThu = "DaysOfWeekThu";
        internal const string csDaysOfWeekTue = "DaysOfWeekTue";
        internal const string csDaysOfWeekWed = "DaysOfWeekWed";
        internal const string csDaysOfWeekWeekDays = "DaysOfWeekWeekDays";
        internal const string csDaysOfWeekWeekEnds = "DaysOfWeekWeekEnds";
        internal const string csDaysOfWeekDay = "DaysOfWeekDay";
        internal const string csOneTimeOccursDesc = "OneTimeOccursDesc";
        internal const string csFrequencyOccursDailyDesc = "FrequencyOccursDailyDesc";
        internal const string csFrequencyOccursWeeklyDesc = "FrequencyOccursWeeklyDesc";
        internal const string csFrequencyOccursWeeklyDescOn = "FrequencyOccursWeeklyDescOn";
        internal const string csDailyFrequencyDesc = "DailyFrequencyDesc";
        internal const string csDailyFrequencyDescEvery = "DailyFrequencyDescEvery";
        internal const string csDurationDescAt = "DurationDescAt";
        internal const string csDurationDescEvery = "DurationDescEvery";
        internal const string csFrequencyOccursMonthlyDay = "FrequencyOccursMonthlyDay";
        internal const string csFrequencyOccursMonthlyThe = "FrequencyOccursMonthlyThe";
        internal const string csFreqOccursOfDayListDay = "FreqOccursOfDayListDay";
        internal const string csFreqOccursOfDayListThe = "FreqOccursOfDayListThe";
        internal const string csFreqSubDayTypesListHours = "FreqSubDayTypesListHours";
        internal const string csFreqSubDayTypesListMinutes = "FreqSubDayTypesListMinutes";
        internal const string csFreqOccursOnceListAt = "FreqOccursOnceListAt";
        internal const string csFreqOccursOnceListEery = "FreqOccursOnceListEery";
        internal const string csDurationEndDateList = "DurationEndDateList";
        internal const string csDurationEndDateListNoEndDate = "DurationEndDateListNoEndDate";
        internal const string csacOptimizeSpeed = "acOptimizeSpeed";
        internal const string csacOptimizeSize = "acOptimizeSize";
        internal const string csactCopression = "actCopression";
        internal const string csactAdaptive = "actAdaptive";
        internal const string AgBackupPreferred = "AgBackUpPreferred";
        internal const string AgOnlyBackupThePrimary = "AgOnlyBackupThePrimary";
        internal const string AgBackupAll = "AgBackupAll";
        internal const string AgBackupNone = "AgBackupNone";
        internal const string RetrivingDataDesc = "RetrivingDataDesc";
        internal const string SubplanRunSuccess = "SubplanRunSuccess";
        internal const string SubplanRunFaiure = "SubplanRunFaiure";
        internal const string ExecutingSubplanDesc = "ExecutingSubplanDesc";
        internal const string SavingMPDesc = "SavingMPDesc";
        internal const string ConvertPlanDesc = "ConvertPlanDesc";
        internal const string BackupTypeFullDesc = "BackupTypeFullDesc";
        internal const string BackupTypeTransactionLogDesc = "BackupTypeTransactionLogDesc";
        internal const string BackupTypeDifferentialDesc = "BackupTypeDifferentialDesc";
        internal const string AppendDesc = "AppendDesc";
        internal const string OverwriteDesc = "OverwriteDesc";
        internal const string DatabaseDesc = "DatabaseDesc";
        internal const string FileAndFileGroupDesc = "FileAndFileGroupDesc";
        internal const string LogDesc = "LogDesc";
        internal const string DiskDesc = "DiskDesc";
        internal const string SmartDiskDesc = "SmartDiskDesc";
        internal const string TapeDesc = "TapeDesc";
        internal const string TSMDesc = "TSMDesc";
        internal const string TSMArchiveDesc = "TSMArchiveDesc";
        internal const string CryptLevel112bitRC2 = "CryptLevel112bitRC2";
        internal const string CryptLevel128bitAES = "CryptLevel128bitAES";
        internal const string CryptLevel128bitRC2 = "CryptLevel128bitRC2";
        internal const string CryptLevel128bitRC4 = "CryptLevel128bitRC4";
        internal const string CryptLevel168bit3DES = "CryptLevel168bit3DES";
        internal const string CryptLevel192bitAES = "CryptLevel192bitAES";
        internal const string CryptLevel256bitAES = "CryptLevel256bitAES";
        internal const string CryptLevel40bitRC2 = "CryptLevel40bitRC2";
        internal const string CryptLevel56bitRC2 = "CryptLevel56bitRC2";
        internal const string PriorityAboveNormal = "PriorityAboveNormal";
        internal const string PriorityHigh = "PriorityHigh";
        internal const string PriorityNormal = "PriorityNormal";
        internal const string coUseDefault = "coUseDefault";
        internal const string coCompressBackup = "coCompressBackup";
        internal const string coDoNotCompress = "coDoNotCompress";
        internal const string sdPageChanged = "sdPageChanged";
        internal const string sdSizeChanged = "sdSizeChanged";
        internal const string bsSelfContained = "bsSelfContained";
        internal const string bsSeparateBackup = "bsSeparateBackup";
        internal const string voVerifyAll = "voVerifyAll";
        internal const string voVerifyLastOnly = "voVerifyLastOnly";
        internal const string voVerifyFullLast = "voVerifyFullLast";
        internal const string voDoNotVerify = "voDoNotVerify";
        internal const string noDoNotUse = "noDoNotUse";
        internal const string noNotifyEveryTime = "noNotifyEveryTime";
        internal const string noFailureOnly = "noFailureOnly";
        internal const string ErrorPlanAlreadyExists = "ErrorPlanAlreadyExists";
        internal const string ErrorSubplanAlreadyExists = "ErrorSubplanAlreadyExists";
        internal const string AgentIsNotStartedDesc = "AgentIsNotStartedDesc";
        internal const string SSISIsNotInstalledDesc = "SSISIsNotInstalledDesc";
        internal const string LiteSpeedMustBeInstalledDesc = "LiteSpeedMustBeInstalledDesc";
        internal const string ErrorExecuteDesc = "ErrorExecuteDesc";
        internal const string ErrorNotHaveSubplanDesc = "ErrorNotHaveSubplanDesc";
        internal const string ErrorConnectionAlreadyExists = "ErrorConnectionAlreadyExists";
        internal const string ErrorBadPlanName = "ErrorBadPlanName";
        internal const string ErrorBadSubPlanName = "ErrorBadSubPlanName";
        internal const string YouHaveSSISComponentsDesc = "YouHaveSSISComponentsDesc";
        internal const string OnlyLegacyMaintenancePlansDesc = "OnlyLegacyMaintenancePlansDesc";
        internal const string ErrorLink = "ErrorLink";
        internal const string menuEdit = "menuEdit";
        internal const string menuDelete = "menuDelete";
        internal const string menuDisable = "menuDisable";
        internal const string menuEnable = "menuEnable";
        internal const string menuAddPrecedenceConstraint = "menuAddPrecedenceConstraint";
        internal const string csAlreadyConvertedDesc = "AlreadyConvertedDesc";
        internal const string csOnlyBackupAndCleanupDesc = "OnlyBackupAndCleanupDesc";
        internal const string csItIsImpossibleToConvertDesc = "ItIsImpossibleToConvertDesc";
        internal const string lsProfessional = "lsProfessional";
        internal const string lsClassic = "lsClassic";
        internal const string lsStandard = "lsStandard";
        internal const string lsEnterprise = "lsEnterprise";
        internal const string lsEvaluation = "lsEvaluation";
        internal const string lsNone = "lsNone";
        internal const string dbSimple = "dbSimple";
        internal const string dbDetached = "dbDetached";
        internal const string dbShutdown = "dbShutdown";
        internal const string dbSuspect = "dbSuspect";
        internal const string dbOffline = "dbOffline";
        internal const string dbLoading = "dbLoading";
        internal const string dbRecovering = "dbRecovering";
        internal const string dbNotRecovered = "dbNotRecovered";
        internal const string dbEmergencyMode = "dbEmergencyMode";
        internal const string dbStandBy = "dbStandBy";
        internal const string dbReadonly = "dbReadonly";
        internal const string dbDBOUseOnly = "dbDBOUseOnly";
        internal const string dbPrimaryReplica = "dbPrimaryReplica";
        internal const string dbSecondaryReplica = "dbSecondaryReplica";
        internal const string dbNormal = "dbNormal";
        internal const string dbSingleUser = "dbSingleUser";
        internal const string dbReplicaNotSynchronizing = "dbReplicaNotSynchronizing";
        internal const string dbReplicaSynchronizing = "dbReplicaSynchronizing";
        internal const string dbReplicaSynchronized = "dbReplicaSynchronized";
        internal const string dbReplicaReverting = "dbReplicaReverting";
        internal const string dbReplicaInitializing = "dbReplicaInitializing";
        internal const string DatabaseInfoRegionCaption = "DatabaseInfoRegionCaption";

        private readonly System.Resources.ResourceManager resourceMan;
        private System.Globalization.CultureInfo resourceCulture;
        private static ResMng manager;

        internal ResMng()
        {
            this.resourceMan = new System.Resources.ResourceManager("Quest.MaintenancePlan.PL.ResManager.ResMng", base.GetType().Assembly);
        }

        public static object GetObject(string name)
        {
            return ResourceManager.GetObject(name, manager.resourceCulture);
        }

        public static System.Drawing.Bitmap GetBitmap(string name)
        {
            return (System.Drawing.Bitmap) GetObject(name);
        }

        public static System.Drawing.Icon GetIcon(string name)
        {
            return (System.Drawing.Icon) GetObject(name);
        }

        public static string GetString(string name)
        {
            return ResourceManager.GetString(name, manager.resourceCulture);
        }

        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                if (manager == null)
                {
                    return null;
                }
                return manager.resourceCulture;
            }
            set
            {
                if (manager == null)
                {
                    manager = new ResMng();
                }
                manager.resourceCulture = value;
            }
        }

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (manager == null)
                {
                    manager = new ResMng();
                }
                return manager.resourceMan;
            }
        }
    }
}

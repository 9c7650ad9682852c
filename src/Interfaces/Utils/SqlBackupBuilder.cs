/*
 * Collects switches in one StringBuilder: each public Append method adds zero or more "-Key value
 * " entries and returns the builder so calls can chain, and ToString gives the text so far.
 * Switches appear in the order the Append calls are made; nothing is reordered or removed, so
 * calling a method twice writes its switch twice. Each password passes through Crypt.EncryptKey
 * before it is written. Methods that take the engine Version fall back to the older form when it
 * is null or below their threshold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Utils;

namespace Quest.MaintenancePlan.Interfaces.Utils
{
    /// <summary>
    /// Builds the switch part of an xp_sqlmaint / xp_slssqlmaint call ("-Switch value " each), in
    /// the forms ScriptParser and the tasks' SetScript read back. Text values are double-quoted,
    /// switches whose value means "not set" are left out.
    /// </summary>
    public class SqlBackupBuilder
    {
        /// <summary>
        /// Device types missing from this map get no -BkUpMedia or -DelDeviceType switch at all;
        /// the rest of the call still goes ahead.
        /// </summary>
        private static readonly Dictionary<EnumBackupDeviceType, string> deviceWords = new Dictionary<EnumBackupDeviceType, string>
        {
            { EnumBackupDeviceType.Disk, "DISK" },
            { EnumBackupDeviceType.Tape, "TAPE" },
            { EnumBackupDeviceType.TSM, "TSM" },
            { EnumBackupDeviceType.TSMArchive, "TSMARCHIVE" },
            { EnumBackupDeviceType.SmartDisk, "SMARTDISK" }
        };

        /// <summary>
        /// Read with the indexer in AppendFileCleanup, so a FileBackupType not listed here throws
        /// KeyNotFoundException there.
        /// </summary>
        private static readonly Dictionary<FileBackupType, string> fileTypeWords = new Dictionary<FileBackupType, string>
        {
            { FileBackupType.BackupFile, "FileBkup" },
            { FileBackupType.ReportFile, "FileRpt" },
            { FileBackupType.AnyFile, "FileAny" }
        };

        /// <summary>
        /// Every Append call on one builder writes here, and the text only ever grows.
        /// </summary>
        private readonly StringBuilder script = new StringBuilder();

        public override string ToString()
        {
            return script.ToString();
        }

        #region helpers
        /// <summary>
        /// Writes the key, then each value, each followed by one space. Values are converted with
        /// the invariant culture, so numbers never take the user's separators. Switch("-Threads",
        /// 4) adds "-Threads 4 ", and with no values only "-Key " is written.
        /// </summary>
        private SqlBackupBuilder Switch(string key, params object[] values)
        {
            script.Append(key).Append(' ');
            foreach (object value in values)
                script.Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append(' ');
            return this;
        }

        /// <summary>
        /// When the condition is false nothing is written, but the caller has already evaluated the
        /// values. AppendDeleteBackups therefore still runs Period, and its timeUnit must be
        /// non-null even when delete is false.
        /// </summary>
        private SqlBackupBuilder Switch(bool condition, string key, params object[] values)
        {
            return condition ? Switch(key, values) : this;
        }

        /// <summary>
        /// A switch with one quoted text value, left out when the text is empty.
        /// </summary>
        private SqlBackupBuilder Text(string key, string value)
        {
            // A null or empty value leaves out the whole switch, key included.
            return Switch(!string.IsNullOrEmpty(value), key, ScriptConsts.DoubleQuotedStr(value));
        }

        /// <summary>
        /// A switch with each non-empty item quoted, left out when there is none.
        /// </summary>
        private SqlBackupBuilder List(string key, IEnumerable items)
        {
            var values = new List<object>();
            if (items != null)
            {
                foreach (object item in items)
                {
                    // A null item converts to "" and is dropped like an empty string, so ["a", "",
                    // null] gives -Key "a" .
                    string value = Convert.ToString(item, CultureInfo.InvariantCulture);
                    if (!string.IsNullOrEmpty(value))
                        values.Add(ScriptConsts.DoubleQuotedStr(value));
                }
            }
            return Switch(values.Count > 0, key, values.ToArray());
        }

        /// <summary>
        /// Age as the parser reads it: 14 and "Day" give 14DAYS.
        /// </summary>
        private static string Period(int units, string timeUnit)
        {
            // units is written as it is, so 0 and "Week" give 0WEEKS. timeUnit must not be null.
            return units.ToString(CultureInfo.InvariantCulture) + timeUnit.ToUpperInvariant() + "S";
        }

        private static bool AtLeast(Version engine, Version version)
        {
            return engine != null && engine.CompareTo(version) >= 0;
        }
        #endregion

        #region backup
        public SqlBackupBuilder AppendVerifyIntegrity(bool verify)
        {
            return Switch(verify, "-VrfyBackup");
        }

        /// <summary>
        /// A disk destination with explicit files is marked with -BkFileName; without it a disk
        /// destination reads back as an automatic folder.
        /// </summary>
        public SqlBackupBuilder AppendBackupMedia(bool isAutoDestination, EnumBackupDeviceType deviceType)
        {
            string word;
            if (deviceWords.TryGetValue(deviceType, out word))
                Switch("-BkUpMedia", word);
            // Written only for an explicit disk destination. Other device types never get it, even
            // when the destination is not automatic.
            return Switch(!isAutoDestination && deviceType == EnumBackupDeviceType.Disk, "-BkFileName");
        }

        public SqlBackupBuilder AppendDeleteBackups(bool delete, int units, string timeUnit)
        {
            return Switch(delete, "-DelBkUps", Period(units, timeUnit));
        }

        /// <summary>
        /// -BkUpDB or -BkUpLog with the folder (-UseDefDir when it is the server default, written
        /// as empty) or with the path of each device ("code,path" entries).
        /// </summary>
        public SqlBackupBuilder AppendBackupAction(bool isLog, bool isAutoDestination, string folder, IList devices)
        {
            string key = isLog ? "-BkUpLog" : "-BkUpDB";
            if (isAutoDestination)
            {
                // With an automatic destination and an empty folder, the text is "-BkUpDB
                // -UseDefDir " (or -BkUpLog), with no folder value.
                return string.IsNullOrEmpty(folder)
                    ? Switch(key).Switch("-UseDefDir")
                    : Switch(key, ScriptConsts.DoubleQuotedStr(folder));
            }
            var paths = new List<object>();
            // devices must be non-null here and hold only strings, because the loop casts each
            // entry to string.
            foreach (string device in devices)
            {
                // Takes everything after the first comma: "2,C:\b.bak" gives C:\b.bak. An entry
                // with no comma gives IndexOf -1 and keeps the whole string.
                string path = device.Substring(device.IndexOf(',') + 1);
                if (path.Length > 0)
                    paths.Add(ScriptConsts.DoubleQuotedStr(path));
            }
            // If every path is empty, the key is still written, with no values.
            return Switch(key, paths.ToArray());
        }

        public SqlBackupBuilder AppendCreateSubFolder(bool create)
        {
            return Switch(create, "-CrBkSubDir");
        }

        public SqlBackupBuilder AppendFileExtension(bool isAutoDestination, string extension)
        {
            // Explicit files carry their own names, so only automatic destinations get an
            // extension.
            return isAutoDestination ? Text("-BkExt", extension) : this;
        }

        public SqlBackupBuilder AppendNativeBackup(bool liteSpeedEnabled)
        {
            return Switch(!liteSpeedEnabled, "-NativeBkUp");
        }

        public SqlBackupBuilder AppendDifferentialBackup(bool differential)
        {
            return Switch(differential, "-Differential");
        }

        /// <summary>
        /// Each comma-separated file or file group as one value; -FileGroups alone marks a file
        /// backup with none chosen yet.
        /// </summary>
        public SqlBackupBuilder AppendFileGroups(bool isFileGroupBackup, string fileGroupsFiles)
        {
            if (!isFileGroupBackup)
                return this;
            var names = new List<string>();
            // Names are trimmed and blanks dropped: "PRIMARY, FG2,," gives -FileGroups "PRIMARY"
            // "FG2" .
            foreach (string name in (fileGroupsFiles ?? string.Empty).Split(','))
            {
                if (name.Trim().Length > 0)
                    names.Add(name.Trim());
            }
            return names.Count > 0 ? List("-FileGroups", names) : Switch("-FileGroups");
        }

        public SqlBackupBuilder AppendNoInit(bool noInit)
        {
            return Switch(noInit, "-NOINIT");
        }

        /// <summary>
        /// -Retaindays n, or -Expiration "yyyyMMdd HH:mm:ss".
        /// </summary>
        public SqlBackupBuilder AppendExpiration(bool useExpiration, bool inDays, int retainDays, DateTime expireDate)
        {
            if (!useExpiration)
                return this;
            // The date is written on a 24-hour clock with the invariant culture, so no AM/PM
            // marker or locale separators appear. retainDays is written as it is, zero included.
            return inDays
                ? Switch("-Retaindays", retainDays)
                : Switch("-Expiration", ScriptConsts.DoubleQuotedStr(expireDate.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture)));
        }

        public SqlBackupBuilder AppendBackupCopyOnly(bool copyOnly)
        {
            return Switch(copyOnly, "-With", "COPY_ONLY");
        }
        #endregion

        #region database exclusion
        /// <summary>
        /// Engines up to 5.3.0 know a bare -Exclude (selected databases) and -IgnoreOffline; later
        /// ones take the excluded kinds and the Mask:/Regex: patterns as -Exclude values.
        /// </summary>
        public SqlBackupBuilder AppendExcludeMode(bool ordered, ExcludeMode exclude, ArrayList excludeMasks, ArrayList excludeRegexes, Version engine)
        {
            // Written before the version check, so -Ordered appears in both forms.
            Switch(ordered, "-Ordered");
            // The older form covers a null engine and every version up to and including 5.3.0.0.
            // Only the IgnoredSelected and IgnoreOffline bits reach the text in that form; masks
            // and regexes are ignored.
            if (engine == null || engine.CompareTo(ScriptConsts.Version530) <= 0)
            {
                return Switch((exclude & ExcludeMode.IgnoredSelected) != 0, "-Exclude")
                    .Switch((exclude & ExcludeMode.IgnoreOffline) != 0, "-IgnoreOffline");
            }
            // The words come out in this fixed order, whatever order the flags were combined in.
            // IgnoreMirrorDestination, Deleted and SystemDatabases have no word here and are left
            // out.
            var values = new List<object>();
            AddExclude(values, exclude, ExcludeMode.IgnoreOffline, "Offline");
            AddExclude(values, exclude, ExcludeMode.IgnoredSelected, "Selected");
            AddExclude(values, exclude, ExcludeMode.IgnoreLogShipping, "LogShippng");
            AddExclude(values, exclude, ExcludeMode.IgnoreReplica, "IgnoreReplica");
            AddExclude(values, exclude, ExcludeMode.Primary, "Primary");
            AddExclude(values, exclude, ExcludeMode.Secondary, "Secondary");
            AddExclude(values, exclude, ExcludeMode.ReadOnly, "ReadOnly");
            // Masked with no non-empty mask adds nothing. IgnoreOffline | Masked with masks
            // ["db*"] gives -Exclude Offline Mask:"db*" .
            AddPatterns(values, (exclude & ExcludeMode.Masked) != 0, "Mask:", excludeMasks);
            AddPatterns(values, (exclude & ExcludeMode.Regex) != 0, "Regex:", excludeRegexes);
            return Switch(values.Count > 0, "-Exclude", values.ToArray());
        }

        private static void AddExclude(List<object> values, ExcludeMode exclude, ExcludeMode flag, string word)
        {
            if ((exclude & flag) != 0)
                values.Add(word);
        }

        private static void AddPatterns(List<object> values, bool use, string prefix, IEnumerable patterns)
        {
            if (!use || patterns == null)
                return;
            foreach (object pattern in patterns)
            {
                string value = Convert.ToString(pattern, CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(value))
                    values.Add(prefix + ScriptConsts.DoubleQuotedStr(value));
            }
        }
        #endregion

        #region backup engine options
        public SqlBackupBuilder AppendComment(string comment)
        {
            return Text("-Comment", comment);
        }

        public SqlBackupBuilder AppendOptimizeOlr(bool optimize)
        {
            return Switch(optimize, "-OPTOLR");
        }

        // -1 marks the numeric engine options as not set.
        public SqlBackupBuilder AppendBackupThreads(int threads)
        {
            // Zero is written; only negative values leave the switch out.
            return Switch(threads >= 0, "-Threads", threads);
        }

        public SqlBackupBuilder AppendThrottle(int throttle)
        {
            return Switch(throttle >= 0, "-Throttle", throttle);
        }

        public SqlBackupBuilder AppendBufferCount(int bufferCount)
        {
            return Switch(bufferCount >= 0, "-BufferCount", bufferCount);
        }

        public SqlBackupBuilder AppendMaxTransferSize(long maxTransferSize)
        {
            return Switch(maxTransferSize >= 0, "-MaxTransferSize", maxTransferSize);
        }

        public SqlBackupBuilder AppendPriority(PriorityType priority)
        {
            // The priority is cast to int, so the number is written. An enum passed without a cast
            // would be written as its name.
            return Switch(priority != PriorityType.InValid, "-Priority", (int)priority);
        }

        public SqlBackupBuilder AppendLogging(LoggingType logging)
        {
            return Switch(logging != LoggingType.None, "-Logging", (int)logging);
        }

        public SqlBackupBuilder AppendAffinity(int affinity)
        {
            return Switch(affinity >= 0, "-Affinity", affinity);
        }

        public SqlBackupBuilder AppendReliability(Reliability reliability)
        {
            return Switch(reliability != Reliability.None, "-Reliability", (int)reliability);
        }

        /// <summary>
        /// Disk retry settings as -X name/value pairs (engine 6.1 and later).
        /// </summary>
        public SqlBackupBuilder AppendIOFlag(Version engine, int diskRetryCount, int diskRetryWait)
        {
            var values = new List<object>();
            // A null engine or one below 6.1 writes no -X at all, even when counts are set. Count
            // 3 and wait 10 give -X DISK_RETRY_COUNT 3 DISK_RETRY_WAIT 10 .
            if (AtLeast(engine, ScriptConsts.Version610))
            {
                if (diskRetryCount >= 0)
                    values.AddRange(new object[] { "DISK_RETRY_COUNT", diskRetryCount });
                if (diskRetryWait >= 0)
                    values.AddRange(new object[] { "DISK_RETRY_WAIT", diskRetryWait });
            }
            return Switch(values.Count > 0, "-X", values.ToArray());
        }

        /// <summary>
        /// Self-extracting backup: -DblClick 1, or 2 for the stub loader only.
        /// </summary>
        public SqlBackupBuilder AppendDblClick(bool dblClick, bool stubloaderOnly)
        {
            return Switch(dblClick, "-DblClick", stubloaderOnly ? 2 : 1);
        }

        /// <summary>
        /// The password goes in encrypted (-jobp), with the level (-CryptLevel).
        /// </summary>
        public SqlBackupBuilder AppendSecureBackup(bool secureBackup, EncryptionLevelType encryptionLevel, string password)
        {
            // An empty password writes neither switch, so the encryption level is dropped too.
            if (!secureBackup || string.IsNullOrEmpty(password))
                return this;
            // The level is written as its number; the encrypted password is then double-quoted by
            // Text.
            return Switch("-CryptLevel", (int)encryptionLevel).Text("-jobp", Crypt.EncryptKey(password));
        }

        /// <summary>
        /// Adaptive compression (engine 6.5 and later: Speed or Size) or else the fixed level.
        /// </summary>
        public SqlBackupBuilder AppendCompression(Version engine, AdaptiveCompression adaptiveCompression, int compressionLevel)
        {
            // Any adaptive value other than WithBetterCompression is written as Speed.
            if (adaptiveCompression != AdaptiveCompression.None && AtLeast(engine, ScriptConsts.Version650))
                return Switch("-AdaptiveCompression", adaptiveCompression == AdaptiveCompression.WithBetterCompression ? "Size" : "Speed");
            // Reached when adaptive compression is None or the engine is below 6.5, and it is
            // always written, whatever the level's value.
            return Switch("-CompressionLevel", compressionLevel);
        }

        public SqlBackupBuilder AppendMirror(bool canMirror, IList mirrorPaths)
        {
            return canMirror ? List("-Mirror", mirrorPaths) : this;
        }

        public SqlBackupBuilder AppendAttached(bool canAttach, IList attached)
        {
            return canAttach ? List("-Attached", attached) : this;
        }

        /// <summary>
        /// For generated file names: the name template (-Default, engine 6.5 and later) or else the
        /// time stamp mask (-FmtMask).
        /// </summary>
        public SqlBackupBuilder AppendFileTemplate(bool isAutoDestination, bool isTSM, Version engine, string template, string timestampSuffix)
        {
            // Only automatic disk destinations and TSM generate file names. Explicit files get
            // neither switch.
            if (!isAutoDestination && !isTSM)
                return this;
            // On engine 6.5 or later with an empty template, this falls back to -FmtMask. If that
            // suffix is empty too, nothing is written.
            return AtLeast(engine, ScriptConsts.Version650) && !string.IsNullOrEmpty(template)
                ? Text("-Default", template)
                : Text("-FmtMask", timestampSuffix);
        }

        public SqlBackupBuilder AppendSmartDisk(bool isSmartDisk, string host, int port, string userName, string password)
        {
            if (!isSmartDisk)
                return this;
            // Only a port above zero is written. An empty password stays empty and is not
            // encrypted, so Text drops -SDPwd.
            return Text("-SDHost", host)
                .Switch(port > 0, "-SDPort", port)
                .Text("-SDUser", userName)
                .Text("-SDPwd", string.IsNullOrEmpty(password) ? password : Crypt.EncryptKey(password));
        }

        public SqlBackupBuilder AppendSmartDiskOpt(bool isSmartDisk, bool duplicateBackup, bool advancedProcessing, bool fastRestore)
        {
            if (!isSmartDisk)
                return this;
            return Switch(duplicateBackup, "-SDDupBk")
                .Switch(advancedProcessing, "-SDAdvPrs")
                .Switch(fastRestore, "-SDFstRstr");
        }
        #endregion

        #region TSM
        public SqlBackupBuilder AppendTSMClientNode(bool usePasswordAccessGenerate, string clientNode)
        {
            // With generated passwords the storage manager supplies the node, so no node switch is
            // written.
            return usePasswordAccessGenerate ? this : Text("-TSMClientNode", clientNode);
        }

        public SqlBackupBuilder AppendTSMClientOwnerPwd(bool usePasswordAccessGenerate, string password)
        {
            // An empty password is not encrypted and no switch is written.
            return usePasswordAccessGenerate || string.IsNullOrEmpty(password)
                ? this
                : Text("-TSMClientOwnerPWD", Crypt.EncryptKey(password));
        }

        public SqlBackupBuilder AppendTSMConfigFile(string configurationFile)
        {
            return Text("-TSMConfigFile", configurationFile);
        }

        public SqlBackupBuilder AppendTSMManagementClass(string managementClass)
        {
            return Text("-TSMManagementClass", managementClass);
        }

        public SqlBackupBuilder AppendTSMDeviceTimeoutMinutes(int minutes)
        {
            // Zero or negative minutes leave the switch out.
            return Switch(minutes > 0, "-TSMDeviceTimeoutMinutes", minutes);
        }

        public SqlBackupBuilder AppendTSMObject(IList objects)
        {
            return List("-TSMObject", objects);
        }

        public SqlBackupBuilder AppendTSMObjectPath(IList paths)
        {
            return List("-TSMObjectPath", paths);
        }
        #endregion

        #region file cleanup
        /// <summary>
        /// The cleanup task's key with the device (known devices only) and the kind of files.
        /// </summary>
        public SqlBackupBuilder AppendFileCleanup(EnumBackupDeviceType deviceType, FileBackupType fileType)
        {
            // -MAINTDEL is always written first, even when the device type has no word in
            // deviceWords.
            Switch("-MAINTDEL");
            string word;
            if (deviceWords.TryGetValue(deviceType, out word))
                Switch("-DelDeviceType", word);
            return Switch("-DELTYPE", fileTypeWords[fileType]);
        }

        public SqlBackupBuilder AppendAgeBasedCleanup(bool ageBased, string timeUnit, int units)
        {
            // The three switches are written together or not at all. "Week" gives -DELUNITTYPE
            // WEEKS. timeUnit is upper-cased even when ageBased is false, so it must be non-null.
            return Switch(ageBased, "-DELUSEAGE")
                .Switch(ageBased, "-DELUNITTYPE", timeUnit.ToUpperInvariant() + "S")
                .Switch(ageBased, "-DELUNIT", units);
        }

        /// <summary>
        /// One file (-DELFILE with its path) or a folder with its options and extension.
        /// </summary>
        public SqlBackupBuilder AppendFileCleanupData(bool deleteSpecificFile, string filePath, bool cleanSubFolders,
                                                      bool deleteEmptyFolder, string folderPath, string fileExtension)
        {
            // A specific file ignores the folder, subfolder and extension arguments.
            if (deleteSpecificFile)
                return Switch("-DELFILE").Text("-DELFILEPATH", filePath);
            return Switch(cleanSubFolders, "-DELSUBFOLDERS")
                .Switch(deleteEmptyFolder, "-DelEmptyFolder")
                .Text("-DELFOLDER", folderPath)
                .Text("-DELEXTENSION", fileExtension);
        }
        #endregion

        #region fast compression
        /// <summary>
        /// The task's key with the forced full backup period and the change threshold (changed
        /// pages, or else size growth).
        /// </summary>
        public SqlBackupBuilder AppendSmartDiff(int fullBackupUnits, string timeUnit, bool isDatabasePagesChanged, int percentChanged)
        {
            // Both switches are always written: 7, "Day", true and 30 give -SmartDiff 7DAYS
            // -DataDelta 30 .
            return Switch("-SmartDiff", Period(fullBackupUnits, timeUnit))
                .Switch(isDatabasePagesChanged ? "-DataDelta" : "-SizeDelta", percentChanged);
        }

        public SqlBackupBuilder AppendExcludeDays(DaysOfWeek days)
        {
            var values = new List<object>();
            // A combined value such as Weekdays adds each matching token, here MON, TUE, WED, THU
            // and FRI, in the map's enumeration order.
            foreach (KeyValuePair<string, DaysOfWeek> day in ScriptConsts.HashDaysOfWeek)
            {
                if ((days & day.Value) != 0)
                    values.Add(day.Key);
            }
            return Switch(values.Count > 0, "-ExcludeDays", values.ToArray());
        }

        public SqlBackupBuilder AppendVerification(VerificationOption verification)
        {
            // The enum is not cast, so its name is written instead of its number.
            return Switch(verification != VerificationOption.DoNotVerify, "-VerifyOpt", verification);
        }

        public SqlBackupBuilder AppendNotification(NotificationOption notification, string agentOperator)
        {
            // -NotifyAgent depends only on the operator text, so it is written even when
            // notification is DoNotUse.
            return Switch(notification != NotificationOption.DoNotUse, "-NotifyOpt", notification)
                .Text("-NotifyAgent", agentOperator);
        }

        /// <summary>
        /// A self-contained set (-SingleFile 1), or else the check for a prior full backup
        /// (-RequireFull) and, for disk, its alternate folder.
        /// </summary>
        public SqlBackupBuilder AppendBackupSet(EnumBackupDeviceType deviceType, SmartDiffBackupSet backupSet,
                                                bool verifyExistsPrior, bool checkAlternateFolder, string alternateFolder)
        {
            // A self-contained set ignores every other argument.
            if (backupSet == SmartDiffBackupSet.SelfContained)
                return Switch("-SingleFile", 1);
            if (!verifyExistsPrior)
                return this;
            Switch("-RequireFull");
            // -RequireFull is written for any device; the alternate folder is added only for disk.
            return checkAlternateFolder && deviceType == EnumBackupDeviceType.Disk ? Text("-AltBkpDir", alternateFolder) : this;
        }

        public SqlBackupBuilder AppendBackupEscalation(bool escalation)
        {
            return Switch(escalation, "-BackupEsc");
        }

        public SqlBackupBuilder AppendBackupRetention(bool useRetention, int days)
        {
            // The days are written as given, with no range check.
            return Switch(useRetention, "-FullDiffRtn", days);
        }

        public SqlBackupBuilder AppendLogBackupRetention(bool useRetention, int days)
        {
            return Switch(useRetention, "-LogRtn", days);
        }
        #endregion
    }
}

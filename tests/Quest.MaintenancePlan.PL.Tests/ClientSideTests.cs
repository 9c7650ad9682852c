/*
 * Drives the client-side parts of the library against servers from the shared StandIn fixture. It
 * covers the job-info text a plan save writes into a job step and its parsing back, defaults kept
 * under the current user's registry, the wizard's step tree, and localized texts and resources. It
 * also covers browsing storage-manager file spaces and routing library log entries to
 * Settings.Logger. Tests build objects through CreatePlan and MakeNew and read back what was sent
 * from the fixture's logged SQL. Shared state such as registry values and the logger is undone in
 * finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Quest.MaintenancePlan.Interfaces.Edit;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.ClientSide;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.BackupInfo;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.PL.Wizard;
using Quest.Shared.Log;
using Quest.Shared.Resources;
using Xunit;

namespace Quest.MaintenancePlan.PL.Tests
{
    /// <summary>
    /// Joining the StandIn collection gives these tests the same fixture instance and no parallel
    /// run with other tests of that collection.
    /// </summary>
    [Collection("StandIn")]
    public class ClientSideTests
    {
        private readonly StandIn standIn;

        public ClientSideTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void WritesAndReadsBackTheBackupJobInfoOfASubplan()
        {
            using (var server = standIn.NewServer())
            {
                // A plan makes its subplans and a subplan makes its tasks through MakeNew; a
                // subplan takes the task type as its argument.
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                plan.Name = "JD job info plan";
                var subplan = (CoreMaintenanceSubplan)plan.MakeNew();
                var backup = (CorePlanTask)subplan.MakeNew(typeof(LiteSpeedBackupTask));
                backup.DatabaseSelectionType = DatabaseSelectionType.SpecifiedDatabases;
                // The selection is Sales, master, then Archive1 to Archive200, 202 names in all,
                // and the read-back must keep every one of them in this order.
                var names = new[] { "Sales", "master" }.Concat(Enumerable.Range(1, 200).Select(i => "Archive" + i)).ToArray();
                backup.SelectedDatabases = new ArrayList(names);
                backup.Exclude = ExcludeMode.ExcludeOffline;
                // The log length before Save marks where this save's SQL starts, so the step
                // search below sees only the SQL of this save.
                var sent = standIn.Log().Length;
                ((IPlanEdit)plan).Save();

                // The pattern takes the @command literal of the named job step, allowing doubled
                // quotes inside it; Replace undoes that doubling before the text is parsed.
                var step = Regex.Match(standIn.Log().Substring(sent), @"@step_name=N'Quest db info',.*?@command=N'((?:[^']|'')*)'", RegexOptions.Singleline);
                // In Deserialize mode BaseJobSaver parses the command text into Items, and this
                // save must yield exactly one.
                var item = new BaseJobSaver(step.Groups[1].Value.Replace("''", "'"), SerializeMode.Deserialize).Items.Single();
                Assert.Equal(names, item.Databases.Cast<string>());
                Assert.Equal(BackupInfoDatabaseSelectionType.Specific, item.BackupInfoDatabaseSelectionType);
                // Only ExcludeOffline was set on the task, so of the three flags only
                // DatabasesOfflineExcluded is expected true.
                Assert.Equal(new object[] { standIn.DataSource, false, true, false },
                    new object[] { item.Server, item.IsNative, item.DatabasesOfflineExcluded, item.DatabasesExcluded });

                // Job info written as text groups by older versions: "*user" and "*system" are selections.
                var old = new BaseJobSaver("/**{*user}{Sales;master}{*system;*user}**/", SerializeMode.Deserialize).Items;
                // Group one is *user alone, which gives User; group two holds plain names, which
                // gives Specific; group three holds both *system and *user, which gives All.
                Assert.Equal(new[] { BackupInfoDatabaseSelectionType.User, BackupInfoDatabaseSelectionType.Specific, BackupInfoDatabaseSelectionType.All },
                    old.Select(i => i.BackupInfoDatabaseSelectionType).ToArray());
                // The Specific group keeps its two listed names, Sales and master.
                Assert.Equal(2, old[1].Databases.Count);
            }
        }

        [Fact]
        public void KeepsClientSideDefaultsInTheRegistry()
        {
            // The defaults below are written under this current-user key, and the finally block
            // removes what the test adds there.
            const string engineKey = @"Software\Velrotia\SqlLiteSpeed\";
            using (var server = standIn.NewServer())
            using (var registry = new RegistryHelper(RootKey.CurrentUser))
            {
                try
                {
                    // SetToDefault stores the date format that DefaultSuffix then reads back; a
                    // null FormatDate yields SuffixType DMY.
                    new CustomSuffix { FormatDate = "dd_MM_yyyy_Hmmss" }.SetToDefault();
                    Assert.Equal("dd_MM_yyyy_Hmmss", CustomSuffix.DefaultSuffix);
                    Assert.Equal(CustomSuffix.FormatSuffix.DMY, new CustomSuffix { FormatDate = null }.SuffixType);

                    var subplan = (CoreMaintenanceSubplan)((CoreMaintenancePlan)server.CreatePlan()).MakeNew();
                    var first = (LiteSpeedBackupTask)subplan.MakeNew(typeof(LiteSpeedBackupTask));
                    first.BackupFileTemplate = "%D_%T_%Y%m%d.%EXT%";
                    first.BackupPhisycalDestinationType = EnumBackupDeviceType.DestinationTSM;
                    var tsm = (TSMCoreClass)first.TSMStorage;
                    tsm.ClientNode = "NODE1";
                    tsm.ClientOwnerPassword = "tsm-secret";
                    tsm.ConfigurationFile = @"C:\tsm\dsm.opt";
                    // SaveDefaultValues stores the file template and storage-manager settings, and
                    // a task made afterwards starts out with them.
                    first.SaveDefaultValues();
                    var second = (LiteSpeedBackupTask)subplan.MakeNew(typeof(LiteSpeedBackupTask));
                    Assert.Equal("%D_%T_%Y%m%d.%EXT%", second.BackupFileTemplate);
                    Assert.Equal(new[] { "NODE1", "tsm-secret", @"C:\tsm\dsm.opt" },
                        new[] { second.TSMStorage.ClientNode, second.TSMStorage.ClientOwnerPassword, second.TSMStorage.ConfigurationFile });

                    // History is kept per instance name regardless of case: the entry added for
                    // "jd-server" is read back after Dispose under "JD-Server", and it is stored
                    // under the value name JD-SERVER checked below.
                    var wildcard = new Wildcard { SelectedType = WildcardSelectedType.IncludeMask, Instance = "jd-server" };
                    wildcard.Add("Sales*");
                    wildcard.Dispose();
                    Assert.Equal(new[] { "Sales*" }, new Wildcard { SelectedType = WildcardSelectedType.IncludeMask, Instance = "JD-Server" }.History.Cast<string>());

                    // An absolute path opens from the root while another key is open.
                    Assert.True(registry.OpenKey(engineKey + "SQLLiteSpeed"));
                    // GetStrings reads the history list stored under the upper-cased instance
                    // name.
                    Assert.True(registry.OpenKey("\\" + engineKey + "IncludeMask"));
                    Assert.Equal(new[] { "Sales*" }, registry.GetStrings("JD-SERVER"));
                    // A key is deleted with its subkeys.
                    Assert.True(registry.DeleteKey("\\" + engineKey + "TSMDefaults"));
                }
                finally
                {
                    // Cleanup runs even when an assertion failed, and each value is deleted only
                    // when its key opened.
                    registry.CloseKey();
                    registry.DeleteKey(engineKey + "TSMDefaults\\" + standIn.DataSource);
                    if (registry.OpenKey(engineKey + "IncludeMask"))
                        registry.DeleteValue("JD-SERVER");
                    // The leading backslash opens this key from the root even though IncludeMask
                    // is still open.
                    if (registry.OpenKey("\\" + engineKey + "SQLLiteSpeed"))
                    {
                        registry.DeleteValue("defaultBackupFormat");
                        registry.DeleteValue("defaultBackupFileTemplate");
                    }
                }
            }
        }

        [Fact]
        public void BuildsThePlanWizardsStepTreeWithTaskImages()
        {
            using (var server = standIn.NewServer())
            {
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                plan.Name = "JD wizard plan";
                var nightly = (CoreMaintenanceSubplan)plan.MakeNew();
                nightly.Name = "Nightly";
                var check = (CorePlanTask)nightly.MakeNew(typeof(CheckIntegrityTask));
                var cleanup = (CorePlanTask)nightly.MakeNew(typeof(FileCleanupTask));
                var weekly = (CoreMaintenanceSubplan)plan.MakeNew();
                weekly.Name = "Weekly";

                // Instance builds the step tree: the root stands for the plan, with one child per
                // subplan in creation order and one grandchild per task, and each step's
                // InnerObject is the object it shows.
                var root = MaintPlanWizard.Instance(plan);
                Assert.Equal("JD wizard plan", root.Title);
                Assert.Same(plan, root.InnerObject);
                Assert.Equal(new[] { "Nightly", "Weekly" }, root.Select(s => s.Title));
                Assert.Equal(new object[] { check, cleanup }, root[0].Select(s => s.InnerObject));
                Assert.Equal(check.Name, root[0][0].Title);
                Assert.True(root[0][1].UseCheckBox);
                // A subplan with no tasks gives a step with no children.
                Assert.Empty(root[1]);

                // TaskImages holds one non-null image per defined task, keyed by the class name in
                // lower case, as the filecleanuptask key shows.
                Assert.Equal(ProxyLibrary.DefinedTasks.Count(), MaintStep.TaskImages.Count);
                Assert.All(MaintStep.TaskImages, image => Assert.NotNull(image.Value));
                Assert.Contains("filecleanuptask", MaintStep.TaskImages.Keys);
            }
        }

        [Fact]
        public void GivesLocalizedNamesDescriptionsImagesAndMessages()
        {
            using (var server = standIn.NewServer())
            {
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                var check = (CorePlanTask)((CoreMaintenanceSubplan)plan.MakeNew()).MakeNew(typeof(CheckIntegrityTask));
                // These texts come from resources tied to a task class, the plan's class and
                // property, and an enum member, through ClassDescription, TypeDescriptor and
                // EnumDescription.
                Assert.Equal("Check Database Integrity Task", check.ClassDescription());
                Assert.Equal("Maintenance Plan", TypeDescriptor.GetClassName(plan));
                Assert.Equal("Reporting and Logging", TypeDescriptor.GetProperties(plan)["ReportOptions"].DisplayName);
                Assert.Equal("Transact-SQL script (T-SQL)", ReflectionUtils.EnumDescription(typeof(SubSystemType), SubSystemType.TSQL));
                Assert.Equal(new[] { "Never", "When the job succeeds", "When the job fails", "When the job completes" },
                    new NotifyOperation().ActionList.Cast<NamedDescription>().Select(d => d.Name));
                Assert.Equal("None", server.LocalServerConnection.ServerInfo.LiteSpeedDescription.LicenseString);
                Assert.NotNull(ProxyLibrary.DefinedTasks.Single(t => t.CoreClass == typeof(CheckIntegrityTask)).LargeBitmap);

                plan.Name = "Nightly Backups";
                // The fixture's server already has a plan with this name, so validation before
                // save throws a message that quotes the name.
                Assert.Equal("A maintenance plan named \"Nightly Backups\" already exists.",
                    Assert.Throws<MaintenancePlanException>(() => plan.CheckValidateBeforeSave()).Message);

                // Every query text of the library is in its resources.
                var library = typeof(CoreServer).Assembly;
                // ResourceExtractor reads the embedded resources whose name ends with the given
                // suffix.
                var queries = new ResourceExtractor(library, ".Queries.Queries.resources");
                var names = library.GetType("Quest.MaintenancePlan.PL.Queries.Queries")
                    .GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)).Select(p => p.Name).ToArray();
                Assert.NotEmpty(names);
                // Every static non-public string property of the Queries class must have non-blank
                // text under its name, and the property name is the failure message.
                Assert.All(names, name => Assert.False(string.IsNullOrWhiteSpace(queries.GetStringFromResources(name, new object[0])), name));
                Assert.NotNull(new ResourceExtractor(library, ".ResManager.ResMng.resources").GetImageFromResources("BackupTaskImg"));
            }
        }

        /// <summary>
        /// Builds a backup task that sends to the storage manager with an explicit node and
        /// password, and wraps it in a TSMSelectObject that browses what that node holds.
        /// </summary>
        private static TSMSelectObject NewTsmSelection(CoreServer server)
        {
            var subplan = (CoreMaintenanceSubplan)((CoreMaintenancePlan)server.CreatePlan()).MakeNew();
            var backup = (LiteSpeedBackupTask)subplan.MakeNew(typeof(LiteSpeedBackupTask));
            backup.BackupPhisycalDestinationType = EnumBackupDeviceType.DestinationTSM;
            var tsm = (TSMCoreClass)backup.TSMStorage;
            tsm.UsePasswordAccessGenerate = false;
            tsm.ConfigurationFile = @"C:\tsm\dsm.opt";
            tsm.ClientNode = "NODE1";
            tsm.ClientOwnerPassword = "tsm-secret";
            return new TSMSelectObject(backup);
        }

        [Fact]
        public void ListsTsmFileSpacesAndTheirContents()
        {
            using (var server = standIn.NewServer())
            {
                var select = NewTsmSelection(server);
                // File spaces are listed at once, but high-level names appear only once a
                // FileSpace is chosen.
                Assert.Equal(new[] { "SQLBACKUP", "ARCHIVE" }, select.FileSpaceList.Cast<NamedDescription>().Select(d => d.Name));
                Assert.Empty(select.HighlevelList);
                select.FileSpace = "SQLBACKUP";
                Assert.Equal(new[] { "STANDIN", "WEEKLY" }, select.HighlevelList.Cast<NamedDescription>().Select(d => d.Name));
                select.Highlevel = "WEEKLY";
                // AppendItem adds the chosen file space and high-level name as the path
                // "FileSpace\Highlevel\".
                select.AppendItem();
                Assert.Equal(new[] { @"SQLBACKUP\WEEKLY\" }, select.ObjectPaths.Cast<string>());
            }
        }

        /// <summary>
        /// Records each log call as one line prefixed by its level, so a test can check both the
        /// text and the level.
        /// </summary>
        private sealed class RecordingLog : ILogHelper
        {
            public readonly List<string> Lines = new List<string>();
            public void WriteErrorToLog(Exception ex) { Lines.Add("error: " + ex.Message); }
            public void WriteInfoToLog(string message) { Lines.Add("info: " + message); }
            public void WriteWarningToLog(string message) { Lines.Add("warning: " + message); }
        }

        [Fact]
        public void HandsTheLibrarysLogToTheHostsLogger()
        {
            var log = new RecordingLog();
            // Settings.Logger is shared by the whole process, so the previous logger is put back
            // in finally.
            var previous = Settings.Logger;
            Settings.Logger = log;
            try
            {
                using (var server = standIn.NewServer())
                {
                    var select = NewTsmSelection(server);
                    // An unknown file space gives an empty list and a warning, and reading the
                    // media set of a file that is not a backup logs an error.
                    select.FileSpace = "OLD";
                    Assert.Empty(select.HighlevelList);
                    server.LocalServerConnection.QueryHelper.GetMediaSet(new BackupDevice("sales", @"D:\Backup\sales_full.bak", LiteSpeedBackupDeviceType.File));
                }
                Settings.WriteLog("plan saved", EnumSeverity.Note);
                Settings.WriteLog("plan failed", EnumSeverity.Error);
                Assert.Contains(log.Lines, l => l.StartsWith("warning: Filespace OLD does not exist"));
                Assert.Contains(log.Lines, l => l.StartsWith(@"error: The file D:\Backup\sales_full.bak is not a backup"));
                // The last two lines show how severity maps: Note is written as info and Error as
                // a warning.
                Assert.Equal(new[] { "info: plan saved", "warning: plan failed" }, log.Lines.Skip(log.Lines.Count - 2));
            }
            finally
            {
                Settings.Logger = previous;
            }
        }
    }
}

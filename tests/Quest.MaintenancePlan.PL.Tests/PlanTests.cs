/*
 * Tests the plan model against the StandIn fixture: which task types each plan style offers,
 * validation of tasks, subplans and report options, links between tasks and their rules, database
 * selection by kind, mask and regular expression, and the element tree's XML round trip, parent
 * links and undo. BuildSubplan and SetUp fill one subplan with a configured task of each offered
 * type; both are internal, so other classes in the test assembly can call them.
 */
using System;
using System.Collections;
using System.Linq;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.MaintenanceLink;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Xunit;

namespace Quest.MaintenancePlan.PL.Tests
{
    [Collection("StandIn")]
    public class PlanTests
    {
        private readonly StandIn standIn;

        public PlanTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>A subplan holding one task of every type the plan offers, each set up as the designer would.</summary>
        internal static CoreMaintenanceSubplan BuildSubplan(CoreMaintenancePlan plan)
        {
            // Adds one task for each entry of UtilizeTasks, created from the type that entry's
            // CoreClass names, so the subplan's contents follow the plan's style.
            var sub = plan.MakeNew<CoreMaintenanceSubplan>();
            foreach (var defined in plan.UtilizeTasks)
                SetUp((CorePlanTask)sub.MakeNew(defined.CoreClass));
            return sub;
        }

        internal static void SetUp(CorePlanTask task)
        {
            // Gives each task what the validation below needs: all user databases wherever a task
            // takes a database selection, plus a folder and extension, a statement, an operator
            // and message, or a job for the types that require them.
            if (task.TaskAllowesDatbaseSelection)
                task.DatabaseSelectionType = DatabaseSelectionType.AllUserDatabases;
            if (task is FileCleanupTask cleanup)
            {
                cleanup.FolderPath = @"D:\Backup";
                cleanup.FileExtension = "bak";
            }
            if (task is TSQLExecuteTask tsql)
                tsql.SqlStatementSource = "exec dbo.usp_ArchiveOrders";
            if (task is NotifyOperatorTask notify)
            {
                notify.OperatorNotify = new ArrayList { "DBA Team" };
                notify.Message = "Nightly maintenance finished";
            }
            if (task is ExecuteAgentJobTask job)
                job.AgentJobId = "ETL - Load Warehouse";
        }

        [Fact]
        public void BuildsAPlanWithEveryOfferedTaskType()
        {
            using (var server = standIn.NewServer())
            {
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                plan.Name = "J-A every task";
                Assert.False(plan.CreateOldStyle);
                var sub = BuildSubplan(plan);
                var tasks = sub.AllowedItems.Cast<CorePlanTask>().ToList();
                // A package plan offers twelve types, so the subplan holds twelve tasks.
                Assert.Equal(12, tasks.Count);

                // The differential backup is offered, but a backup engine without a licence refuses it.
                var smartDiff = tasks.OfType<SmartDiffTask>().Single();
                Assert.True(smartDiff.ShowLicenseMessage);
                Assert.False(smartDiff.Validate);
                // The refused task makes the whole plan invalid; once that task is deleted, every
                // remaining task and the plan validate.
                Assert.False(plan.Validate);
                smartDiff.Delete();
                Assert.All(sub.AllowedItems, t => Assert.True(t.Validate, ((CorePlanTask)t).Name));
                Assert.True(plan.Validate);

                // Links: the backup goes on to the cleanup on success and to the notification on failure.
                var backup = tasks.OfType<LiteSpeedBackupTask>().Single(t => !(t is SmartDiffTask));
                var cleanup = tasks.OfType<FileCleanupTask>().Single();
                var notify = tasks.OfType<NotifyOperatorTask>().Single();
                var onSuccess = backup.MakeNew<CorePlanLink>();
                onSuccess.ToTask = cleanup;
                var onFailure = backup.MakeNew<CorePlanLink>();
                onFailure.ToTask = notify;
                onFailure.Value = CompletionType.Failure;
                // A link is created as a child of its source task, and FromTask then returns that
                // task.
                Assert.Same(backup, onFailure.FromTask);
                // Its menu checks the current value and offers the other two.
                var values = ((MenuDescription[])onFailure.GetActionList()).Skip(2).Take(3).Select(m => m.State).ToArray();
                Assert.Equal(new[] { MenuState.Enabled, MenuState.Checked, MenuState.Enabled }, values);
                // A task cannot link to itself, twice to one task, or back to a task linking to it.
                var bad = cleanup.MakeNew<CorePlanLink>();
                // Each of the three is refused: cleanup to itself, a second link from backup to
                // notify, and cleanup back to backup, which already links to it.
                Assert.ThrowsAny<Exception>(() => bad.ToTask = cleanup);
                Assert.ThrowsAny<Exception>(() => onSuccess.ToTask = notify);
                Assert.ThrowsAny<Exception>(() => bad.ToTask = backup);

                // Schedule and operator notification.
                sub.Schedule.FrequencyTypes = FreqTypes.Weekly;
                // FrequencyInterval takes the days as a DaysOfWeek value cast to int, here Sunday
                // alone.
                sub.Schedule.FrequencyInterval = (int)DaysOfWeek.Sunday;
                sub.Schedule.IsEnabled = true;
                Assert.Equal(FreqTypes.Weekly, sub.Schedule.FrequencyTypes);
                // The list offered is the server's Agent operators.
                Assert.Equal(new[] { "DBA Team", "Night Shift" }, sub.NotifyEmail.OperatorList);
                sub.NotifyEmail.Operator = "DBA Team";
                sub.NotifyEmail.Action = CompletionAction.OnFailure;
                // Choosing an operator and an action enables the notification, and ToString
                // renders the pair as a sentence.
                Assert.True(sub.NotifyEmail.Enabled);
                Assert.Equal("When the job fails send to DBA Team", sub.NotifyEmail.ToString());

                // Reporting: e-mail needs an operator, a report needs its folder.
                var report = plan.ReportOptions;
                report.SendEmail = true;
                // Validate stays false until both hold: mail has an operator, and the text report
                // has a folder.
                Assert.False(report.Validate);
                report.AgentOperator = report.OperatorList[0].Name;
                report.GenerateTextFileReport = true;
                Assert.False(report.Validate);
                report.ReportPath = @"D:\Reports";
                Assert.True(report.Validate);

                // Jobs, subsystems and DB Mail as the task editors list them.
                var job = tasks.OfType<ExecuteAgentJobTask>().Single();
                // The job set in SetUp comes back as the single checked entry of JobList.
                Assert.Equal("ETL - Load Warehouse", job.JobList.Cast<JobDescription>().Single(j => j.Checked).Name);
                Assert.Contains(notify.ProfileList, p => p.Name == "Maintenance");
                Assert.Contains(notify.OperatorList, a => a.Name == "DBA Team" && a.Email == "dba@standin.local");
                // A package plan's T-SQL task allows exactly one subsystem; a legacy plan's task
                // lists more, as UtilizeTasksFollowThePlanStyle shows.
                Assert.Single(tasks.OfType<TSQLExecuteTask>().Single().AllowedSubSystem);
            }
        }

        [Fact]
        public void ValidationRefusesIncompleteTasksAndSubplans()
        {
            using (var server = standIn.NewServer())
            {
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                var sub = plan.MakeNew<CoreMaintenanceSubplan>();
                var task = sub.MakeNew<UpdateStatisticsTask>();
                // A fresh task has no database selection and fails; choosing SpecifiedDatabases
                // still fails while no database is named.
                Assert.False(task.Validate);
                task.DatabaseSelectionType = DatabaseSelectionType.SpecifiedDatabases;
                Assert.False(task.Validate);
                // The selection object is edited on its own and assigned back to the task; it
                // validates once it names a database.
                var selection = task.DatabasesSelectedList;
                selection.DatabaseSelectionType = DatabaseSelectionType.SpecifiedDatabases;
                Assert.False(selection.Validate);
                selection.SelectedDatabases = new ArrayList { "Sales" };
                Assert.True(selection.Validate);
                task.DatabasesSelectedList = selection;
                // The object type defaults to TableView, which validates; Table needs a table
                // choice, and Specific needs at least one of the tables the server lists.
                Assert.Equal(ObjectSelectionType.TableView, task.ObjectTypeSelection);
                Assert.True(task.Validate);
                task.ObjectTypeSelection = ObjectSelectionType.Table;
                Assert.False(task.Validate);
                task.TableSelectionType = TableSelectionType.Specific;
                Assert.False(task.Validate);
                Assert.Equal(new[] { "dbo.Customers", "dbo.Orders" }, task.TableList.Cast<object>().Select(t => t.ToString()));
                task.SelectedTables = new ArrayList { "dbo.Orders" };
                Assert.True(task.Validate);

                // Two subplans of one plan cannot share a name, whatever the case.
                var other = plan.MakeNew<CoreMaintenanceSubplan>();
                // Subplan names are compared ignoring case, so the upper-cased copy of the first
                // subplan's name is a clash.
                other.Name = sub.Name.ToUpper();
                Assert.False(other.Validate);
            }
        }

        [Fact]
        public void UtilizeTasksFollowThePlanStyle()
        {
            using (var server = standIn.NewServer())
            {
                var package = (CoreMaintenancePlan)server.CreatePlan();
                var legacy = (CoreMaintenancePlan)server.CreatePlan();
                legacy.CreateOldStyle = true;
                // CoreClass is the task type that each offered entry creates.
                var packageTasks = package.UtilizeTasks.Select(t => t.CoreClass).ToList();
                var legacyTasks = legacy.UtilizeTasks.Select(t => t.CoreClass).ToList();

                // A plain BackupTask is the base of the backup tasks, not a task of its own.
                Assert.DoesNotContain(typeof(BackupTask), packageTasks);
                Assert.Contains(typeof(ExecuteAgentJobTask), packageTasks);
                Assert.DoesNotContain(typeof(ExecuteAgentJobTask), legacyTasks);
                // Tasks of later servers come back through the backup engine.
                Assert.Contains(typeof(DefragmentIndexTask), legacyTasks);
                // The legacy list has one type fewer than the package list.
                Assert.Equal(packageTasks.Count - 1, legacyTasks.Count);

                // A legacy plan's job steps may use the server's Agent subsystems.
                var tsql = legacy.MakeNew<CoreMaintenanceSubplan>().MakeNew<TSQLExecuteTask>();
                // A legacy task's AllowedSubSystem lists the server's Agent subsystems, with
                // CmdExec among them, where the package T-SQL task allows only one.
                Assert.Contains(tsql.AllowedSubSystem.Cast<SqlAgentSubSystem>(), s => s.Subsysem == "CmdExec");
            }
        }

        [Fact]
        public void SelectsDatabasesByKindListMaskAndExpression()
        {
            using (var server = standIn.NewServer())
            {
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                var task = plan.MakeNew<CoreMaintenanceSubplan>().MakeNew<CheckIntegrityTask>();
                // Sets the selection type, then returns the names that GatherDatabases resolves
                // for it from the server's database list.
                Func<DatabaseSelectionType, string[]> gather = type =>
                {
                    task.DatabaseSelectionType = type;
                    return task.GatherDatabases().Cast<string>().ToArray();
                };
                // Ten databases in all: three system and seven user.
                Assert.Equal(10, gather(DatabaseSelectionType.AllDatabases).Length);
                Assert.Equal(new[] { "master", "model", "msdb" }, gather(DatabaseSelectionType.SystemDatabases));
                Assert.Equal(new[] { "HR", "O'Brien", "Reporting", "Sales", "SalesArchive", "Staging", "Warehouse" }, gather(DatabaseSelectionType.AllUserDatabases));

                // Wildcard applies only the include masks: "Sales*" gives Sales and SalesArchive,
                // and "?R" gives the two-letter HR.
                task.IncludeMask = new ArrayList { "Sales*", "?R" };
                Assert.Equal(new[] { "HR", "Sales", "SalesArchive" }, gather(DatabaseSelectionType.Wildcard));
                // Masks also applies the exclude masks, and "*Archive" removes SalesArchive.
                task.ExcludeMask = new ArrayList { "*Archive" };
                Assert.Equal(new[] { "HR", "Sales" }, gather(DatabaseSelectionType.Masks));

                // "^S" picks Sales, SalesArchive and Staging; "ing$" excludes Staging, and the
                // "*Archive" mask, still set, excludes SalesArchive. The pattern "[" is not a
                // valid regular expression, yet it adds no names and raises no error.
                task.IncludeRegex = new ArrayList { "^S", "[" };
                task.ExcludeRegex = new ArrayList { "ing$" };
                Assert.Equal(new[] { "Sales" }, gather(DatabaseSelectionType.RegularExpression));

                // The T-SQL follows the same selection, leaving out offline and log shipping databases.
                task.ExcludeMask = new ArrayList();
                task.ExcludeRegex = new ArrayList();
                task.DatabaseSelectionType = DatabaseSelectionType.AllUserDatabases;
                // SqlBatchCommands holds the T-SQL generated for the chosen databases.
                var sql = task.SqlBatchCommands;
                Assert.Contains("DBCC CHECKDB(N'Sales')", sql);
                Assert.DoesNotContain("N'Reporting'", sql);
                Assert.DoesNotContain("N'Staging'", sql);
            }
        }

        [Fact]
        public void ElementTreeKeepsItsDataChildrenParentsAndUndo()
        {
            using (var server = standIn.NewServer())
            {
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                plan.Name = "J-A xml";
                plan.Description = "Kept through XML";
                var sub = BuildSubplan(plan);
                sub.Description = "All user databases";
                sub.NotifyEmail.Operator = "Night Shift";
                var backup = sub.AllowedItems.OfType<LiteSpeedBackupTask>().Single(t => !(t is SmartDiffTask));
                var link = backup.MakeNew<CorePlanLink>();
                link.ToTask = sub.AllowedItems.OfType<FileCleanupTask>().Single();
                link.Value = CompletionType.Completion;

                var copy = (CoreMaintenancePlan)server.CreatePlan();
                // LoadFromXML fills a new plan from the root element of the source's copied
                // document; names, descriptions, task types and their order, task settings and
                // links all survive.
                copy.LoadFromXML(plan.Copy().Document.DocumentElement);
                Assert.Equal("J-A xml", copy.Name);
                Assert.Equal("Kept through XML", copy.Description);
                var subCopy = copy.SubPlanList.Single();
                Assert.Equal(sub.Name, subCopy.Name);
                Assert.Equal("All user databases", subCopy.Description);
                Assert.Equal("Night Shift", subCopy.NotifyEmail.Operator);
                Assert.Equal(sub.AllowedItems.Select(t => t.GetType()), subCopy.AllowedItems.Select(t => t.GetType()));
                Assert.Equal(sub.AllowedItems.Select(t => ((CorePlanTask)t).Name), subCopy.AllowedItems.Select(t => ((CorePlanTask)t).Name));
                Assert.Equal("ETL - Load Warehouse", subCopy.AllowedItems.OfType<ExecuteAgentJobTask>().Single().AgentJobId);
                Assert.Equal(new ArrayList { "DBA Team" }, subCopy.AllowedItems.OfType<NotifyOperatorTask>().Single().OperatorNotify);
                // The link is found under its loaded source task, and its ToTask is the loaded
                // cleanup task, not the original.
                var linkCopy = (CorePlanLink)subCopy.AllowedItems.OfType<LiteSpeedBackupTask>().Single(t => !(t is SmartDiffTask)).AllowedItems.Single();
                Assert.Equal(CompletionType.Completion, linkCopy.Value);
                Assert.Same(subCopy.AllowedItems.OfType<FileCleanupTask>().Single(), linkCopy.ToTask);

                // A connection under a name the plan already has is refused but keeps its parent link.
                var duplicate = plan.MakeNewConnection();
                // Connection names are compared ignoring case, so the upper-cased local connection
                // name clashes; Parent is still set, while ExternalConnections stays empty.
                duplicate.Name = plan.LocalServerConnectionName.ToUpper();
                Assert.Throws<MaintenancePlanException>(() => duplicate.Parent = plan);
                Assert.Same(plan, duplicate.Parent);
                Assert.Empty(plan.ExternalConnections);
                // So does a link put into a subplan, which holds tasks only.
                var stray = new CorePlanLink { Parent = sub };
                Assert.Same(sub, stray.Parent);
                Assert.DoesNotContain(stray, sub.AllowedItems);

                // Undo brings an edited task and connection back.
                var check = sub.AllowedItems.OfType<CheckIntegrityTask>().Single();
                var name = check.Name;
                // CancelEdit restores the properties changed since BeginEdit, including Name,
                // which follows TaskName.
                check.BeginEdit();
                check.IncludeIndexes = false;
                check.TaskName = "Renamed";
                check.CancelEdit();
                Assert.True(check.IncludeIndexes);
                Assert.Equal(name, check.Name);
                var reporting = plan.MakeNewConnection();
                reporting.Name = "Reporting server";
                reporting.ServerName = "REPORTS01";
                // A connection with a new name is added to ExternalConnections when Parent is set,
                // and cancelling a later edit leaves it registered there.
                reporting.Parent = plan;
                reporting.BeginEdit();
                reporting.ServerName = "REPORTS02";
                reporting.CancelEdit();
                Assert.Equal("REPORTS01", reporting.ServerName);
                Assert.Same(reporting, plan.ExternalConnections.Single());
            }
        }
    }
}

/*
 * Round-trips maintenance plans through the server in both storage styles, package and legacy.
 * Build creates one fixed example plan, Save writes it while the test reads the resulting SQL from
 * the fixture's log past a recorded mark, and LoadPlan, Paste or CreateLike bring a plan back. Xml
 * turns any plan into a comparable string by dropping the nodes given and sorting element lists,
 * so a built plan and a loaded one can be compared as whole documents. Removal is checked through
 * the script that each style produces.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Edit;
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
    /// <summary>Save and open plans in both styles, copy and paste, remove.</summary>
    [Collection("StandIn")]
    public class PersistenceTests
    {
        // What the server assigns or a save resolves, and the time of day an expiry date is set at.
        private const string Assigned = "//SelectedDatabasesArray|//@ExpireDate|//Schedule/@ID|//Schedule/@DateCreated";
        /// <summary>
        /// Link element IDs, dropped where a plan built here is compared with one read from the
        /// server, so that the comparison does not rest on the links' identifiers.
        /// </summary>
        private const string LinkIds = "//Element[contains(@Type,'CorePlanLink')]/Property/@ID";
        // Job rows: the stand-in keeps none for a plan saved here.
        private const string JobRows = "//Schedule|//NotifyEmail";
        // What legacy job steps do not hold: positions and the backup engine's own settings.
        private const string NotInSteps = "//@Location|//@Size|//@Exclude|//@*[starts-with(name(),'LiteSpeed') or starts-with(name(),'SmartDisk')]|//TSMStorage|//ReportOptions/@LogRemote";

        private readonly StandIn standIn;

        public PersistenceTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>The example plan, with native tasks (the backup engine has no licence): one
        /// subplan checking, backing up, reindexing and cleaning up, linked (package style only),
        /// scheduled daily at 01:30 and mailing DBA Team on failure. "Nightly Backups" and
        /// "Maintenance Plan 1" on the stand-in are this plan saved once.</summary>
        private static CoreMaintenancePlan Build(CoreServer server, string name, bool legacy)
        {
            var plan = (CoreMaintenancePlan)server.CreatePlan();
            // CreateOldStyle picks the style that Save and the offered task set follow: true for
            // legacy, false for package.
            plan.CreateOldStyle = legacy;
            plan.Name = name;
            plan.Description = "Nightly maintenance of the user databases";
            // The engine is switched off here and on every task in Task, which keeps the backups
            // native; the -NativeBkUp flag in the legacy save checks this.
            plan.ReportOptions.LiteSpeedEnabled = false;
            var subplan = (CoreMaintenanceSubplan)plan.MakeNew();
            subplan.Name = "Subplan_1";
            subplan.Description = "Full backup of the user databases";
            var check = Task<CheckIntegrityTask>(subplan, 0);
            var backup = Task<LiteSpeedBackupTask>(subplan, 1);
            var reindex = Task<ReindexTask>(subplan, 2);
            var history = Task<HistoryCleanupTask>(subplan, 3);
            var cleanup = Task<FileCleanupTask>(subplan, 4);
            var tsql = Task<TSQLExecuteTask>(subplan, 5);
            check.DatabaseSelectionType = DatabaseSelectionType.AllDatabases;
            backup.DatabaseSelectionType = DatabaseSelectionType.AllUserDatabases;
            backup.ExistingBackupsAction = FileWriteMode.Overwrite;
            reindex.DatabaseSelectionType = DatabaseSelectionType.AllUserDatabases;
            reindex.ReindexPercentage = 10;
            history.OlderThanTimeUnits = 90;
            cleanup.AgeBased = true;
            cleanup.OlderThanTimeUnits = 4;
            cleanup.OlderThanTimeUnitType = TypeTimeUnit.Week;
            tsql.SqlStatementSource = "exec dbo.usp_ArchiveOrders";
            if (legacy)
                tsql.Database = "Sales"; // a job step's database; a package's T-SQL task has none
            else
            {
                Link(check, backup, CompletionType.Success);
                Link(backup, cleanup, CompletionType.Success);
                Link(backup, tsql, CompletionType.Failure);
                Link(reindex, history, CompletionType.Success);
            }
            // A package save shows this daily schedule as @freq_type = 4 and the 01:30 start as
            // @active_start_time = 13000.
            subplan.Schedule.FrequencyTypes = FreqTypes.Daily;
            subplan.Schedule.ActiveStartDate = new DateTime(2011, 3, 14);
            subplan.Schedule.ActiveStartTimeOfDay = new TimeSpan(1, 30, 0);
            subplan.Schedule.IsEnabled = true;
            subplan.NotifyEmail.Operator = "DBA Team";
            subplan.NotifyEmail.Action = CompletionAction.OnFailure;
            return plan;
        }

        /// <summary>
        /// Creates a task of type T in subplan with the backup engine off and places it on a
        /// two-column grid: index % 2 picks the column and index / 2 the row, so index 3 sits at
        /// (300, 150) and index 4 at (40, 270), each 220 by 70.
        /// </summary>
        private static T Task<T>(CoreMaintenanceSubplan subplan, int index) where T : CorePlanTask
        {
            var task = (T)subplan.MakeNew(typeof(T));
            task.LiteSpeedEnabled = false;
            task.Position = new Rectangle(40 + 260 * (index % 2), 30 + 120 * (index / 2), 220, 70);
            return task;
        }

        private static void Link(CorePlanTask from, CorePlanTask to, CompletionType value)
        {
            // A link is created as a child of its source task and then given its target and
            // completion value.
            var link = (CorePlanLink)from.MakeNew();
            link.ToTask = to;
            link.Value = value;
        }

        /// <summary>The plan as XML without the nodes given, tasks in name order (a package keeps
        /// them in run order).</summary>
        private static string Xml(CoreMaintenancePlan plan, string drop)
        {
            // Nodes are removed from the document that Copy returns; an attribute has no
            // ParentNode, so it has to be removed through its owner element, and any other node
            // through its parent.
            var doc = plan.Copy().Document;
            foreach (XmlNode node in doc.SelectNodes(drop))
            {
                var attribute = node as XmlAttribute;
                if (attribute != null)
                    attribute.OwnerElement.Attributes.Remove(attribute);
                else
                    node.ParentNode.RemoveChild(node);
            }
            // Each ElementList's children are re-appended in the ordinal order of their OuterXml;
            // AppendChild moves an existing node to the end, and ToList fixes the order first,
            // because appending while walking ChildNodes would change the list under the loop.
            foreach (XmlNode list in doc.SelectNodes("//ElementList"))
                foreach (var item in list.ChildNodes.Cast<XmlNode>().OrderBy(n => n.OuterXml, StringComparer.Ordinal).ToList())
                    list.AppendChild(item);
            return doc.OuterXml;
        }

        [Fact]
        public void SavesAPackagePlanAndOpensItAgain()
        {
            using (var server = standIn.NewServer())
            {
                var plan = Build(server, "JB package plan", false);
                var remote = plan.MakeNewConnection(); // the stand-in again, as another server
                remote.Name = "Reports";
                remote.ServerName = standIn.DataSource;
                remote.WinAuthentication = false;
                remote.Login = "planner";
                remote.Password = "secret";
                remote.Parent = plan;
                plan.SubPlanList[0].AllowedItems.OfType<TSQLExecuteTask>().Single().TaskConnectionName = "Reports";
                // The log only grows, so its length before Save marks where the SQL for this save
                // begins.
                var mark = standIn.Log().Length;
                var saved = ((IPlanEdit)plan).Save();
                Assert.False(plan.IsNew);
                Assert.Equal("JB package plan", saved.Name);
                Assert.Equal(new Guid(plan.ID), saved.ID);
                var log = standIn.Log().Substring(mark);
                // The package is stored under the plan's name and ID, followed by one Agent job
                // per subplan named plan.subplan, with failure mail to the operator, the daily
                // schedule, and a step that runs the package with the subplan enabled.
                Assert.Contains("@dtsName=N'JB package plan',@dtsID='" + plan.ID + "'", log);
                Assert.Contains("@dtsFormat=3,@dtsType=6", log);
                Assert.Contains("@job_name = N'JB package plan.Subplan_1'", log);
                Assert.Contains("@notify_level_email = 2,", log);
                Assert.Contains("@notify_email_operator_name = 'DBA Team',", log);
                Assert.Contains("@freq_type = 4,", log);
                // 01:30:00 written as hhmmss is 013000, which becomes the integer 13000.
                Assert.Contains("@active_start_time = 13000,", log);
                Assert.Contains("/SQL \"Maintenance Plans\\JB package plan\" /set \"\\Package\\Subplan_1.Disable;false\"", log);

                // Opening the saved plan has to give an unchanged plan whose remote connection
                // kept its password, and whose XML equals the saved plan's once assigned values
                // and job rows are dropped.
                var opened = (CoreMaintenancePlan)server.LoadPlan(saved);
                Assert.False(((IPlanEdit)opened).IsChanged());
                Assert.Equal("secret", opened.ConnectionList[1].Password);
                Assert.Equal(Xml(plan, Assigned + "|" + JobRows), Xml(opened, Assigned + "|" + JobRows));
            }
        }

        [Fact]
        public void SavesAPlainBackupTaskAsTheBackupTaskItStandsFor()
        {
            using (var server = standIn.NewServer())
            {
                var plan = (CoreMaintenancePlan)server.CreatePlan();
                plan.Name = "JB plain backup plan";
                // A plan with one subplan and one plain BackupTask is enough to save, and loading
                // it yields a LiteSpeedBackupTask.
                plan.MakeNew<CoreMaintenanceSubplan>().MakeNew(typeof(BackupTask));
                var opened = (CoreMaintenancePlan)server.LoadPlan(((IPlanEdit)plan).Save());
                Assert.IsType<LiteSpeedBackupTask>(opened.SubPlanList[0].AllowedItems.Single());
            }
        }

        [Fact]
        public void OpensThePackagePlanOnTheServer()
        {
            using (var server = standIn.NewServer())
            {
                var plan = (CoreMaintenancePlan)server.LoadPlan(server.MaintenancePlans.Single(p => p.Name == "Nightly Backups"));
                Assert.Equal("sa", plan.Owner);
                // The job ID is compared ignoring case, so upper or lower hex digits both match.
                Assert.Equal("7A2B4C6D-8E9F-4A1B-9C2D-3E4F5A6B7C01", plan.SubPlanList[0].JobID, true);
                // The server's plan is this example saved once, so rebuilding it under the same
                // name and dropping assigned values and link IDs has to give identical XML.
                Assert.Equal(Xml(Build(server, "Nightly Backups", false), Assigned + "|" + LinkIds), Xml(plan, Assigned + "|" + LinkIds));
            }
        }

        [Fact]
        public void SavesALegacyPlanAndOpensTheOneOnTheServer()
        {
            using (var server = standIn.NewServer())
            {
                var plan = Build(server, "JB legacy plan", true);
                var mark = standIn.Log().Length;
                // A legacy save writes plan table rows and a job step command line instead of a
                // package.
                plan.Save(false);
                var log = standIn.Log().Substring(mark);
                Assert.Contains("values (@MaintPlanID,\n N'JB legacy plan',\n N'planner',\n 0,\n N'',\n 0,\n N'Nightly maintenance of the user databases')", log);
                Assert.Contains("values (@MaintPlanID, 'All User Databases')", log);
                // Each flag traces back to Build: -RebldIdx 10 from ReindexPercentage 10,
                // -CleanHis 90DAYS from the history cleanup's 90, and -DELUNITTYPE WEEKS -DELUNIT
                // 4 from the file cleanup's four weeks.
                Assert.Contains("-CkDB -BkUpMedia DISK -BkUpDB -UseDefDir -BkExt \"bak\" -NativeBkUp -RebldIdx 10 -CleanHis 90DAYS BKUP MAINTPLN JBS -MAINTDEL -DelDeviceType DISK -DELTYPE FileBkup -DELUSEAGE -DELUNITTYPE WEEKS -DELUNIT 4", log);
                Assert.Contains("SET @CommandStr = N'exec dbo.usp_ArchiveOrders'", log);

                var opened = (CoreMaintenancePlan)server.LoadPlan(server.MaintenancePlans.Single(p => p.Name == "Maintenance Plan 1"));
                Assert.True(opened.CreateOldStyle);
                // Legacy job steps hold no positions or engine settings, so NotInSteps is dropped
                // on both sides before comparing with the server's legacy plan.
                Assert.Equal(Xml(Build(server, "Maintenance Plan 1", true), Assigned + "|" + NotInSteps), Xml(opened, Assigned + "|" + NotInSteps));
            }
        }

        [Fact]
        public void CopiesAndPastesPlansAndSubplansAndCreatesAPlanLikeAnother()
        {
            using (var server = standIn.NewServer())
            {
                var plan = Build(server, "JB copied plan", false);
                var copy = plan.Copy();
                var pasted = (CoreMaintenancePlan)server.CreatePlan();
                // A fresh package plan accepts a whole-plan copy, and after the paste its XML
                // matches the source apart from assigned values.
                Assert.True(pasted.CanPaste(copy));
                pasted.Paste(copy);
                Assert.Equal(Xml(plan, Assigned), Xml(pasted, Assigned));

                var subplanCopy = plan.SubPlanList[0].Copy();
                ((CoreMaintenanceSubplan)pasted.MakeNew()).Name = "Weekly (5)";
                var subplan = (CoreMaintenanceSubplan)pasted.MakeNew();
                // A subplan accepts a subplan copy but not a plan copy.
                Assert.False(subplan.CanPaste(copy));
                Assert.True(subplan.CanPaste(subplanCopy));
                subplan.Paste(subplanCopy);
                // The pasted subplan gets the copied name with " (1)" added because Subplan_1 is
                // already taken; the "Weekly (5)" sibling does not move that number. Its count of
                // 6 is the six tasks Build created.
                Assert.Equal(new[] { "Subplan_1", "Weekly (5)", "Subplan_1 (1)" }, pasted.SubPlanList.Select(s => s.Name));
                Assert.Equal(6, subplan.Count);
                // A legacy plan refuses a copy of a package plan.
                Assert.False(Build(server, "JB legacy copy", true).CanPaste(copy));

                var like = (CoreMaintenancePlan)server.CreateLike(server.MaintenancePlans.Single(p => p.Name == "Nightly Backups"));
                // CreateLike gives a plan in Create mode whose content matches the server plan;
                // saved under a new name, it creates its own job and schedule.
                Assert.Equal(EditMode.Create, ((IPlanEdit)like).Mode);
                Assert.Equal(Xml(Build(server, "Nightly Backups", false), Assigned + "|" + LinkIds), Xml(like, Assigned + "|" + LinkIds));
                like.Name = "JB like plan";
                var mark = standIn.Log().Length;
                ((IPlanEdit)like).Save();
                var script = standIn.Log().Substring(mark);
                Assert.Contains("@job_name = N'JB like plan.Subplan_1'", script);
                // None of these identifiers of the source, nor its name, may appear in the new
                // plan's script.
                Assert.DoesNotContain("5E1C1F0A-2B6D-4C51-9D0B-6A7E52B1C001", script);
                Assert.DoesNotContain("C4D3B2A1-6F5E-4D3C-8B2A-1F0E9D8C7B01", script);
                Assert.DoesNotContain("N'Nightly Backups'", script);
                Assert.Contains("sp_add_jobschedule", script);
                // Saved again, the copy's subplan is rebuilt in its own job, never in the source's.
                ((CoreMaintenanceSubplan)like.SubPlanList[0]).Description = "changed";
                mark = standIn.Log().Length;
                ((IPlanEdit)like).Save();
                // The log is upper-cased so that the source subplan's job ID is found whatever
                // case it is written in.
                Assert.DoesNotContain("7A2B4C6D-8E9F-4A1B-9C2D-3E4F5A6B7C01", standIn.Log().Substring(mark).ToUpperInvariant());
            }
        }

        [Fact]
        public void RemovesPlansOfBothStyles()
        {
            using (var server = standIn.NewServer())
            {
                var plan = Build(server, "JB removed plan", false);
                var saved = ((IPlanEdit)plan).Save();
                var mark = standIn.Log().Length;
                server.RemovePlan(saved);
                var log = standIn.Log().Substring(mark);
                // Removing a package plan calls sp_maintplan_delete_plan and deletes its
                // sysmaintplan_plans row, with the legacy branch behind an if 0 = 1 guard.
                Assert.Contains("exec msdb.dbo.sp_maintplan_delete_plan @plan_id = N'" + plan.ID + "'\n", log);
                Assert.Contains("delete from msdb.dbo.sysmaintplan_plans where id = N'" + plan.ID + "'\nif 0 = 1", log);

                mark = standIn.Log().Length;
                server.RemovePlan(server.MaintenancePlans.Single(p => p.Name == "Maintenance Plan 1"));
                log = standIn.Log().Substring(mark);
                // For a legacy plan the guard is if 1 = 1, and sp_delete_maintenance_plan runs
                // with that plan's ID.
                Assert.Contains("if 1 = 1\nbegin", log);
                Assert.Contains("exec msdb.dbo.sp_delete_maintenance_plan @plan_id = N'9B3F7D22-4E18-4A6C-B0F5-1C2D3E4F5002'", log);
            }
        }
    }
}

/*
 * Console sample that logs in with the three command-line arguments and lists the server's
 * maintenance plans. It then builds one subplan that checks integrity, backs up and cleans up old
 * files in that order on a daily 01:30 schedule, and prints each task's SQL. Last, it saves the
 * plan and loads it back to print what the server stored. It exits with 0 when done, or 2 when
 * fewer than three arguments are given.
 */
using System;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Edit;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.MaintenanceLink;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;

/// <summary>
/// Usage: Example.exe SERVER LOGIN PASSWORD. Describes the server and its plans, builds a plan,
/// prints each task's T-SQL, saves the plan and opens it again.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        // Arguments past the third are ignored.
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: Example.exe SERVER LOGIN PASSWORD");
            return 2;
        }
        using (var server = new CoreServer(args[0], false, args[1], args[2]))
        {
            Console.WriteLine("Server {0}, SQL Server {1}, login {2}, backup engine {3}",
                server.LocalServerConnection.ServerInfo.ServerName, server.ServerVersion, server.UserName,
                server.LocalServerConnection.ServerInfo.LiteSpeedDescription.EngineVersion);
            foreach (var p in server.MaintenancePlans)
                Console.WriteLine("  plan {0} ({1}, owner {2}, last run {3})", p.Name, p.Legacy ? "legacy" : "package", p.Owner, p.LastRunResult);

            string[] names;
            var plan = (CoreMaintenancePlan)server.CreatePlan();
            plan.Name = server.GetUniqPlanName("Example plan", out names);
            // MakeNew creates each child under its owner: the subplan under the plan and the three
            // tasks under the subplan, which is why they show up in subplan.AllowedItems below.
            var subplan = plan.MakeNew<CoreMaintenanceSubplan>();
            var check = subplan.MakeNew<CheckIntegrityTask>();
            var backup = subplan.MakeNew<LiteSpeedBackupTask>();
            var cleanup = subplan.MakeNew<FileCleanupTask>();
            check.DatabaseSelectionType = DatabaseSelectionType.AllUserDatabases;
            backup.DatabaseSelectionType = DatabaseSelectionType.AllUserDatabases;
            backup.LiteSpeedEnabled = false; // the backup engine here has no licence: native backups
            cleanup.LiteSpeedEnabled = false;
            // The cleanup task takes its folder from the backup task as it stands now; a later
            // change to the backup folder does not follow it here.
            cleanup.FolderPath = backup.DestinationAutoFolderPath;
            cleanup.FileExtension = "bak";
            cleanup.AgeBased = true;
            // Each link is created as a child of its source task, and ToTask names the next task,
            // giving the chain check, backup, cleanup.
            check.MakeNew<CorePlanLink>().ToTask = backup;
            backup.MakeNew<CorePlanLink>().ToTask = cleanup;
            subplan.Schedule.FrequencyTypes = FreqTypes.Daily;
            // The start is a time of day: 1 h 30 min, so 01:30.
            subplan.Schedule.ActiveStartTimeOfDay = new TimeSpan(1, 30, 0);
            subplan.Schedule.IsEnabled = true;
            subplan.NotifyEmail.Operator = "DBA Team";
            subplan.NotifyEmail.Action = CompletionAction.OnFailure;
            Console.WriteLine("Built {0}, valid: {1}; {2}: {3}, notify {4}", plan.Name, plan.Validate, subplan.Name, subplan.Schedule, subplan.NotifyEmail);
            // foreach casts every item to CorePlanTask and throws on any item that is not one.
            foreach (CorePlanTask task in subplan.AllowedItems)
                Console.WriteLine("-- {0}\n{1}", task.Name, task.SqlBatchCommands);

            // Save() returns the saved plan as the server lists it.
            var saved = ((IPlanEdit)plan).Save();
            // Loading from the saved plan shows what the server actually holds after the round
            // trip.
            var opened = (CoreMaintenancePlan)server.LoadPlan(saved);
            Console.WriteLine("Opened {0} ({1}):", opened.Name, opened.ID);
            foreach (var sub in opened.SubPlanList)
            {
                Console.WriteLine("  subplan {0}: {1}, notify {2}", sub.Name, sub.Schedule, sub.NotifyEmail);
                // A task's AllowedItems holds its outgoing links, so the plan built above should
                // give one link each for check and backup and none for cleanup.
                foreach (CorePlanTask task in sub.AllowedItems)
                    Console.WriteLine("    {0} ({1} link(s))", task.Name, task.AllowedItems.Count);
            }
        }
        return 0;
    }
}

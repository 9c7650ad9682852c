using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Delegates;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Xunit;

namespace Quest.MaintenancePlan.PL.Tests
{
    [Collection("StandIn")]
    public class HistoryTests
    {
        private readonly StandIn standIn;

        public HistoryTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void ReadsAPlansHistoryAndTheDetailsOfOneRun()
        {
            using (var server = standIn.NewServer())
            {
                var plan = server.MaintenancePlans.Single(p => p.Name == "Nightly Backups");
                var history = server.GetHistory(plan);
                // Two runs are on record for this plan.
                Assert.Equal(2, history.Length);
                // "Maintenance Plan 1" never ran: all plans have the same history.
                Assert.Equal(2, server.GetHistory().Length);
                var run = history.Single(h => h.Result == RunResult.Succeeded);
                Assert.Equal("Nightly Backups", run.PlanName);
                Assert.Equal("Nightly Backups.Subplan_1", run.SubplanName);
                Assert.Equal(new DateTime(2024, 1, 5, 1, 30, 0), run.StartTime);
                // The finish time is the start plus the duration: 01:30:00 plus 2 min 5 s gives
                // 01:32:05.
                Assert.Equal(new TimeSpan(0, 2, 5), run.Duration);
                Assert.Equal(new DateTime(2024, 1, 5, 1, 32, 5), run.FinishTime);

                var details = server.GetHistoryDetail(run);
                Assert.Equal(2, details.Length);
                Assert.All(details, d => Assert.True(d.Succeeded));
                Assert.Equal("Back Up Database Task (STANDIN). Databases: Sales, HR. Type: Full", details[0].Activity);
            }
        }

        [Fact]
        public void ExecutesASubplanInTheBackgroundAndStopsIt()
        {
            using (var server = standIn.NewServer())
            {
                var plan = server.MaintenancePlans.Single(p => p.Name == "Nightly Backups");
                // The caller's dialog picks the plan's only subplan job, to run in the background.
                ExecuteSubplanForm.Choose = target =>
                {
                    var dialog = (ExecuteSubplan)target;
                    dialog.Job = dialog.Jobs.Single();
                    dialog.ExecuteInBackground = true;
                    return true;
                };
                // ExecutePlan shows the dialog through the emitted type and returns a worker for
                // the chosen job.
                var worker = (ExecuteSubplan)server.ExecutePlan(plan);
                Assert.Equal("Nightly Backups.Subplan_1", worker.Job.Name);

                var done = Run(worker);
                Assert.Equal(WorkCompleteResult.Success, done.Result);
                Assert.Equal("Executing maintenance plan Nightly Backups", done.Caption);
                Assert.Contains("sp_start_job @job_id = '7A2B4C6D-8E9F-4A1B-9C2D-3E4F5A6B7C01'", standIn.Log());

                // Stopping goes through sp_stop_job with the same job id that was started.
                server.LocalServerConnection.QueryHelper.BreakExecute(worker.Job);
                Assert.Contains("exec msdb..sp_stop_job @job_id=N'7A2B4C6D-8E9F-4A1B-9C2D-3E4F5A6B7C01'", standIn.Log());
            }
        }

        /// <summary>
        /// Runs a worker as the caller does and waits for its report.
        /// </summary>
        internal static NotifyWorkCompleteArgs Run(INotifyWorker worker)
        {
            // The handler may run on another thread. done is read only after Wait succeeds, and
            // Set follows the assignment, so the value is visible.
            NotifyWorkCompleteArgs done = null;
            var completed = new ManualResetEventSlim();
            worker.WorkComplete += (sender, e) => { done = e; completed.Set(); };
            worker.Execute();
            // Waits at most 30 seconds, so a worker that never reports fails the test instead of
            // hanging it.
            Assert.True(completed.Wait(30000));
            return done;
        }

        /// <summary>
        /// Stands in for the caller's dialog (Quest.MaintenancePlan.dll,
        /// Quest.MaintenancePlan.UI.Dialogs.ExecuteSubplanForm): a type of that name is emitted once
        /// into an assembly of that name, and its EditGUI runs Choose.
        /// </summary>
        public abstract class ExecuteSubplanForm : IEditableUI
        {
            /// <summary>
            /// Static and shared by every instance. Each test sets it before the library shows the
            /// dialog.
            /// </summary>
            public static Func<object, bool> Choose;
            private readonly object target;

            protected ExecuteSubplanForm(object target)
            {
                this.target = target;
            }

            public bool EditGUI(EditModeUI editMode)
            {
                return Choose(target);
            }

            /// <summary>
            /// A static constructor runs once per AppDomain, so the dynamic assembly and type are
            /// defined only once.
            /// </summary>
            static ExecuteSubplanForm()
            {
                // Run-only access: the assembly lives in memory and is never saved.
                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Quest.MaintenancePlan"), AssemblyBuilderAccess.Run);
                var type = assembly.DefineDynamicModule("Quest.MaintenancePlan")
                    .DefineType("Quest.MaintenancePlan.UI.Dialogs.ExecuteSubplanForm", TypeAttributes.Public, typeof(ExecuteSubplanForm));
                // The emitted constructor(object) only forwards target: load this, load target,
                // call the base constructor, return.
                var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(object) }).GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_1);
                // The base constructor is protected, so the lookup needs NonPublic.
                il.Emit(OpCodes.Call, typeof(ExecuteSubplanForm).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(object) }, null));
                il.Emit(OpCodes.Ret);
                type.CreateType();
            }
        }
    }
}

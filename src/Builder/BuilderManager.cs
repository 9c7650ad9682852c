/*
 * Routes maintenance plan reads and writes to the legacy script builder or the DTS package builder
 * according to the plan's CreateOldStyle flag. It holds the plan's SyncRoot lock for the whole
 * operation. The template overload first builds the plan from a backup deployment, then writes it
 * using the same routing.
 */
using Quest.MaintenancePlan.Interfaces.BackupTemplate;
using Quest.MaintenancePlan.PL.Builder.BackupTemplateBuilder;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.ReadWriter;
using Quest.MaintenancePlan.PL.Builder.ScriptBuilder;
using Quest.MaintenancePlan.PL.Builder.ScriptBuilder.ReadWriter;
using Quest.MaintenancePlan.PL.MaintenancePlan;

namespace Quest.MaintenancePlan.PL.Builder
{
    public class BuilderManager
    {
        private readonly ScriptBuilderImpl legacyBuilder = new ScriptBuilderImpl();
        private readonly ScriptBuilderReadWriter legacyReadWriter = new ScriptBuilderReadWriter();

        private readonly DtsBuilderImpl builder = new DtsBuilderImpl();
        private readonly PackageReadWriter readWriter = new PackageReadWriter();

        /// <summary>
        /// Hide constructor 
        /// </summary>
        private BuilderManager()
        {
        }

        #region Properties

        /// <summary>
        /// Returns a fresh manager on every access, so each caller gets its own builders and
        /// read-writers rather than a shared instance.
        /// </summary>
        public static BuilderManager Instance
        {
            get
            {
                return new BuilderManager();
            }
        }
        #endregion Properties

        #region Methods

        public void Write(CoreMaintenancePlan plan)
        {
            lock (plan.SyncRoot)
            {
                if (plan.CreateOldStyle)
                {
                    legacyBuilder.BuildTo(plan, legacyReadWriter);
                }
                else
                {
                    builder.BuildTo(plan, readWriter);
                }
            }
        }

        public void Read(CoreMaintenancePlan plan)
        {
            lock (plan.SyncRoot)
            {
                if (plan.CreateOldStyle)
                {
                    legacyBuilder.BuildFrom(plan, legacyReadWriter);
                }
                else
                {
                    builder.BuildFrom(plan, readWriter);
                }
            }
        }

        //+Backup Template
        public void Write(CoreMaintenancePlan plan, object template)
        {
            // Anything that is not an IDeployment, including null, is ignored without error.
            IDeployment deployment = template as IDeployment;

            if (!ReferenceEquals(deployment, null))
            {
                lock (plan.SyncRoot)
                {
                    BackupTemplateImpl builder = new BackupTemplateImpl();

                    try
                    {
                        builder.BuildFrom(plan, new BackupTemplateReadWriter(deployment));

                        // This nested call takes the same SyncRoot lock again, which the C# lock
                        // statement allows on the thread that already owns it.
                        Write(plan);
                    }
                    catch (BuilderException ex)
                    {
                        // Ignore is thrown for Disable and RemoveOnly deployments and means there
                        // is no new plan to write, so it is swallowed and Write(plan) is skipped.
                        // Other results propagate.
                        if (ex.Result != BuilderResult.Ignore) throw;
                    }
                }
            }
        }
        //-Backup Template

        #endregion Methods
    }
}

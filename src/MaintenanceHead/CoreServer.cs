/*
 * Represents one SQL Server host through a single embedded CoreConnection, by default the local
 * instance "." with Windows authentication, and exposes the maintenance plan operations on it.
 * Plans are its children: the opening, creating and copying methods all go through Open, which
 * makes a new child with MakeNew and loads it. Listing, history, removal and refresh run through
 * the connection's QueryHelper. Most public operations wrap any exception in a
 * MaintenancePlanException that carries only the original message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Quest.MaintenancePlan.PL.Builder;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Base;
using Quest.MaintenancePlan.Interfaces.Delegates;
using Quest.MaintenancePlan.Interfaces.Edit;
using Quest.MaintenancePlan.Interfaces.Utils;

namespace Quest.MaintenancePlan.PL.MaintenanceHead
{
    public class CoreServer : ElementCollection, IMPServer
    {
        #region const
        /// <summary>
        /// Name given to the embedded connection and the local-instance server name used by the
        /// default constructor.
        /// </summary>
        private const string csLocalServerConnection = @"Local server connection";
        private const string csLocalServerName = @".";
        #endregion

        #region встроенные конструкторы 
        public CoreServer()
            : this(csLocalServerName, true, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Created at field initialization, so it exists before the constructor body runs; it is
        /// never replaced.
        /// </summary>
        private readonly CoreConnection connection = new CoreConnection();

        public CoreServer(string server, bool winAuthentication, string login, string password)
            : base(typeof(CoreMaintenancePlan))
        {
            // Parent is set first so the connection can find this server, for example in
            // AllowEditName.
            this.connection.Parent = this;
            this.connection.Name = csLocalServerConnection;
            this.connection.ServerName = server ?? string.Empty;
            this.connection.WinAuthentication = winAuthentication;
            // Under Windows authentication login and password are stored empty whatever was
            // passed; nulls become empty.
            this.connection.Login = winAuthentication ? string.Empty : login ?? string.Empty;
            this.connection.Password = winAuthentication ? string.Empty : password ?? string.Empty;
        }
        #endregion

        #region Вспомагательные функции
        internal bool isLocalConnection(string connectionName)
        {
            // True for an empty name, the constant local name, or the embedded connection's
            // current name, all compared ignoring case.
            return string.IsNullOrEmpty(connectionName) || (string.Compare(csLocalServerConnection, connectionName, true) == 0) ||
                (string.Compare(this.connection.Name, connectionName, true) == 0);
        }
        #endregion

        #region Публичні св-ва
        [Bindable(true)]
        [Browsable(true)]
        public override bool IgnoreCase
        {
            get
            {
                // Goes through ServerInfo, so it may query the server and throw if that fails.
                return !this.connection.ServerInfo.CaseSensitive;
            }
            protected internal set
            {
                base.IgnoreCase = value;
            }
        }

        //Локальное соединение
        [Browsable(true)]
        [Bindable(true)]
        public CoreConnection LocalServerConnection
        {
            get
            {
                return this.connection;
            }
        }

        [Bindable(true)]
        [Browsable(true)]
        public IMPConnection Connection
        {
            get { return this.connection; }
        }

        /// <summary>
        /// Gets list of maintenance plan.
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        public IPlan[] MaintenancePlans
		{
            // Queried from the server on every read, not cached.
            get { return this.LocalServerConnection.QueryHelper.GetMaintenanceDescription(this); }
		}

        [Bindable(true)]
        [Browsable(true)]
        public string ServerVersion
        {
            get
            {
                return this.connection.ServerVersion;
            }
        }

        [Bindable(true)]
        [Browsable(true)]
        public int ServerMajorVersion
        {
            get
            {
                return this.connection.ServerMajorVersion;
            }
        }
        
        [Bindable(true)]
        [Browsable(true)]
        public string UserName
        {
            get
            {
                return this.connection.UserName;
            }
        }
        #endregion

        #region public функции IMPServer
        public void RefreshServer()
        {
            CoreConnection currentConnection = this.LocalServerConnection;
            // Only resets; the next access reconnects and reloads server info.
            if (currentConnection != null)
                currentConnection.ResetConnection();
        }

        public string GetUniqPlanName(string prefix, out string[] list)
        {
            string res = string.Empty;
            list = null;
            if (this.LocalServerConnection != null)
            {
                // An empty prefix is replaced by the localized plan description text.
                if (string.IsNullOrEmpty(prefix))
                    prefix = ResMng.GetString("MaintenancePlanDesc");
                res = this.LocalServerConnection.QueryHelper.GetUniqPlanName(prefix, out list);
            }            
            return res;
        }

        private IHistoryItem[] ReadHistory(IPlan plan)
        {
            var list = new List<HistoryDescription>();
            var connection = this.LocalServerConnection;
            if (connection != null)
            {
                // The quotes are doubled, as SQL needs inside a string literal. Without a plan the
                // condition is an inequality against a fixed id, with a plan it is an equality
                // with plan.ID.
                string condition = ReferenceEquals(plan, null)
                    ? "<> N''00000000-0000-0000-0000-000000000000''"
                    : ScriptConsts.Format("= N''{0}''", new object[] { plan.ID });

                foreach (HistoryDescription histItem in connection.QueryHelper.ExecuteList<HistoryDescription>(
                    new object[] { condition, string.Empty }))
                {
                    list.Add(histItem);
                }
            }
            return list.ToArray();
        }
        /// <summary>
		/// Gets maintenance plan history.
		/// </summary>
        /// <returns>maintenance plan history.</returns>
		public IHistoryItem[] GetHistory()
        {
            // Unlike the overload below, exceptions here are not wrapped.
            return this.ReadHistory(null);
        }

        /// <summary>
        /// Gets maintenance plan history by <paramref name="plan"/>.
		/// </summary>
		/// <param name="plan">IPlan object</param>
		/// <returns>maintenance plan history.</returns>
        public IHistoryItem[] GetHistory(IPlan plan)
        {
            // Wrapping keeps only the message; the original exception type and stack are not
            // passed on.
            try
            {
                return this.ReadHistory(plan);
            }
            catch (Exception ex)
            {
                throw new MaintenancePlanException(ex.Message);
            }
        }

        /// <summary>
		/// Gets maintenance plan history details by <paramref name="historyItem"/>.
		/// </summary>
		/// <param name="historyItem">IHistoryItem object.</param>
		/// <returns>Returns array of maintenance plan history details.</returns>
		public IHistoryDetail[] GetHistoryDetail(IHistoryItem historyItem)
        {
            try
            {
                // Any IHistoryItem that is not a HistoryDescription fails this cast, and the error
                // is wrapped below.
                HistoryDescription historyDescription = (HistoryDescription)historyItem;
                var list = new List<HistoryDetailDescription>();
                var conn = this.LocalServerConnection;
                if (conn != null)
                {
                    string subplanName = historyDescription.SubplanName;
                    string prefix = historyDescription.PlanName + ".";
                    // The compare is case-sensitive. Example: plan "Nightly" and subplan
                    // "Nightly.Backup" give "Nightly [Backup]"; a subplan name without that prefix
                    // is replaced by the plan name alone.
                    if (subplanName.Length >= prefix.Length && string.Compare(prefix, subplanName.Substring(0, prefix.Length)) == 0)
                        subplanName = subplanName.Replace(prefix, historyDescription.PlanName + " [") + "]";
                    else
                        subplanName = historyDescription.PlanName;

                    foreach (HistoryDetailDescription histDetail in conn.QueryHelper.ExecuteList<HistoryDetailDescription>(
                        new object[] {historyDescription.PlanId,
                    ScriptConsts.SingleQuotedStr(subplanName),
                    historyDescription.SubplanId,
                    ScriptConsts.DateTimeSql(historyDescription.StartTime),
                    ScriptConsts.DateTimeSql(historyDescription.FinishTime.AddSeconds(1))}))
                    {
                        list.Add(histDetail);
                    }
                }
                return list.ToArray();
            }
            catch (Exception ex)
            {
                throw new MaintenancePlanException(ex.Message);
            }
        }

        
        /// <summary>
        /// Removes plan.
        /// </summary>
        /// <param name="plan">IPlan object.</param>
        public void RemovePlan(IPlan plan)
        {
            try 
            {
                this.connection.QueryHelper.RemovePlan(plan); 
            }
            catch (Exception ex)
            {
                throw new MaintenancePlanException(ex.Message);
            }
        }

        /// <summary>
		/// Execute maintenance plan object.
		/// </summary>
		/// <param name="plan">IPlan object.</param>
		/// <returns>Returns INotifyWorker object if successful otherwise throws Exception.</returns>
		public INotifyWorker ExecutePlan(IPlan plan)
        {
            // Returns a worker only when the dialog is confirmed and background execution chosen;
            // a foreground run executes synchronously and returns null, as do a cancelled dialog
            // and a plan that is not a MaintenanceDescription.
            ExecuteSubplan executeSubplan = null;
            try
            {
                MaintenanceDescription md = plan as MaintenanceDescription;
                if (md != null)
                {
                    executeSubplan = new ExecuteSubplan() { Parent = this, PlanDescription = md };
                    if (executeSubplan.EditGUI())
                    {
                        if (!executeSubplan.ExecuteInBackground)
                        {
                            executeSubplan.Execute();
                            executeSubplan = null;
                        }
                    }
                    else
                        executeSubplan = null;
                }
            }
            catch (Exception ex)
            {
                throw new MaintenancePlanException(ex.Message);
            }

            return executeSubplan;
        }

        /// <summary>
        /// Creates maintenance plan.
        /// </summary>
        /// <returns>Returns IPlanEdit object if successful otherwise Exception throws</returns> 
        public IPlanEdit CreatePlan()
		{
			return this.Open();
		}

        /// <summary>
        /// Creates maintenance plan from template.
        /// </summary>
        /// <param name="template">File name with templates description.</param>
        /// <returns>Returns IPlanEdit object if successful otherwise Exception throws</returns>
        public IPlanEdit CreateFromTemplate(object template)
        {
            CoreMaintenancePlan plan = (CoreMaintenancePlan) this.MakeNew();
            // The new child starts empty and the builder writes the template content into it.
            BuilderManager.Instance.Write(plan, template);
            return plan;
        }

        /// <summary>
        /// Creates maintenance plan from template.
        /// </summary>
        /// <param name="plan">IPlan object.</param>
        /// <returns>Returns IPlanEdit object if successful otherwise Exception throws</returns> 
        public IPlanEdit CreateLike(IPlan plan)
        {
            // The copy is loaded from the existing plan and then marked new, with new plan and
            // subplan ids and no jobs (given again on save), so that saving creates a separate plan.
            CoreMaintenancePlan oPlan = this.Open(plan) as CoreMaintenancePlan;
            if (oPlan != null)
            {
                oPlan.MarkNew();
                oPlan.ID = Guid.NewGuid().ToString();
                foreach (CoreMaintenanceSubplan subplan in oPlan.AllowedItems)
                {
                    subplan.ID = string.Empty;
                    subplan.JobID = string.Empty;
                }
            }
            return oPlan;
        }

        /// <summary>
        /// Loads maintenance plan.
        /// </summary>
        /// <param name="plan">IPlan object.</param>
        /// <returns>Returns IPlanEdit object if successful otherwise Exception throws</returns>
        public IPlanEdit LoadPlan(IPlan plan)
		{
			return this.Open(plan);
		}

		/// <summary>
		/// Opens maintenance plan.
		/// </summary>
		/// <returns>Returns IPlanEdit object if successful otherwise Exception throws</returns>
		public IPlanEdit Open()
		{
			return this.Open(null);
		}

        /// <summary>
        /// Opens IPlan object.
        /// </summary>
        /// <param name="plan">IPlan object.</param>
        /// <returns>Returns IPlanEdit object if successful otherwise Exception throws</returns>
        public IPlanEdit Open(IPlan plan)
        {
            // IsChanged is set before loading: a brand-new plan counts as unsaved, a loaded one
            // starts unchanged.
            CoreMaintenancePlan newPlan = (CoreMaintenancePlan)this.MakeNew();
            newPlan.IsChanged = plan == null;
            newPlan.Open(plan);
            return newPlan;
        }

        public void ConvertToLiteSpeed(IPlan plan)
        {
            // Plans that are not MaintenanceDescription are ignored.
            MaintenanceDescription md = plan as MaintenanceDescription;
            if (md != null)
            {
                CoreMaintenancePlan cmPlan = (CoreMaintenancePlan) this.Open(plan);
                string warning = cmPlan.ConvertToLiteSpeed(false);
                // The converted plan is saved even when warnings were produced; the warning is
                // thrown only after saving.
                cmPlan.Save(!cmPlan.CreateOldStyle);
                if (warning.Length > 0)
                    throw new MaintenancePlanWarning(warning);
            }
        }

        public bool UpgradePlanToLastVersion(IPlan plan)
        {
            bool needSave = false;
            // Legacy plans are never touched.
            if (!plan.Legacy)
            {
                var coreMaintenancePlan = (CoreMaintenancePlan)Open(plan);
                foreach (CoreMaintenanceSubplan msplan in coreMaintenancePlan.AllowedItems)
                {
                    foreach (CorePlanTask mtask in msplan.AllowedItems)
                    {
                        if (mtask.LiteSpeedEnabled)
                        {
                            needSave = true;
                            // The break leaves only the task loop; the outer loop keeps scanning
                            // the remaining subplans.
                            break;
                        }
                    }
                }
                if (needSave)
                    coreMaintenancePlan.Save(true);
            }

            // True exactly when the plan held a LiteSpeed-enabled task and was saved.
            return needSave;
        }

        IPlan IMPServer.Refresh(IPlan plan)
        {
            try
            {
                // Resetting first makes the query run with fresh server info; the first match is
                // returned, or null when the plan is no longer found.
                this.LocalServerConnection.ResetConnection();
                IPlan[] tmp = this.LocalServerConnection.QueryHelper.GetMaintenanceDescription(this, plan);
                return (tmp.Length > 0) ? tmp[0] : null;
            }
            catch (Exception ex)
            {
                throw new MaintenancePlanException(ex.Message);
            }
        } 
        #endregion
    }
}

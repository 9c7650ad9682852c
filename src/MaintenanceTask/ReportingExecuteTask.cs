/*
 * A reporting task whose settings are mostly kept in a ReportOptions object. Its DTS-mapped
 * properties read and write that object. Assigning Options also copies SendEmail into ReportInBody
 * and takes the plan's local server connection as the task connection. The forwarding members use
 * Options directly, so it must be assigned before they are used; LiteSpeedEnabled is the only
 * member that tolerates a null Options.
 */
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenanceHead;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
    [DatabaseMaintenanceClass(SpecificCreate.Native, @"Microsoft.SqlServer.Management.DatabaseMaintenance.ReportingTask")]
    [DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, @"Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedReportTask")]
    public class ReportingExecuteTask : SQLTaskAbstract
    {
        private ReportOptions options;
        
        public ReportingExecuteTask()
        {
            ProxyAccount = "";
        }

        protected override void Free()
        {
            base.Free();
            // Drops the reference to the options after the base cleanup.
            options = null;
        }

        public ReportOptions Options
        {
            get { return options; }
            set
            {
                // Null is accepted and leaves ReportInBody and TaskConnection unchanged.
                options = value;
                if (options != null)
                {
                    // Copied only when the options are assigned; later changes to SendEmail do not
                    // update ReportInBody.
                    ReportInBody = SendEmail;
                    TaskConnection = Options.Plan.LocalServerConnection;
                }
            }
        }

        [DtsObjectData(180, @"LocalConnectionForLogging")]
        public override string LocalConnectionForLogging { get { return TaskConnection.Name; } }

        public override bool LiteSpeedEnabled
        {
            // False without options, and the setter does nothing then, so the base constructor's
            // LiteSpeedEnabled = false has no effect.
            get { return (Options != null) && Options.LiteSpeedEnabled; }
            set
            {
                if (Options != null)
                    Options.LiteSpeedEnabled = value;
            }
        }

        [DtsObjectData(170, @"ExtendedLogging")]
        public override bool ExtendedLogging
        {
            get { return Options.LogExtendedInfo; }
            set { Options.LogExtendedInfo  = value; }
        }

        [DtsObjectData(300, @"GenerateTextReport")]
        public bool GenerateTextFileReport
        {
            get { return Options.GenerateTextFileReport; }
            set { Options.GenerateTextFileReport = value; }
        }

        [DtsObjectData(310, @"ProxyAccount")]
        public string ProxyAccount { get; set; }

        [DtsObjectData(320, @"CreateNewFile")]
        public bool CreateNewFile
        {
            get { return Options.CreateNewFile; }
            set { Options.CreateNewFile = value; }
        }

        [DtsObjectData(330, @"Path")]
        public string ReportPath
        {
            // CreateNewFile decides the target: true uses ReportPath, false uses ReportFile, so
            // CreateNewFile must be set first for a value to reach the right field.
            get {  return CreateNewFile ? Options.ReportPath : Options.ReportFile; }
            set
            {
                if (CreateNewFile)
                    Options.ReportPath = value;
                else Options.ReportFile = value;
            }
        }

        [DtsObjectData(340, @"EmailReport")]
        public bool SendEmail
        {
            get { return Options.SendEmail; }
            set { Options.SendEmail = value; }
        }

        /// <summary>
        /// Unlike most members here, this and ProfileName are stored on the task itself, not in
        /// Options.
        /// </summary>
        [DtsObjectData(350, @"ReportInBody")]
        public bool ReportInBody { get; set; }

        [DtsObjectData(360, @"ProfileName")]
        public string ProfileName { get; set; }

        [DtsObjectData(370, @"OperatorName")]
        public string AgentOperator
        {
            get { return Options.AgentOperator; }
            set { Options.AgentOperator = value; }
        }

        [DtsObjectData(380, @"LogRemote")]
        public bool LogRemote
        {
            // Server logging into remote DB
            get { return Options.LogRemote; }
            set { Options.LogRemote = value; }
        }

        [DtsObjectData(390, @"RemoteConnection")]
        public string RemoteConnectionName
        {
            get { return Options.RemoteConnectionName; }
            set { Options.RemoteConnectionName = value; }
        }
    }
}

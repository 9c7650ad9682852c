/*
 * Defines three concrete tasks built on SQLTaskAbstract. Two of them differ only in their
 * DatabaseMaintenanceClass attribute and LiteSpeed flag, which decide the class name that
 * CreationMaintenanceClass returns. The third sets up a single-row statement bound to a variable,
 * adds ResultBinding elements to the saved XML, and always names the Execute SQL task class.
 */
using System;
using System.Collections;
using System.Xml;
using Quest.MaintenancePlan.PL.Attributes;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
    /// <summary>
    /// Has only a Native attribute, so both dictionary keys give this class; LiteSpeed stays off
    /// from the base constructor.
    /// </summary>
    [DatabaseMaintenanceClass(SpecificCreate.Native, @"Microsoft.SqlServer.Management.DatabaseMaintenance.SubPlanPostExecuteTask")]
    public class SubPlanPostExecuteTask : SQLTaskAbstract
    {
        public SubPlanPostExecuteTask()
        {                     }
    }

    /// <summary>
    /// Has only a LiteSpeed attribute; the constructor turns LiteSpeed on, so the Quest assembly
    /// format is used.
    /// </summary>
    [DatabaseMaintenanceClass(SpecificCreate.LiteSpeed, @"Quest.MaintenancePlan.Tasks.DbMaintenanceLiteSpeedSubPlanPostExecuteTask")]
    public class GatherExecuteTask : SQLTaskAbstract
    {
        public GatherExecuteTask()
        {
            LiteSpeedEnabled = true;

            Name = "LiteSpeedGather";
        }

    }

    /// <summary>
    /// Заготовка под задачу которая читает данные в указанную переменную
    /// </summary>
    public class PreExecuteExecuteTask : SQLTaskAbstract
    {
        /// <summary>
        /// Each entry must be a ResultBinding, because OnSaveToDtsXML casts every item to that
        /// type.
        /// </summary>
        public ArrayList ResultBindings { get; set; }
        internal class ResultBinding
        {
            public string DtsVariableName { get; set; }
            public object ResultName { get; set; }
        }

        /// <summary>
        /// After the base attributes, appends one ResultBinding element per binding, with
        /// ResultName taken from ToString() and the DTS variable name.
        /// </summary>
        protected override void OnSaveToDtsXML(XmlDocument doc)
        {
            base.OnSaveToDtsXML(doc);
            XmlElement root = doc.DocumentElement;
            if (root != null)
            {
                foreach (ResultBinding item in ResultBindings)
                {
                    XmlElement eMain = doc.CreateElement("SQLTask", "ResultBinding", "www.microsoft.com/sqlserver/dts/tasks/sqltask");
                    root.AppendChild(eMain);

                    XmlAttribute attr = doc.CreateAttribute("SQLTask", "ResultName", "www.microsoft.com/sqlserver/dts/tasks/sqltask");
                    attr.Value = item.ResultName.ToString();
                    eMain.Attributes.Append(attr);
                    attr = doc.CreateAttribute("SQLTask", "DtsVariableName", "www.microsoft.com/sqlserver/dts/tasks/sqltask");
                    attr.Value = item.DtsVariableName;
                    eMain.Attributes.Append(attr);
                }
            }
               
        }

        public PreExecuteExecuteTask()
        {
            // The statement keeps its {0} and {1} placeholders unfilled here; its single result
            // row, column "0", is bound to the RunId variable.
            SqlStatementSource = "DECLARE @Guid UNIQUEIDENTIFIER EXECUTE msdb..sp_maintplan_open_logentry '{0}', '{1}',NULL, @Guid OUTPUT Select CONVERT(nvarchar(38),@Guid) AS RunId";
            ResultSetType = ResultSetType.ResultSetType_SingleRow;
            ResultBindings = new ArrayList {new ResultBinding {DtsVariableName = @"RunId", ResultName = @"0",},};
        }

        /// <summary>
        /// Ignores the LiteSpeed flag and the class attributes; only the assembly version comes
        /// from MsSqlTaskAssembly.
        /// </summary>
        public override string CreationMaintenanceClass()
        {
            return string.Format(@"Microsoft.SqlServer.Dts.Tasks.ExecuteSQLTask.ExecuteSQLTask, Microsoft.SqlServer.SQLTask, Version={0}, Culture=neutral, PublicKeyToken=89845dcd8080cc91",
                MsSqlTaskAssembly);
        }


    }
}

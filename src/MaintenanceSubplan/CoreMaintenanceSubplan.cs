/*
 * Models one subplan of a maintenance plan as a SQL Server Agent job, holding its schedule,
 * notification settings and an ordered list of plan tasks. The parent CoreMaintenancePlan supplies
 * the plan name, ID, owner, connection and the CreateOldStyle switch, and most members cast Parent
 * to that type, so a subplan must be attached to a plan before it is used. Data arrives from the
 * server through OnRead, from XML through OnLoadFromXML, and from the clipboard through Paste. It
 * leaves as T-SQL built by GenerateDeleteScript and GenerateScript, which read the element's
 * IsNew, IsChanged and IsDeleted flags and emit msdb procedure calls that rely on batch variables
 * such as @JobID, @MaintPlanID, @ScheduleID and @CommandStr. Old-style plans run the tasks through
 * a maintenance extended procedure, while other plans run an SSIS package step.
 */
using System;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.MaintenanceLink;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.PL.Utils.BackupInfo;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Utils;

namespace Quest.MaintenancePlan.PL.MaintenanceSubplan
{
   /// <summary>
    /// CoreMaintenanceSubplan.
   /// </summary>
   [Serializable]
   [ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.SubplanForm")]
   [ClassEditControl("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditControls.SubplanCtrl")]
   [ClassDescriptionRes("SubplanDesc")]
   [TypeConverter(typeof (PropertySorter))]
   public sealed class CoreMaintenanceSubplan : ElementCollection, ITransfer
   {
      /// <summary>
      /// csNotifications.
      /// </summary>
      public const string csNotifications = "Notifications";
      /// <summary>
      /// Server name passed to sp_add_jobserver when a new job is created, so the job is targeted
      /// at the server it is created on; LocalServer exposes the same text to other code.
      /// </summary>
      private const string localServer = "(LOCAL)";
      /// <summary>
      /// Placeholder description text that the Description setter turns into an empty string
      /// (case-insensitive), so the placeholder is never stored or scripted.
      /// </summary>
      private const string emptyDesc = "No description available.";
      /// <summary>
      /// XPath template used by OnLoadFromXML to find a link's saved XML: task type name, task
      /// name, link type name and link name fill slots 0 to 3, so a link "L1" of task "Backup"
      /// selects the Property of that link under that task's element.
      /// </summary>
      private const string toTaskPath = "ElementList/Element[@Type=\"{0}\"]/Property[@TaskName=\"{1}\"]/ElementList/Element[@Type=\"{2}\"]/Property[@Name=\"{3}\"]";

      /// <summary>
      /// LocalServer.
      /// </summary>
      public static string LocalServer
      {
         get { return localServer; }
      }

      /// <summary>
      /// The schedule, notification and delete objects are created once per subplan, never
      /// replaced, and get this subplan as Parent in OnAfterConstruction.
      /// </summary>
      private readonly CoreSchedule schedule = new CoreSchedule();
      private string owner = String.Empty;
      private bool enabled = true;
      private string category = "Database Maintenance";
      /// <summary>
      /// DateTime.MinValue marks a date not yet read from the server.
      /// </summary>
      private DateTime dateСreated = DateTime.MinValue;
      private DateTime dateModified = DateTime.MinValue;
      private DateTime dateLastRun = DateTime.MinValue;
      /// <summary>
      /// Three notification channels share one type; their Operator and Action are reached both as
      /// objects and through the flat Notify* properties that carry the data mapping attributes.
      /// </summary>
      private readonly SendNotifyOperation sendEmail = new SendNotifyOperation();
      private readonly SendNotifyOperation pageEmail = new SendNotifyOperation();
      private readonly SendNotifyOperation netSend = new SendNotifyOperation();
      private readonly NotifyOperation writeWindowsLog = new NotifyOperation();
      private readonly NotifyOperation automaticalyDelete = new NotifyOperation();

      /// <summary>
      /// CoreMaintenanceSubplan.
      /// </summary>
      public CoreMaintenanceSubplan()
         : base(typeof(CorePlanTask))
      {
         // The base is told that items are CorePlanTask, and MixClassTypes is switched on here at
         // construction, before any child is added.
         MixClassTypes = true;
      }

      /// <summary>
      /// Delete.
      /// </summary>
      public override void Delete()
      {
         // The schedule is deleted first, then the base deletes the subplan itself.
         Schedule.Delete();
         base.Delete();
      }

      /// <summary>
      /// Copy.
      /// </summary>
      /// <returns></returns>
      public Transfer Copy()
      {
         // The subplan serializes itself into a fresh XML document, and the parent plan stamps the
         // transfer with its attributes so CanPaste on another plan can check them.
         XmlDocument document = XmlHelper.CreateXmlDocument("Quest");
         OnSaveToXML(document);

         Transfer transfer = new Transfer(TransferID.Subplan, document);
         ((CoreMaintenancePlan) Parent).SetTransferAttributes(transfer);
         return transfer;
      }

      /// <summary>
      /// Paste.
      /// </summary>
      /// <param name="transfer"></param>
      public void Paste(Transfer transfer)
      {
         // BeginInit and EndInit bracket the load so that the whole XML is applied as one
         // operation; the finally block ends the init even if loading throws.
         BeginInit();
         try
         {
            XmlElement el = transfer.Document.DocumentElement;
            LoadFromXML(el);

            // After loading, CorrectName runs on this subplan and IsChanged is set so
            // GenerateScript will script the pasted content.
            CorrectName(this);
            IsChanged = true;
         }
         finally
         {
            EndInit();
         }
      }

      /// <summary>
      /// CanPaste.
      /// </summary>
      /// <param name="transfer"></param>
      /// <returns></returns>
      public bool CanPaste(Transfer transfer)
      {
         // A paste is allowed only when the parent plan accepts the transfer's attributes and the
         // transfer carries a subplan rather than another kind of item.
         CoreMaintenancePlan intParent = (CoreMaintenancePlan) Parent;
         return intParent.CheckTransferAttributes(transfer) && transfer.TransferID == TransferID.Subplan;
      }

      
      /// <summary>
      /// OnAppendChild.
      /// </summary>
      /// <param name="child"></param>
      /// <returns></returns>
      protected override bool OnAppendChild(Element child)
      {
         Type t = child.GetType();
         // Besides what the base accepts, any NotifyOperation subtype and the CoreSchedule are
         // accepted as children; these are the objects OnAfterConstruction parents to this
         // subplan.
         return typeof (NotifyOperation).IsAssignableFrom(t) || t == typeof (CoreSchedule) || base.OnAppendChild(child);
      }

      /// <summary>
      /// CheckAfterLoad.
      /// </summary>
      protected override void CheckAfterLoad()
      {
         base.CheckAfterLoad();

         // Operator names come from the parent plan's local server connection through
         // OperatorList.
         IList opList = OperatorList;
         List<string> operators = new List<string>(opList.Count);
         foreach (NamedDescription item in opList)
         {
            operators.Add(item.Name);
         }
         operators.Sort();

         // Each enabled notification whose operator is not on the server list (exact string match)
         // is reset to an empty operator with action Never, so the job is not scripted with an
         // unknown operator.
         if (NotifyEmail.Enabled && !operators.Contains(NotifyEmail.Operator))
         {
            NotifyEmail.Operator = string.Empty;
            NotifyEmail.Action = CompletionAction.Never;
         }
         if (NotifyPage.Enabled && !operators.Contains(NotifyPage.Operator))
         {
            NotifyPage.Operator = string.Empty;
            NotifyPage.Action = CompletionAction.Never;
         }
         if (NotifyNetsend.Enabled && !operators.Contains(NotifyNetsend.Operator))
         {
            NotifyNetsend.Operator = string.Empty;
            NotifyNetsend.Action = CompletionAction.Never;
         }
      }

      internal override void OnRead(CoreConnection connection)
      {
         // When no job ID is known yet the job is looked up by its full plan-qualified name;
         // otherwise by job ID. The value is passed as an sp_executesql parameter and quoted with
         // SingleQuotedStr.
         string command = String.IsNullOrEmpty(JobID) 
             ? Interfaces.Utils.ScriptConsts.Format(@"
exec sp_executesql N'exec msdb..sp_help_job @job_name=@subplan, @job_aspect = ''JOB''',
N'@subplan nvarchar(4000)',
@subplan=N{0}
", Interfaces.Utils.ScriptConsts.SingleQuotedStr(ExtendName))
             : ScriptConsts.Format(@"
exec sp_executesql N'exec msdb..sp_help_job @job_id=@subplan_id, @job_aspect = ''JOB''',
N'@subplan_id nvarchar(4000)',
@subplan_id=N{0}
", Interfaces.Utils.ScriptConsts.SingleQuotedStr(JobID));

         // QueryHelper runs the query and receives this subplan as the target object.
         connection.QueryHelper.Execute(this, command);
         // OriginalName records the name as read from the server.
         OriginalName = Name;
      }

      /// <summary>
      /// OnChangeParent.
      /// </summary>
      protected override void OnChangeParent(Element owner)
      {
         base.OnChangeParent(owner);
         // The schedule name follows ExtendName, which includes the parent plan's name, so it must
         // be refreshed whenever the parent changes.
         Schedule.Name = ExtendName;
      }

      /// <summary>
      /// Holds the IDs of schedules to drop on the next change script; it is excluded from
      /// serialization and persistence and is cleared and nulled by MarkOld once the changes are
      /// saved.
      /// </summary>
      [NonSerialized]
      [NotPersistent]
      internal List<string> RemoveSchedule;
      internal override void MarkOld()
      {
         // The schedule is marked old together with the subplan, keeping their states in step.
         base.MarkOld();
         schedule.MarkOld();
         if (RemoveSchedule != null)
         {
            RemoveSchedule.Clear();
         }
         RemoveSchedule = null;
      }

      /// <summary>
      /// The schedule is marked new with the subplan, so that it is added rather than updated.
      /// </summary>
      internal override void MarkNew()
      {
         base.MarkNew();
         schedule.MarkNew();
      }

      /// <summary>
      /// OnAfterConstruction.
      /// </summary>
      protected override void OnAfterConstruction()
      {
         // Every owned child gets this subplan as Parent here; event-log writing defaults to
         // enabled with action OnFailure, while the other notifications keep their defaults.
         base.OnAfterConstruction();

         Schedule.Parent = this;

         NotifyEmail.Parent = this;
         NotifyPage.Parent = this;
         NotifyNetsend.Parent = this;
         WriteWindowsLog.Enabled = true;
         WriteWindowsLog.Action = CompletionAction.OnFailure;
         WriteWindowsLog.Parent = this;
         AutomaticalyDelete.Parent = this;
      }

      /// <summary>
      /// GetValidate.
      /// </summary>
      /// <returns></returns>
      protected override bool GetValidate()
      {
         // Name uniqueness is checked only when the base validation passes.
         bool result = base.GetValidate();
         if (result)
         {
            string value=Name;

            
            // Names are compared case-insensitively against every other subplan of the parent
            // plan; for example "Backup" and "backup" collide and validation fails.
            foreach (CoreMaintenanceSubplan item in ((CoreMaintenancePlan)Parent).AllowedItems)
            {
               if (!ReferenceEquals(this,item))
               {
                  result = String.Compare(item.Name, value, true) != 0;
               }
               if (!result)      
               {
                  break;
               }
            }
         }
         
         return result;
      }


      protected override void OnLoadFromXML(XmlElement element)
      {
         // The base first loads the properties and child tasks from the element; the rest of this
         // method repairs links and connections against the loaded tasks.
         base.OnLoadFromXML(element);

         // Tasks are indexed by TaskName; Dictionary.Add throws ArgumentException if two tasks
         // share a name.
         Dictionary<string, CorePlanTask> tasks = new Dictionary<string, CorePlanTask>();
         ArrayList smartBackups = new ArrayList();
         bool hasBackups = false;
         CoreMaintenancePlan intParent = (CoreMaintenancePlan) Parent;

         foreach (CorePlanTask task in AllowedItems)
         {
            tasks.Add(task.TaskName, task);
            Type t = task.GetType();
            // SmartDiffTask items are collected for possible removal, and the presence of a plain
            // backup task is noted.
            if (t == typeof (SmartDiffTask))
            {
               smartBackups.Add(task);
            }
            else if (t == typeof (BackupTask) || t == typeof (LiteSpeedBackupTask))
            {
               hasBackups = true;
            }
            // A task whose connection name the plan does not recognise is moved to the plan's
            // local server connection.
            if (String.IsNullOrEmpty(intParent.CheckValidConnectionName(task.TaskConnectionName)))
            {
               task.TaskConnectionName = intParent.LocalServerConnectionName;
            }
         }

         // When steps are allowed, links were saved with only the target task's name, so each
         // link's ToTask is restored here from the XML.
         if (SubplanAllowesSteps)
         {
            foreach (CorePlanTask task in tasks.Values)
            {
               foreach (CorePlanLink link in task.AllowedItems)
               {
                   // For example task "Backup" with link "L1" fills toTaskPath with their type
                   // names and names, and the first matching node's ToTask attribute (in the XML
                   // namespace) names the target task.
                   string xPath = String.Format(toTaskPath,
                                                    task.GetType().FullName,
                                                    task.TaskName,
                                                    link.GetType().FullName,
                                                    link.Name);
                   XmlNodeList list = element.SelectNodes(xPath);
                   if (list != null && list.Count > 0)
                   {
                      XmlNode targetTask = list[0].Attributes.GetNamedItem("ToTask", XMLNameSpace);
                      if (targetTask != null)
                      {
                         // The link is locked around the assignment; tasks[...] throws
                         // KeyNotFoundException if the named target task was not loaded.
                         link.Lock();
                         link.ToTask = tasks[targetTask.Value];
                         link.Unlock();
                      }
                   }
               }
            }
         }
         else
         {
            // In a plan without steps, SmartDiffTask items are removed when a plain backup task is
            // present, and the list is cleared so the version check below does not delete them
            // again.
            if (hasBackups && smartBackups.Count > 0)
            {
               foreach (SmartDiffTask task in smartBackups)
               {
                  task.Delete();
               }
               smartBackups.Clear();
            }
         }

         // Remaining SmartDiffTask items are also removed when the local server's engine version
         // is lower than the one given here.
         if (intParent.LocalServerConnection.Engine.CompareTo(new Version("5.1.0.0")) < 0)
         {
            foreach (SmartDiffTask task in smartBackups)
            {
               task.Delete();
            }
         }
         
         // Operator checks run after loading, and the subplan is flagged changed so the loaded
         // state is scripted.
         CheckAfterLoad();
         IsChanged = true;
      }

      /// <summary>
      /// Name
      /// </summary>
      [Browsable(false)]
      [DataField("name")]
      internal string ExtendName
      {
         get
         {
            // Builds the job name "Plan.Subplan", e.g. plan "Nightly" and subplan "Backup" give
            // "Nightly.Backup".
            string result = Name;
            string newName = result;
            CoreMaintenancePlan parent = Parent as CoreMaintenancePlan;

            if (!ReferenceEquals(parent, null))
            {
                string planName = parent.Name;
                newName = String.Format("{0}.{1}", planName, result);
                // If that exceeds 128 characters the plan ID in braces replaces the plan name, and
                // if it is still too long the result is cut to 128 characters.
                if (newName.Length > MaxNameLength)
                {
                    newName = "{" + parent.ID + "}." + result;
                    if (newName.Length > MaxNameLength)
                    {
                        newName = newName.Substring(0, MaxNameLength);
                    }
                }
            }
            return newName;
         }
         set
         {
             CoreMaintenancePlan planParent = (CoreMaintenancePlan) Parent;
             // A null value is treated as empty; the setter requires a CoreMaintenancePlan parent.
             value = value ?? String.Empty;
             
             string planID = planParent.Name + ".";

               // A leading "PlanName." prefix (case-sensitive compare) is stripped, e.g.
               // "Nightly.Backup" becomes "Backup"; failing that, a leading "{planID}." prefix is
               // stripped, otherwise the value is kept whole.
               if (String.Compare(value, 0, planID, 0, planID.Length) == 0)
               {
                  value = value.Substring(planID.Length, value.Length - planID.Length);
               }
               else
               {
                  planID ="{" + planParent.ID + "}.";
                  if (String.Compare(value, 0, planID, 0, planID.Length) == 0)
                  {
                     value = value.Substring(planID.Length, value.Length - planID.Length);
                  }
               }
            Name = value;
         }
      }

      /// <summary>
      /// JobId
      /// </summary>
      [DataField("job_id")]
      public string JobID { get; set; }

      /// <summary>
      /// ID
      /// </summary>
      [ReadOnly(true)]
      [Browsable(true)]
      [DisplayNameRes(1,"ID")]
      public override string ID
      {
         get { return base.ID; }
         set { base.ID = value; }
      }

      /// <summary>
      /// Name
      /// </summary>
      [ResManager.DisplayNameRes(2, "Name")]
      [SetField("@job_name")]
      [OrderXmlAttribute]
      [Browsable(true)]
      public override string Name
      {
         get
         {
             // The stored name is validated and then cut to MaxNameLength, so the getter never
             // returns more than 128 characters.
             string result = Interfaces.Utils.ScriptConsts.ValidateName(base.Name);
             return result.Substring(0, Math.Min(result.Length, MaxNameLength));
         }     
         set
         {
             // The setter truncates to 128 characters before validating, then stores the validated
             // value.
             value = value ?? String.Empty;
             if (value.Length > MaxNameLength)
            	 value = value.Substring(0, MaxNameLength);
             base.Name = Interfaces.Utils.ScriptConsts.ValidateName(value);
         }

      }

      /// <summary>
      /// Description
      /// </summary>
      [Browsable(true)]
      [ResManager.DisplayNameRes(3, "Description")]
      [SetField("@description")]
      [DataField("description")]
      [OrderXmlAttribute(12)]
      public override string Description
      {
         get
         {
             // Reads and writes both cap the description at MaxDescriptionLength, 512 characters.
             string result = base.Description;
              return result.Substring(0, Math.Min(result.Length, MaxDescriptionLength));
         } 
         set
         {
             value = value ?? String.Empty;
             if (value.Length > MaxDescriptionLength)
                value = value.Substring(0, MaxDescriptionLength);

             // After truncation, the emptyDesc placeholder is turned into an empty string.
             if (String.Compare(value, emptyDesc, true)==0)
                value=String.Empty;
             
             base.Description = value;
         }
      }

      /// <summary>
      /// Owner
      /// </summary>
      [ReadOnly(true)]
      [Browsable(true)]
      [DisplayNameRes(4, "Owner")]
      [DataField("owner")]
      [SetField("@owner_login_name")]
      public string Owner
      {
         get { return owner; }
         set
         {
            // The setter only stores and raises OnPropertyChanged when the value differs, with
            // IgnoreCase deciding whether case counts.
            if (CompareString(owner, value, IgnoreCase) != 0)
            {
               owner = value;
               OnPropertyChanged();
            }
         }
      }

                  
      /// <summary>
      /// Category
      /// </summary>
      [ReadOnly(true)]
      [Browsable(false)]
      [SetField("@category_name")]
      [DataField("category")]
      public string Category
      {
         get { return category; }
         set
         {

            // Same change check as Owner; the default category is set in the field initializer.
            if (CompareString(category, value, IgnoreCase) != 0)
            {
                category = value;
                OnPropertyChanged();
            }
         }
      }

      /// <summary>
      /// Enabled
      /// </summary>
      [Browsable(true)]
      [OrderXmlAttribute(15)]
      [DataField("enabled")]
      [SetField("@enabled")]
      public bool Enabled
      {
         get { return enabled; }
         set
         {
            // A change notification is raised only on a real change.
            if (enabled != value)
            {
               enabled = value;
               OnPropertyChanged();
            }
         }
      }

      /// <summary>
      /// Disabled
      /// </summary>
      [Browsable(false)]
      public bool Disabled
      {
         // Inverse view of Enabled; setting it goes through the Enabled setter and its change
         // notification.
         get { return !Enabled; }
         set { Enabled = !value; }
      }

            /// <summary>
      /// DateCreated
      /// </summary>
      [ReadOnly(true)]
      [Browsable(true)]
      [DataField("date_created")]
      [DisplayNameRes(1000, "Created")]
      public DateTime DateCreated
      {
         get
         {
             return dateСreated;
         }
         set { dateСreated = value; }
      }

      /// <summary>
      /// Gets or sets the date last modified.
      /// </summary>
      /// <value>The date last modified.</value>
      [ReadOnly(true)]
      [DisplayNameRes(1001, "Last modified")]
      [Browsable(true)]
      [DataField("date_modified")]
      public DateTime DateModified
      {
         get
         {
             return dateModified;
         }
         set { dateModified = value; }
      }

      /// <summary>
      /// Gets or sets the date last executed.
      /// </summary>
      /// <value>The date last executed.</value>
      [ReadOnly(true)]
      [DisplayNameRes(1002, "Last executed")]
      [Browsable(true)]
      public DateTime DateLastRun
      {
         get
         {
             return dateLastRun;
         }
         set { dateLastRun = value; }
      }

      /// <summary>
      /// Maps the server's integer last-run date onto DateLastRun via DateTimeUtils; the setter
      /// merges the date into the current DateLastRun and keeps its time part as DateTimeUtils
      /// handles it.
      /// </summary>
      [DataField("last_run_date")]
      [Browsable(false)]
      internal int LastRunDate
      {
         get { return DateTimeUtils.DateToInt(DateLastRun); }
         set { DateLastRun = DateTimeUtils.IntToDate(DateLastRun, value); }
      }

      /// <summary>
      /// Counterpart for the time part, merged into DateLastRun in the same way.
      /// </summary>
      [DataField("last_run_time")]
      [Browsable(false)]
      internal int LastRunTime
      {
         get { return DateTimeUtils.TimeToInt(DateLastRun); }
         set { DateLastRun = DateTimeUtils.IntToTime(DateLastRun, value); }
      }

      /// <summary>
      /// Notify E-mail Operator
      /// </summary>
      [Browsable(true)]
      [Category(csNotifications)]
      [OrderXmlAttribute(10, "NotifyEmail")]
      [DisplayNameRes("EmailOperatorDesc")]
      [DescriptionRes("EmailOperatorDesc")]
      public SendNotifyOperation NotifyEmail
      {
         get { return sendEmail; }
      }

      [DataField("notify_email_operator")]
      [SetField("@notify_email_operator_name")]
      [Browsable(false)]
      internal string NotifyEmailOperator
      {
         get
         {
            // Through CheckOperator, the operator is reported as empty when the action is Never,
            // so reads and job scripts carry no operator for a silent channel.
            return CheckOperator(sendEmail);
         }
         set
         {
            sendEmail.Operator = value;
         }
      }

      /// <summary>
      /// Notify E-mail Condition
      /// </summary>
      [DataField("notify_level_email")]
      [Browsable(false)]
      [SetField("@notify_level_email")]
      public CompletionAction NotifyEmailAction
      {
         get
         {
            return sendEmail.Action;
         }
         set
         {
            sendEmail.Action = value;
         }
      }

      /// <summary>
      /// Returns an empty string for action Never and the stored operator for any other action.
      /// </summary>
      static string CheckOperator(SendNotifyOperation sendNotifyOperation)
      {
         return sendNotifyOperation.Action == CompletionAction.Never ? "" : sendNotifyOperation.Operator;
      }

      /// <summary>
      /// Notify Page Operator
      /// </summary>
      [Browsable(true)]
      [Category(csNotifications)]
      [OrderXmlAttribute(15, "NotifyPage")]
      [DisplayNameRes("PageOperatorDesc")]
      [DescriptionRes("PageOperatorDesc")]
      public SendNotifyOperation NotifyPage
      {
         get { return pageEmail; }
      }

      [DataField("notify_page_operator")]
      [SetField("@notify_page_operator_name")]
      [Browsable(false)]
      internal string NotifyPageOperator
      {
         get
         {
            // Same Never rule as the e-mail operator, applied to the pager channel.
            return CheckOperator(pageEmail);
         }
         set
         {
            pageEmail.Operator = value;
         }
      }

      /// <summary>
      /// Notify Page Condition
      /// </summary>
      [DataField("notify_level_page")]
      [SetField("@notify_level_page")]
      [Browsable(false)]
      internal CompletionAction NotifyPageAction
      {
         get
         {
            return pageEmail.Action;
         }
         set
         {
            pageEmail.Action = value;
         }
      }

      /// <summary>
      /// Notify NetSend Operator
      /// </summary>
      [Browsable(true)]
      [Category(csNotifications)]
      [OrderXmlAttribute(20, "NotifyNetsend")]
      [DisplayNameRes("NetSendOperatorDesc")]
      [DescriptionRes("NetSendOperatorDesc")]
      public SendNotifyOperation NotifyNetsend
      {
         get { return netSend; }
      }

      [DataField("notify_netsend_operator")]
      [SetField("@notify_netsend_operator_name")]
      [Browsable(false)]
      internal string NotifyNetsendOperator
      {
         get
         {
            // Same Never rule, applied to the net send channel.
            return CheckOperator(netSend);
         }
         set
         {
            netSend.Operator = value;
         }
      }


      /// <summary>
      /// Notify NetSend Condition
      /// </summary>
      [DataField("notify_level_netsend")]
      [SetField("@notify_level_netsend")]
      [Browsable(false)]
      internal CompletionAction NotifyNetsendAction
      {
         get
         {
            return netSend.Action;
         }
         set
         {
            netSend.Action = value;
         }
      }

      /// <summary>
      /// Write Event To Windows Logs
      /// </summary>
      [Browsable(true)]
      [Category(csNotifications)]
      [OrderXmlAttribute(25, "WriteWindowsLog")]
      [DisplayNameRes("WriteToWinLogDesc")]
      [DescriptionRes("WriteToWinLogDesc")]
      public NotifyOperation WriteWindowsLog
      {
         get { return writeWindowsLog; }
      }

      /// <summary>
      /// Write Event To Windows Logs Condition
      /// </summary>
      [DataField("notify_level_eventlog")]
      [SetField("@notify_level_eventlog")]
      [Browsable(false)]
      internal CompletionAction WriteWindowsLogAction
      {
         get
         {
            // Only the action is mapped for the event log, since this channel has no operator.
            return writeWindowsLog.Action;
         }
         set
         {
            writeWindowsLog.Action = value;
         }
      }

      /// <summary>
      /// Automaticaly Delete JOB
      /// </summary>
      [Browsable(false)]
      [Category(csNotifications)]
      [OrderXmlAttribute(30, "AutomaticalyDelete")]
      [DisplayNameRes("AutomaticallyDeleteJobDesc")]
      [DescriptionRes("AutomaticallyDeleteJobDesc")]
      public NotifyOperation AutomaticalyDelete
      {
         get { return automaticalyDelete; }
      }

      /// <summary>
      /// Automaticaly Delete JOB  Condition
      /// </summary>
      [DataField("delete_level")]
      [SetField("@delete_level")]
      [Browsable(false)]
      internal CompletionAction AutomaticalyAction
      {
         get
         {
            // Maps the job's delete level to the delete object's action.
            return automaticalyDelete.Action;
         }
         set
         {
            automaticalyDelete.Action = value;
         }
      }

      /// <summary>
      /// Schedule.
      /// </summary>
      [Browsable(true)]
      [Editor(typeof(CoreEditor), typeof(UITypeEditor))]
      [OrderXmlAttribute(40, "Schedule")]
      [DisplayNameRes("Schedule")]
      public CoreSchedule Schedule
      {
         get
         {
            return schedule;
         }
      }

      /// <summary>
      /// OperatorList.
      /// </summary>
      [XmlIgnoreAttribute]
      [Browsable(false)]
      public IList OperatorList
      {
         get
         {
            // A new binding list is built from the local server connection's operators on every
            // read, so callers that need it repeatedly should keep the result.
            CoreConnection connect = ((CoreMaintenancePlan)Parent).LocalServerConnection;
            return new NamedKeyValueList((IList)connect.GetOperators()).ToBindingList();
         }
      }

      [XmlIgnoreAttribute]
      [Browsable(false)]
      public bool SubplanAllowesSteps
      {
         // Steps between tasks are allowed only when the parent plan is not created old style.
         get { return !((CoreMaintenancePlan)Parent).CreateOldStyle; }
      }
      
      [XmlIgnoreAttribute]
      [Browsable(false)]
      public int MaxNameLength
      {
         get { return 128; }
      }
      
      [XmlIgnoreAttribute]
      [Browsable(false)]
      public int MaxDescriptionLength
      {
         get { return 512; }
      }

      [Browsable(false)]
      private static void GenerateIncludeScript(StringBuilder sb, CoreMaintenancePlan plan)
      {
         // Include filters are written only for the extended engine with mask or regex selection,
         // e.g. one mask Sales* gives -D followed by Mask: and the double-quoted mask, each entry
         // ending in a space.
         if (plan.ExtendEngine && (plan.DatabaseSelectionType == DatabaseSelectionType.Masks ||
                                   plan.DatabaseSelectionType == DatabaseSelectionType.Regexes))
         {
            sb.Append("-D ");
            if (plan.DatabaseSelectionType == DatabaseSelectionType.Masks)
            {
               foreach (string filer in plan.IncludeMask)
               {
                   sb.AppendFormat("{0}{1} ", "Mask:", Interfaces.Utils.ScriptConsts.DoubleQuotedStr(filer));
               }
            }
            if (plan.DatabaseSelectionType == DatabaseSelectionType.Regexes)
            {
               foreach (string filer in plan.IncludeRegex)
               {
                   sb.AppendFormat("{0}{1} ", "Regex:", Interfaces.Utils.ScriptConsts.DoubleQuotedStr(filer));
               }
            }
         }
      }

      
      private static void GenerateExcludeScript(StringBuilder sb, CoreMaintenancePlan plan)
      {
           // Exclusion arguments are delegated to CorePlanTask.GenerateExcludeScript with the
           // plan's selection settings and connection.
           CorePlanTask.GenerateExcludeScript(sb, plan.ExtendEngine,
                                                 plan.DatabaseSelectionType, plan.Ordered, 
                                                 plan.LocalServerConnection,
                                                 plan.Exclude, plan.ExcludeMask, 
                                                 plan.ExcludeRegex);
      }
        internal string SqlBatchCommands()
         {
            // The plan needs an ID for the -PlanID argument; when it has none, an upper-case GUID
            // is created and stored on the plan.
            CoreMaintenancePlan plan = ((CoreMaintenancePlan) Parent);
            bool extendEngine = plan.ExtendEngine;
            string id = plan.ID;
            if (String.IsNullOrEmpty(id))
            {
               id = Guid.NewGuid().ToString().ToUpper();
               ((CoreMaintenancePlan)Parent).ID = id;
            }
            StringBuilder sb = new StringBuilder();

            GenerateIncludeScript(sb, plan);

            // Arguments are built from include filters, then each task except TSQLExecuteTask,
            // then exclusions; T-SQL tasks run as separate job steps instead.
            foreach (CorePlanTask task in AllowedItems)
            {
                Type taskType = task.GetType();
                if(taskType != typeof(TSQLExecuteTask))
               task.GetScript(sb);
            }

            GenerateExcludeScript(sb, plan);

            // The extended engine chooses the extended procedure, otherwise xp_sqlmaint, and the
            // whole "-PlanID id ..." argument text is passed as one quoted N string.
            return String.Format("execute master.dbo.{0} N{1}",
                                 extendEngine ? "xp_slssqlmaint" : "xp_sqlmaint", 
                                 Interfaces.Utils.ScriptConsts.SingleQuotedStr(String.Format("-PlanID {0} ", id) + sb));
         }

      
      private void MakeJob(StringBuilder sql, int index, int nextStep, SubSystemType subSystem, CorePlanTask task)
      {
         // Adds job step index to @JobID using the command already in @CommandStr; the step name
         // is "Name [index]", e.g. "Backup [2]".
         sql.AppendFormat("execute @retCode = msdb.dbo.sp_add_jobstep @job_id = @JobID,\n");
         sql.AppendFormat(" @step_id = {0},\n", index);
         sql.AppendFormat(" @step_name = N{0},\n", ScriptConsts.SingleQuotedStr(String.Format("{0} [{1}]", Name, index)));
         sql.AppendFormat(" @command = @CommandStr,\n");
         sql.AppendFormat(" @subsystem = N{0},\n", ScriptConsts.SingleQuotedStr(subSystem.ToString()));
         // With a nextStep above zero, both success and failure go to that step (action 4); with
         // nextStep 0 the step ends the job, reporting success (1) or failure (2).
         sql.AppendFormat(" @on_success_action = {0},\n", nextStep > 0 ? 4 : 1);
         sql.AppendFormat(" @on_success_step_id = {0},\n", nextStep);
         sql.AppendFormat(" @on_fail_action = {0},\n", nextStep > 0 ? 4 : 2);
         sql.AppendFormat(" @on_fail_step_id = {0},\n", nextStep);
         if (task != null)
         {
            // A task may add its own sp_add_jobstep arguments here, before the fixed retry and
            // priority values that close the call.
            task.GenerateAdditionalScript(sql);
         }
         sql.AppendFormat(" @retry_attempts = {0},\n", 0);
         sql.AppendFormat(" @retry_interval = {0},\n", 0);
         sql.AppendFormat(" @os_run_priority = {0}\n", 0);
         // The shared rollback script follows this statement, as after every statement this class
         // emits.
         sql.AppendLine(ElementMapping.csRollbackScript);
      }

      private void GenerateOneStepScript(StringBuilder sql)
      {
         // Nothing is emitted unless the subplan is new or changed.
         if (IsNew || IsChanged)
         {
            int index = 1;
            bool liteSpeedEnabled = false;
            bool extendEngine = false;
            List<CorePlanTask> list = new List<CorePlanTask>();
            StringBuilder itemString = new StringBuilder();
            // Non-T-SQL tasks are merged into one maintenance command, recording whether any needs
            // the extended engine or its LiteSpeedEnabled flag; T-SQL tasks are kept aside for
            // their own steps.
            foreach (CorePlanTask task in AllowedItems)
            {
                Type taskType = task.GetType();

                if (taskType != typeof(TSQLExecuteTask))
                {
               task.GetScript(itemString);
               liteSpeedEnabled |= task.LiteSpeedEnabled;
               extendEngine |= task.ExtendEngine;
            }
                else
                {
                    list.Add(task);
                }
            }
            if (itemString.Length > 0)
            {
               CoreMaintenancePlan plan = Parent as CoreMaintenancePlan;
               if (plan != null)
               {
                  StringBuilder command = new StringBuilder();
                  // The single command is built from include filters, task arguments, the plan's
                  // report options and exclusions, in that order.
                  GenerateIncludeScript(command, plan);
                  command.Append(itemString.ToString());
                  plan.ReportOptions.GetScript(this, command);
                  GenerateExcludeScript(command, plan);
                  // The text is escaped twice because it sits in a quoted argument inside the
                  // N'...' literal assigned to @CommandStr; @MaintPlanID is joined in at run time.
                  sql.AppendFormat("set @CommandStr = N'execute master..{0} N''-PlanID \"' + @MaintPlanID + N'\"", extendEngine ? "xp_slssqlmaint" : "xp_sqlmaint").Append(ScriptConsts.EscapeString(ScriptConsts.EscapeString(" " + command.ToString())));
                  if (extendEngine)
                  {
                     // The extended engine also receives -CollectStats and the job ID as subplan
                     // ID, again joined from a batch variable.
                     sql.AppendLine(" -CollectStats -SubplanID \"' + @JobID + '\"''' + ");
                  }
                  else
                  {
                     sql.AppendLine("''' + ");
                  }

                  // Any database info text is appended to @CommandStr as a quoted literal;
                  // otherwise an empty literal closes the expression.
                  string databaseInfo = DatabaseInfoGenerator.DatabaseInfo(this);
                  if (!String.IsNullOrEmpty(databaseInfo))
                  {
                     sql.Append("'");
                     sql.Append(databaseInfo);
                     sql.AppendLine("'");
                  }
                  else
                  {
                     sql.AppendLine("''");
                  }

                  // index++ passes 1 and leaves index at 2, so with T-SQL tasks pending the first
                  // step goes to step 2, and otherwise it ends the job.
                  MakeJob(sql, index++, list.Count > 0 ? index : 0, SubSystemType.TSQL, null);
               }
            }
            if (list.Count > 0)
            {
               // Each T-SQL task gets the next step number and chains to the one after; e.g. with
               // the merged step at 1 and two T-SQL tasks, lastStep is 3, step 2 goes to 3, and
               // step 3 ends the job.
               int lastStep = index + list.Count - 1;
               foreach (CorePlanTask item in list)
               {
                  int nextStep = index + 1 > lastStep ? 0 : index + 1;
                  // The task writes its command script before its step is added, so the step picks
                  // up that task's command.
                  item.GenerateCommandScript(sql);
                  MakeJob(sql, index++, nextStep, item.SubSystemType, item);
               }
            }
         }
      }

      internal override void GenerateDeleteScript(StringBuilder sql)
      {
          CoreMaintenancePlan plan = Parent as CoreMaintenancePlan;

          // A subplan never saved has nothing on the server to delete, and without a plan parent
          // no script is produced.
          if (IsNew || plan==null) 
             return;

         if (IsDeleted)
         {
            CoreConnection connection = plan.LocalServerConnection;

            // Old-style deletion unlinks the job from the plan and then drops the job; servers
            // with major version above 7 use the procedure, older ones delete the row directly.
            // Without a connection nothing is written.
            if (plan.CreateOldStyle)
            {
               if (connection != null)
               {
                  if (connection.ServerMajorVersion > 7)
                  {
                     sql.AppendFormat("execute @retCode = msdb.dbo.sp_delete_maintenance_plan_job @plan_id = @MaintPlanID, @job_id = {0}\n", ScriptConsts.GuidToID(JobID));
                  }
                  else
                  {
                     sql.AppendFormat("delete from msdb.dbo.sysdbmaintplan_jobs where plan_id = @MaintPlanID and job_id = {0}\n", ScriptConsts.GuidToID(JobID));
                  }
                  sql.AppendLine(ElementMapping.csRollbackScript);
                  sql.AppendFormat("execute @retCode = msdb.dbo.sp_delete_job @job_id = {0}\n", ScriptConsts.GuidToID(JobID));
                  sql.AppendLine(ElementMapping.csRollbackScript);

                  return;
               }
            }
            else
            {
               // Plans that are not old style remove the subplan by its ID through the maintenance
               // plan procedure.
               sql.AppendFormat("execute @retCode = msdb..sp_maintplan_delete_subplan N{0}\n", ScriptConsts.GuidToID(ID));
               sql.AppendLine(ElementMapping.csRollbackScript);
            }
         }
         else if (IsChanged)
         {
            // For a changed subplan all job steps are removed (step_id 0 means all steps) so
            // GenerateScript can add them again.
            sql.AppendFormat("execute @retCode = msdb.dbo.sp_delete_jobstep @job_id = {0}, @step_id = {1}\n", ScriptConsts.GuidToID(JobID), 0);
            sql.AppendLine(ElementMapping.csRollbackScript);

            if (RemoveSchedule != null && RemoveSchedule.Count > 0)
            {
               // Each schedule ID recorded in RemoveSchedule gets its delete script.
               foreach (string scheduleID in RemoveSchedule)
               {
                  Schedule.DeleteScript(sql, scheduleID);
               }
            }
            if (plan.CreateOldStyle)
            {
               // In old style every task is marked new so it is scripted again as a fresh step.
               foreach (CorePlanTask task in AllowedItems)
               {
                  task.IsNew = true;
               }
            }
         }
      }


      internal override void GenerateScript(StringBuilder sql)
      {
         if (IsNew || IsChanged)
         {
            CoreMaintenancePlan plan = (CoreMaintenancePlan)Parent;
            if (IsNew)
            {
               // @JobID is reset to null so sp_add_job creates a new job and returns its ID
               // through the output parameter; an existing job is addressed by its stored JobID
               // instead.
               sql.AppendLine("set @JobID = null");
               sql.AppendFormat("execute @retCode = msdb.dbo.sp_add_job @job_id = @JobID output,\n");
               sql.AppendFormat(" @job_name = N{0},\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(ExtendName));
            }
            else
            {
               sql.AppendFormat("set @JobID = {0}\n", Interfaces.Utils.ScriptConsts.GuidToID(JobID));
               sql.AppendFormat("execute @retCode = msdb.dbo.sp_update_job @job_id = @JobID,\n");
               sql.AppendFormat(" @new_name = N{0},\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(ExtendName));
            }
            sql.AppendFormat(" @enabled = {0},\n", Enabled ? 1 : 0);
            sql.AppendFormat(" @description = N{0},\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(Description));
            sql.AppendFormat(" @category_name = N{0},\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(Category));
            // The job owner is taken from the plan, not from the subplan's Owner property.
            sql.AppendFormat(" @owner_login_name = N{0},\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(plan.Owner));
            // Notification levels are written as the integer values of their CompletionAction, and
            // operator names go through the Never rule of CheckOperator.
            sql.AppendFormat(" @notify_level_email = {0},\n", (int)NotifyEmail.Action);
            sql.AppendFormat(" @notify_level_netsend = {0},\n", (int)NotifyNetsend.Action);
            sql.AppendFormat(" @notify_level_page = {0},\n", (int)NotifyPage.Action);
            sql.AppendFormat(" @notify_email_operator_name = {0},\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(NotifyEmailOperator));
            sql.AppendFormat(" @notify_netsend_operator_name = {0},\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(NotifyNetsendOperator));
            sql.AppendFormat(" @notify_page_operator_name = {0},\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(NotifyPageOperator));
            sql.AppendFormat(" @notify_level_eventlog = {0},\n", (int)WriteWindowsLog.Action);
            sql.AppendFormat(" @delete_level = {0}\n", (int)AutomaticalyDelete.Action);
            sql.AppendLine(ElementMapping.csRollbackScript);
            // The schedule is scripted right after the job exists, because later statements use
            // @JobID, and the subplan update uses @ScheduleID. It takes the job's final name.
            Schedule.Name = ExtendName;
            Schedule.GenerateScript(sql);
            if (IsNew)
            {
               // A new job is assigned to the local server, and in old style it is registered
               // against @MaintPlanID in the maintenance plan jobs table.
               sql.AppendFormat("execute @retCode = msdb.dbo.sp_add_jobserver @job_id = @JobID, @server_name = N{0}\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(localServer));
               sql.AppendLine(ElementMapping.csRollbackScript);

               if (plan.CreateOldStyle)
               {
                  sql.AppendFormat("insert into msdb.dbo.sysdbmaintplan_jobs (plan_id, job_id) values (@MaintPlanID, @JobID)\n");
                  sql.AppendLine(ElementMapping.csRollbackScript);
               }
            }
            if (!plan.CreateOldStyle)
            {
               // Plans that are not old style record the subplan with its job and @ScheduleID,
               // which the schedule script has to set earlier in the batch.
               sql.AppendFormat("execute @retCode = msdb..sp_maintplan_update_subplan \n");
               sql.AppendFormat(" @subplan_id = {0},\n", Interfaces.Utils.ScriptConsts.GuidToID(ID));
               sql.AppendFormat(" @plan_id = @MaintPlanID,\n");
               sql.AppendFormat(" @name = N{0},\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(Name));
               sql.AppendFormat(" @description = N{0},\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(Description));
               sql.AppendFormat(" @job_id = @JobID,\n");
               sql.AppendFormat(" @schedule_id = @ScheduleID,\n");
               sql.AppendFormat(" @allow_create = 1,\n");
               sql.AppendFormat(" @msx_job_id = null\n");
               sql.AppendLine(ElementMapping.csRollbackScript);

               sql.AppendFormat("execute @retCode = msdb.dbo.sp_add_jobstep @job_id = @JobID,\n");
               sql.AppendFormat(" @step_name=N{0},\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(Name));
               sql.AppendFormat(" @step_id=1,\n");
               sql.AppendFormat(" @subsystem=N'SSIS',\n");
               // Step 1 runs the plan's SSIS package with the subplan enabled; e.g. plan
               // "Nightly", subplan "Backup" gives /SQL "Maintenance Plans\Nightly" and /set
               // "\Package\Backup.Disable;false", with the server taken from the Agent token.
               string command = Interfaces.Utils.ScriptConsts.Format("/Server \"$(ESCAPE_NONE(SRVR))\" /SQL \"Maintenance Plans\\{0}\" /set \"\\Package\\{1}.Disable;false\"",
                                                                     plan.Name, Name);
               sql.AppendFormat(" @command=N{0}\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(command));
               sql.AppendLine(ElementMapping.csRollbackScript);

               // A second T-SQL step is added only when database info text exists; the method then
               // returns, because the package performs the tasks.
               command = DatabaseInfoGenerator.DatabaseInfo(this);
               if (!String.IsNullOrEmpty(command))
               {
                  sql.AppendFormat("execute @retCode = msdb.dbo.sp_add_jobstep @job_id = @JobID,\n");
                  sql.AppendFormat(" @step_name=N'Quest db info',\n");
                  sql.AppendFormat(" @step_id=2,\n");
                  sql.AppendFormat(" @subsystem=N'TSQL',\n");
                  sql.AppendFormat(" @command=N{0}\n", Interfaces.Utils.ScriptConsts.SingleQuotedStr(command));
                  sql.AppendLine(ElementMapping.csRollbackScript);
               }
               return;
            }

            IList<Element> list = AllowedItems;
            if (SubplanAllowesSteps)
            {
               // In this branch tasks are numbered by position, starting at "1", and each task
               // scripts itself.
               for (int i = 0; i < list.Count; i++)
               {
                  ((CorePlanTask)list[i]).ID = (i + 1).ToString();
               }
               foreach (CorePlanTask item in list)
               {
                  item.GenerateScript(sql);
               }
            }
            else
            {
               // Otherwise each task's ID becomes its name, and all tasks are scripted through
               // GenerateOneStepScript.
               foreach (ElementNamed item in list)
               {
                  item.ID = item.Name;
               }
               GenerateOneStepScript(sql);
            }
         }
      }
   }
}

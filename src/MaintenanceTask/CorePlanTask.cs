/*
 * Models one SQL Server maintenance-plan task and handles the database and object selection that
 * drives it. The selection state (selection type, include and exclude masks and regexes, exclude
 * flags, ordering, chosen databases and tables) lives in fields, except in old-style plans, where
 * most of it is read from and written to the owning Plan. GetDatabaseList, CheckExclude and
 * GenerateBatchCommands turn that state into a concrete database list and a per-database T-SQL
 * batch, built through virtual header, step and tail hooks that subclasses fill in. GenerateScript
 * emits the sp_add_jobstep or sp_update_jobstep call for the Agent job, and SetScript parses
 * -Exclude and -D command options back into the same state. The DTS XML load and save overrides
 * bring older files up to the current exclude flags and expand implicit selections before the base
 * class persists them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Loggining;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.ClientSide;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.DynamicCode;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.MaintenanceLink;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.ResManager;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.Objects;

namespace Quest.MaintenancePlan.PL.MaintenanceTask
{
    [Serializable, ClassEditGUI("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.EditForms.CoreEditUI")]
    public class CorePlanTask : CoreSQLTask
    {
        /// <summary>
        /// Win32 wildcard matcher from shlwapi, used for every Mask-style include and exclude test;
        /// it returns true when the database name matches a pattern such as "db*" or "sales_??".
        /// </summary>
        [DllImport(@"shlwapi.dll", CharSet = CharSet.Auto, EntryPoint = @"PathMatchSpecW")]
        public static extern bool PathMatchSpec(string pszFile, string pszSpec);

        /// <summary>
        /// The default exclude mode
        /// </summary>
        public const ExcludeMode defaultExcludeMode = ExcludeMode.IgnoreOffline | ExcludeMode.IgnoreLogShipping
                                                       | ExcludeMode.IgnoreMirrorDestination
                                                       | ExcludeMode.ReadOnly;

        /// <summary>
        /// Backing list for SelectedDatabases in new-style plans; readonly because the setters copy
        /// items into it rather than replace it.
        /// </summary>
        private readonly ArrayList selectedDatabases = new ArrayList();
        /// <summary>
        /// Backing list for SelectedTables, always owned by the task itself, even in old-style
        /// plans.
        /// </summary>
        private readonly ArrayList selectedTables = new ArrayList();
        private DatabaseSelectionType databaseSelectionType;
        /// <summary>
        /// Invalid means no object type has been chosen yet; GetValidate rejects it when table
        /// selection applies.
        /// </summary>
        private ObjectSelectionType objectTypeSelection = ObjectSelectionType.Invalid;
        /// <summary>
        /// The raw permission flags below are combined with CreateOldStyle in their property
        /// getters, so old-style plans never allow connection or table selection regardless of
        /// these values.
        /// </summary>
        private bool taskAllowesConnection = true;
        private bool taskAllowesDatbaseSelection = true;
        private bool taskAllowesTableSelection = true;
        private TableSelectionType tableSelectionType;

        private bool enabled = true;
        private bool ordered;
        private SubSystemType subSystemType = SubSystemType.TSQL;
        /// <summary>
        /// Backing value for Exclude; the getter ignores it in old-style plans and reads
        /// Plan.Exclude instead.
        /// </summary>
        private ExcludeMode exclude = defaultExcludeMode;
        /// <summary>
        /// The four include and exclude pattern lists are owned here for new-style plans; their
        /// setters clear and refill them in place.
        /// </summary>
        private readonly ArrayList excludeMask = new ArrayList();
        private readonly ArrayList excludeRegex = new ArrayList();
        private readonly ArrayList includeMask = new ArrayList();
        private readonly ArrayList includeRegex = new ArrayList();

        /// <summary>
        /// Passes CorePlanLink to the base class as the item type, which is the type GenerateScript
        /// casts each outgoing link to.
        /// </summary>
        public CorePlanTask()
            : base(typeof (CorePlanLink))
        {
        }

        /// <summary>
        /// Short display text for each database selection type, used by DatabaseTypeDescription and
        /// PropertyToString; indexing with a type not among these seven keys throws
        /// KeyNotFoundException.
        /// </summary>
        [NonSerialized, NotPersistent]
        private static readonly Dictionary<DatabaseSelectionType, string> valueSelectionType =
            new Dictionary<DatabaseSelectionType, string>
            {
                {DatabaseSelectionType.None, ResMng.GetString("SelectoneormoreShot")},
                {DatabaseSelectionType.AllDatabases, ResMng.GetString("AlldatabasesShot")},
                {DatabaseSelectionType.SystemDatabases, ResMng.GetString("SystemdatabasesShot")},
                {DatabaseSelectionType.AllUserDatabases, ResMng.GetString("AlluserdatabasesShot")},
                {DatabaseSelectionType.Wildcard, ResMng.GetString("MatchingWildcardShort")},
                {DatabaseSelectionType.Regex, ResMng.GetString("MatchingRegexShort")},
                {
                    DatabaseSelectionType.SpecifiedDatabases,
                    ResMng.GetString("SpecificdatabasesShot")
                }
            };

        /// <summary>
        /// The three object-type choices offered for table selection: tables and views together,
        /// tables only, views only.
        /// </summary>
        [NonSerialized, NotPersistent]
        private static readonly NamedDescription[] objectTypeList = {
                                                                        new NamedDescription(ResMng.GetString("TablesAndViews"), ObjectSelectionType.TableView), 
                                                                        new NamedDescription(ResMng.GetString("Table"), ObjectSelectionType.Table), 
                                                                        new NamedDescription(ResMng.GetString("View"), ObjectSelectionType.View), 
                                                                    };

        /// <summary>
        /// Maps the named tokens accepted after -Exclude to their flags; SetScript ORs the flag in
        /// when a token matches exactly, and passes any other token to ParseMask as a Mask: or
        /// Regex: pattern.
        /// </summary>
        [NonSerialized, NotPersistent]
        private static readonly Dictionary<string, ExcludeMode> excludeHash = new Dictionary<string, ExcludeMode>
        {
            {"Offline", ExcludeMode.IgnoreOffline},
            {"Selected", ExcludeMode.IgnoredSelected},
            {"LogShippng", ExcludeMode.IgnoreLogShipping},
            {"IgnoreReplica", ExcludeMode.IgnoreReplica},
            {"Primary", ExcludeMode.Primary},
            {"Secondary", ExcludeMode.Secondary},
            {"ReadOnly", ExcludeMode.ReadOnly}
        };

        /// <summary>
        /// Fills resultDatabase with the names from descriptions that match selectionType, then,
        /// when removeExclude is set, drops every name matched by an exclude mask or regex. For
        /// SpecifiedDatabases the list is taken as already filled and is only filtered. The Exclude
        /// flags are not consulted here; only the four lists are.
        /// </summary>
        public static void GetDatabaseList(ArrayList descriptions, DatabaseSelectionType selectionType,
                                           ArrayList includeMask, ArrayList includeRegex,
                                           ArrayList excludeMask, ArrayList excludeRegex,
                                           ArrayList resultDatabase, bool removeExclude)
        {
            // Only computed selection types rebuild the list; SpecifiedDatabases keeps the
            // caller's names untouched.
            if (selectionType != DatabaseSelectionType.SpecifiedDatabases)
            {
                resultDatabase.Clear();

                switch (selectionType)
                {
                    case DatabaseSelectionType.AllDatabases:
                        foreach (DatabaseDescription databaseProp in descriptions)
                        {
                            resultDatabase.Add(databaseProp.Name);
                        }
                        break;
                    case DatabaseSelectionType.SystemDatabases:
                        foreach (DatabaseDescription databaseProp in descriptions)
                        {
                            if (databaseProp.IsSystem)
                                resultDatabase.Add(databaseProp.Name);
                        }
                        break;
                    case DatabaseSelectionType.AllUserDatabases:
                        foreach (DatabaseDescription databaseProp in descriptions)
                        {
                            if (!databaseProp.IsSystem)
                                resultDatabase.Add(databaseProp.Name);
                        }
                        break;
                    // A database is added once, on the first include mask that matches, so
                    // overlapping masks such as "db*" and "db1" still yield "db1" a single time.
                    case DatabaseSelectionType.Wildcard:
                        foreach (DatabaseDescription db in descriptions)
                        {
                            foreach (string m in includeMask)
                            {
                                // Blank masks are skipped so an empty entry in the list cannot
                                // match or fail anything.
                                if (string.IsNullOrEmpty(m)) 
                                    continue;
                                if (PathMatchSpec(db.Name, m))
                                {
                                    resultDatabase.Add(db.Name);
                                    break;
                                }
                            }
                        }
                        break;
                    case DatabaseSelectionType.Regex:
                        // Each include pattern is compiled once up front; a pattern that fails to
                        // compile becomes null and is skipped below instead of aborting the whole
                        // selection.
                        Regex[] regexs = new Regex[includeRegex.Count];
                        for (int i = 0; i < regexs.Length; i++)
                        {
                            try
                            {
                                regexs[i] = new Regex(includeRegex[i].ToString());
                            }
                            catch
                            {
                                regexs[i] = null;
                            }
                        }

                        foreach (DatabaseDescription db in descriptions)
                        {
                            foreach (Regex r in regexs)
                            {
                                if (r == null) 
                                    continue;
                                if (r.IsMatch(db.Name))
                                {
                                    resultDatabase.Add(db.Name);
                                    break;
                                }
                            }
                        }
                        break;
                }
            }

            // Exclusion runs for every selection type, including SpecifiedDatabases.
            if (removeExclude)
            {
                // Exclude regexes are compiled the same way as include regexes: invalid ones
                // become null and are ignored.
                Regex[] regexs = new Regex[excludeRegex.Count];
                for (int i = 0; i < excludeRegex.Count; i++)
                {
                    try
                    {
                        regexs[i] = new Regex(excludeRegex[i].ToString());
                    }
                    catch
                    {
                        regexs[i] = null;
                    }
                }

                // Walks backwards so RemoveAt does not shift the entries still to be visited; with
                // ["a","b","c"] and "b" excluded, removing index 1 leaves index 0 unchanged for
                // the next pass.
                for (int i = resultDatabase.Count - 1; i > -1; i--)
                {
                    bool result = false;
                    string db = resultDatabase[i].ToString();

                    foreach (string m in excludeMask)
                    {
                        if (string.IsNullOrEmpty(m)) 
                            continue;
                        if (PathMatchSpec(db, m))
                        {
                            result = true;
                            break;
                        }
                    }

                    // Regexes are only tried when no mask has already marked the name for removal.
                    if (!result)
                    {
                        foreach (Regex r in regexs)
                        {
                            if (r == null) 
                                continue;
                            if (r.IsMatch(db))
                            {
                                result = true;
                                break;
                            }
                        }
                    }

                    if (result)
                        resultDatabase.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Appends the exclude clause built by SqlBackupBuilder to sb, but only when extendEngine
        /// is true; otherwise sb is left as it was.
        /// </summary>
        public static void GenerateExcludeScript(StringBuilder sb, bool extendEngine, DatabaseSelectionType databaseSelectionType, bool ordered,
                                                 CoreConnection connection, ExcludeMode exclude,
                                                 ArrayList excludeMaskList, ArrayList excludeRegexList)
        {
            if (extendEngine)
            {
                var procedure = new SqlBackupBuilder();
                procedure.AppendExcludeMode(ordered, exclude, excludeMaskList, excludeRegexList, connection.Engine);
                sb.Append(procedure.ToString());
            }
        }

        #region Operation methods

        /// <summary>
        /// Returns table selection to its neutral state: tables and views, all objects, no explicit
        /// table names. It writes the fields directly, so no property-change notification is
        /// raised.
        /// </summary>
        private void ResetTableSelection()
        {
            objectTypeSelection = ObjectSelectionType.TableView;
            tableSelectionType = TableSelectionType.All;
            selectedTables.Clear();
        }

        /// <summary>
        /// After loading, clears the table selection when the single specified database no longer
        /// exists on the connection, because the saved table names would refer to a missing
        /// database. It applies only when exactly one database is specified and table selection is
        /// allowed.
        /// </summary>
        protected override void CheckAfterLoad()
        {
            if (TaskAllowesTableSelection && DatabaseSelectionType == DatabaseSelectionType.SpecifiedDatabases
                && SelectedDatabases.Count == 1)
            {
                try
                {
                    CoreConnection connection = TaskConnection;
                    if (connection != null)
                    {
                        bool exists = false;
                        // Compared with Equals on the stored object, so the match is exact and
                        // case-sensitive for string names.
                        object dbname = SelectedDatabases[0];
                        foreach (DatabaseDescription description in connection.GetDatabases())
                        {
                            if (description.Name.Equals(dbname))
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                            ResetTableSelection();
                    }
                }
                catch (Exception ex)
                {
                    // A failing connection or lookup is logged and swallowed, so loading continues
                    // with the selection unchanged.
                    LogManager.Log.Fatal(@"CheckAfterLoad", ex);
                }
            }
        }

        /// <summary>
        /// Returns false when another named element in the parent collection has the same name as
        /// this task, using the collection's IgnoreCase setting. If the parent is not an
        /// ElementCollection, the name is always valid.
        /// </summary>
        public bool ValidName()
        {
            bool result = true;
            var collection = Parent as ElementCollection;
            if (!ReferenceEquals(collection, null)) {
                bool ignoreCase = collection.IgnoreCase;
                foreach (ElementNamed item in collection.AllowedItems) {
                    // The task itself is in AllowedItems, so it is skipped to avoid matching its
                    // own name.
                    if (!ReferenceEquals(item, this)) {
                        result = (String.Compare(item.Name, Name, ignoreCase) != 0);
                        if (!result) break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Validation cascades from the top down. A task name is required. If database selection is
        /// allowed, the type must not be None. SpecifiedDatabases needs at least one name. With
        /// exactly one database and table selection allowed, an object type must be chosen. A type
        /// other than TableView also needs a table selection type, and Specific needs at least one
        /// table.
        /// </summary>
        protected override bool GetValidate()
        {
            var result = !string.IsNullOrEmpty(TaskName);
            if (result && TaskAllowesDatbaseSelection)
            {
                // This result is overwritten by the SpecifiedDatabases branch, which is harmless
                // because that branch only runs when the type is not None.
                result = (DatabaseSelectionType != DatabaseSelectionType.None);
                if (DatabaseSelectionType == DatabaseSelectionType.SpecifiedDatabases)
                {
                    result = (SelectedDatabases.Count > 0);
                    if (result && TaskAllowesTableSelection && SelectedDatabases.Count == 1)
                    {
                        result = (ObjectTypeSelection != ObjectSelectionType.Invalid);
                        if (result && ObjectTypeSelection != ObjectSelectionType.TableView)
                        {
                            result = (TableSelectionType != TableSelectionType.None);
                            if (result && TableSelectionType == TableSelectionType.Specific)
                            {
                                result = (SelectedTables.Count > 0);
                            }
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        #region Serialization methods

        /// <summary>
        /// Reads an attribute from the sqltask namespace and converts its text to T; a missing
        /// attribute yields def, and for bool the text "True" or "False" converts directly.
        /// </summary>
        protected static T GetAttributeValue<T>(XmlElement element, string nodeItem, T def)
        {
            XmlNode node = element.Attributes.GetNamedItem(nodeItem, "www.microsoft.com/sqlserver/dts/tasks/sqltask");
            if (node != null) 
                return (T) Convert.ChangeType(node.Value, typeof (T));
            else 
                return def;
        }

        /// <summary>
        /// Loads the base state, then updates files created before Version530 with LiteSpeedEnabled
        /// set. Their two legacy boolean attributes are rebuilt into Exclude flags, and
        /// IgnoreMirrorDestination is always added. Finally, saved database names are dropped
        /// unless the selection type is SpecifiedDatabases.
        /// </summary>
        protected override void OnLoadFromDtsXML(XmlElement element)
        {
            base.OnLoadFromDtsXML(element);

            // Version530.CompareTo(...) > 0 means the file's CreateVersion is older than
            // Version530.
            if (LiteSpeedEnabled && ScriptConsts.Version530.CompareTo(new Version(CreateVersion)) > 0)
            {
                // Starts from no flags so only what the legacy attributes say, plus the mirror
                // flag, survives.
                Exclude = 0;
                const ExcludeMode lOfflineMask = ExcludeMode.IgnoreOffline;
                if (GetAttributeValue(element, "LiteSpeedAllowesOnline", false)) 
                    Exclude |= lOfflineMask;

                const ExcludeMode lExcludeMask = ExcludeMode.IgnoredSelected;
                if (GetAttributeValue(element, "LiteSpeedExclude", false)) 
                    Exclude |= lExcludeMask;

                const ExcludeMode lMirrorMask = ExcludeMode.IgnoreMirrorDestination;
                Exclude |= lMirrorMask;
            }

            // Computed selection types re-derive their names when needed, so stored names would
            // only be stale.
            if (DatabaseSelectionType != DatabaseSelectionType.SpecifiedDatabases)
            {
                SelectedDatabases.Clear();
            }
        }
        
        /// <summary>
        /// Before the base save, computed selections are expanded into concrete names. For one
        /// specified database with all views, or all tables and views, the matching object names
        /// are added to SelectedTables. After the base writes the document, the two legacy boolean
        /// attributes are added for tasks created before Version530.
        /// </summary>
        protected override void OnSaveToDtsXML(XmlDocument doc)
        {
            if (TaskAllowesDatbaseSelection)
            {
                CoreConnection connection = TaskConnection;
                ArrayList SelDB = SelectedDatabases;
                // Passing false for removeExclude keeps excluded names; for SpecifiedDatabases the
                // call leaves SelDB as is.
                GetDatabaseList(connection.GetDatabases(false), DatabaseSelectionType, IncludeMask, IncludeRegex,
                                ExcludeMask,
                                ExcludeRegex, SelDB, false);

                if (TaskAllowesTableSelection && DatabaseSelectionType == DatabaseSelectionType.SpecifiedDatabases
                    && SelectedDatabases.Count == 1)
                {
                    if (ObjectTypeSelection == ObjectSelectionType.View ||
                        ObjectTypeSelection == ObjectSelectionType.TableView)
                    {
                        if (TableSelectionType == TableSelectionType.All)
                        {
                            ArrayList selTables = SelectedTables;

                            // Looks up the single selected database on the connection; if it
                            // cannot be found, no tables are added.
                            var descr = connection.Of(SelectedDatabases[0].ToString()) as DatabaseDescription;

                            if (!ReferenceEquals(descr, null))
                            {
                                foreach (TableViewProperty view in descr.AllowedItems)
                                {
                                    // Only objects whose ObjectType equals the current selection
                                    // are added.
                                    if (view.ObjectType == ObjectTypeSelection)
                                        selTables.Add(view.Name);
                                }
                            }
                        }
                    }
                }
            }

            base.OnSaveToDtsXML(doc);
            XmlElement xmlElement = doc.DocumentElement;
            // Without a document element there is nowhere to attach the legacy attributes, so the
            // method stops after the base save.
            if (xmlElement == null)
                return;

            if (LiteSpeedEnabled && TaskAllowesDatbaseSelection && ScriptConsts.Version530.CompareTo(new Version(CreateVersion)) > 0)
            {
                const ExcludeMode lExcludeMask = ExcludeMode.IgnoredSelected;
                // Each legacy attribute is written as "True" only when Exclude equals exactly that
                // single flag, so any additional flag makes it "False".
                xmlElement.SetAttribute("LiteSpeedExclude", "www.microsoft.com/sqlserver/dts/tasks/sqltask",
                                        (Exclude == lExcludeMask).ToString(CultureInfo.InvariantCulture));

                const ExcludeMode lOfflineMask = ExcludeMode.IgnoreOffline;
                xmlElement.SetAttribute("LiteSpeedAllowesOnline", "www.microsoft.com/sqlserver/dts/tasks/sqltask",
                                        (Exclude == lOfflineMask).ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion

        #region Generate Tsql methods

        /// <summary>
        /// Takes the job step id and name from a TaskDetailDescription; any other object is
        /// ignored.
        /// </summary>
        internal override void FromDescription(object desc)
        {
            var details = desc as TaskDetailDescription;
            if (details != null)
            {
                ID = details.StepID;
                TaskName = details.StepName;
            }
        }

        /// <summary>
        /// Emits nothing; deleting this task needs no T-SQL of its own.
        /// </summary>
        internal override void GenerateDeleteScript(StringBuilder sql)
        {
        }

        internal virtual void GenerateCommandScript(StringBuilder sql)
        {
            var sb = new StringBuilder();
            GetScript(sb);

            sql.AppendFormat(@"SET @CommandStr = N'execute master.dbo.{0} N''-PlanID ' + @MaintPlanID + {1}''{2}"
                , LiteSpeedEnabled ? @"xp_slssqlmaint" : @"xp_sqlmaint"
                , (' ' + sb.ToString()).SingleQuotedStr()
        		, "\n");
        }

        /// <summary>
        /// Supplies the job-step parameters between the fail step and the retry settings; each line
        /// ends with a comma because GenerateScript appends more parameters after it. Overrides may
        /// replace these empty defaults.
        /// </summary>
        internal virtual void GenerateAdditionalScript(StringBuilder sql)
        {
            sql.AppendFormat(" @server = '',\n");
            sql.AppendFormat(" @database_name = '',\n");
            sql.AppendFormat(" @database_user_name = '',\n");
            sql.AppendFormat(" @flags = {0},\n", 0);
        }

        internal override void GenerateScript(StringBuilder sql)
        {
            if (IsNew || IsChanged)
            {
                GenerateCommandScript(sql);


                if (IsNew)
                    sql.AppendFormat("execute @retCode = msdb.dbo.sp_add_jobstep @job_id = @JobID,\n");
                else
                    sql.AppendFormat("execute @retCode = msdb.dbo.sp_update_jobstep @job_id = @JobID,\n");

                // The step id is the task ID; FromDescription sets it from the job's StepID when
                // loading from a server.
                sql.AppendFormat(" @step_id = {0},\n", ID);
                sql.AppendFormat(" @step_name = N{0},\n", TaskName.SingleQuotedStr());
                sql.AppendFormat(" @command = @CommandStr,\n");
                sql.AppendFormat(" @subsystem = N{0},\n",  subSystemType.ToString().SingleQuotedStr());

                int badstep = 0;
                int good = 0;
                // If several links share a completion type, the last one in AllowedItems decides
                // the target step; link IDs must parse as integers or int.Parse throws
                // FormatException.
                foreach (CorePlanLink link in AllowedItems)
                {
                    switch (link.Value)
                    {
                        case CompletionType.Failure:
                            {
                                badstep = int.Parse(link.ToTask.ID);
                                break;
                            }
                        case CompletionType.Success:
                            {
                                good = int.Parse(link.ToTask.ID);
                                break;
                            }
                    }
                }
                
                // Agent action 4 jumps to @on_success_step_id; without a success link the action
                // is 1, quit reporting success, and the step id stays 0.
                sql.AppendFormat(" @on_success_action = {0},\n", (good != 0) ? 4 : 1);
                sql.AppendFormat(" @on_success_step_id = {0},\n", good);

                // Likewise 4 jumps to the failure target; without a failure link the action is 2,
                // quit reporting failure.
                sql.AppendFormat(" @on_fail_action = {0},\n", (badstep != 0) ? 4 : 2);
                sql.AppendFormat(" @on_fail_step_id = {0},\n", badstep);

                GenerateAdditionalScript(sql);

                sql.AppendFormat(" @retry_attempts = {0},\n", 0);
                sql.AppendFormat(" @retry_interval = {0},\n", 0);
                sql.AppendFormat(" @os_run_priority = {0}\n", 0);

                // The rollback script is appended after the call, so each generated step ends with
                // the same ElementMapping.csRollbackScript block.
                sql.AppendLine(ElementMapping.csRollbackScript);
            }
        }

        /// <summary>
        /// Splits a "Kind:Value" token into mask "Kind:" and value. Surrounding double quotes are
        /// stripped, so `Mask: "db*"` gives "Mask:" and "db*". Only the text between the first and
        /// second colon is kept as the value. The method returns false when there is no colon or
        /// either part is empty.
        /// </summary>
        private static bool ParseMask(string s, out string mask, out string value)
        {
            mask = string.Empty;
            value = string.Empty;

            string[] mv = s.Split(':');
            if (mv.Length > 1)
            {
                mask = mv[0].Trim() + ":";
                value = mv[1].Trim();

                if (value.Length > 1 && value[0] == '\"' && value[value.Length - 1] == '\"')
                    value = value.Substring(1, value.Length - 2);
            }

            return !string.IsNullOrEmpty(mask) && !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Rebuilds the exclude and include state from a parsed command line. The -Exclude
        /// parameters set the Exclude flags and the exclude lists, -Ordered sets Ordered, and -D
        /// entries prefixed Mask: or Regex: fill the include lists and switch the selection type.
        /// Every list property is assigned, even when empty, so earlier values do not survive.
        /// </summary>
        internal virtual void SetScript(string key, ScriptParser parser)
        {
            ArrayList regex = new ArrayList();
            ArrayList mask = new ArrayList();
            ArrayList includeregex = new ArrayList();
            ArrayList includemask = new ArrayList();

            // Starts at no flags, so a command line without -Exclude clears every exclude flag.
            ExcludeMode exclude = 0;

            if (parser.Contains("-Exclude"))
            {
                string[] pparams = parser.Params("-Exclude");
                // For versions up to Version530, or a bare -Exclude, only the legacy meaning
                // applies: skip selected databases and mirror destinations, plus offline databases
                // when -IgnoreOffline is present.
                if (LessThanEquals(ScriptConsts.Version530) || pparams.Length == 0)
                {
                    exclude = ExcludeMode.IgnoredSelected | ExcludeMode.IgnoreMirrorDestination;
                    if (parser.Contains("-IgnoreOffline"))
                        exclude |= ExcludeMode.IgnoreOffline;
                }
                else
                {
                    foreach (string p in pparams)
                    {
                        if (excludeHash.ContainsKey(p))
                        {
                            exclude |= excludeHash[p];
                        }
                        else
                        {
                            string s;
                            string s1;
                            // A token that is neither a named flag nor a Mask: or Regex: pattern
                            // is ignored.
                            if (ParseMask(p, out s, out s1))
                            {
                                switch (s)
                                {
                                    case @"Mask:":
                                        exclude |= ExcludeMode.Masked;
                                        mask.Add(s1);
                                        break;
                                    case @"Regex:":
                                        exclude |= ExcludeMode.Regeded;
                                        regex.Add(s1);
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            Exclude = exclude;
            ExcludeMask = mask;
            ExcludeRegex = regex;

            Ordered = parser.Contains("-Ordered");

            string[] dparams = parser.Params("-D");
            // Include patterns are only read when the connection's Engine is at least Version530.
            if (dparams != null && ScriptConsts.Version530.CompareTo(TaskConnection.Engine) <= 0)
            {
                foreach (string dp in dparams)
                {
                    string s;
                    string s1;
                    if (ParseMask(dp, out s, out s1))
                    {
                        switch (s)
                        {
                            case @"Mask:":
                                includemask.Add(s1);
                                break;
                            case @"Regex:":
                                includeregex.Add(s1);
                                break;
                        }
                    }
                }

                // Regex wins over Wildcard when both kinds of -D patterns are present; with
                // neither, the selection type is left unchanged.
                if (includeregex.Count > 0) 
                    DatabaseSelectionType = DatabaseSelectionType.Regex;
                else if (includemask.Count > 0) 
                    DatabaseSelectionType = DatabaseSelectionType.Wildcard;
            }

            IncludeRegex = includeregex;
            IncludeMask = includemask;
        }

        /// <summary>
        /// Hook for subclasses to write their command-line arguments; GenerateCommandScript embeds
        /// whatever they append.
        /// </summary>
        internal virtual void GetScript(StringBuilder sb)
        {
        }
        
        /// <summary>
        /// After loading, old-style plans always reset the table selection, because
        /// TaskAllowesTableSelection is false for them. New-style plans check that the saved
        /// database still exists.
        /// </summary>
        protected override void OnLoadFromXML(XmlElement element)
        {
            base.OnLoadFromXML(element);

            if (CreateOldStyle)
                ResetTableSelection();
            else
                CheckAfterLoad();
        }

        
        
        #endregion

        #region Describe methods

        /// <summary>
        /// Formats one description line. With bFormat, v is substituted into s as a format string.
        /// With original, s is returned alone, as for true booleans. Otherwise the result is "s:
        /// v", for example "Databases: master, model".
        /// </summary>
        private static string MakeString(string s, string v, bool bFormat, bool original)
        {
            if (bFormat) 
                return string.Format(s, v);
            if (original) 
                return s;
            return s + @": " + v;
        }

        /// <summary>
        /// Adds a description line for each property of type that carries DescriptionTaskAttribute
        /// and has a getter. Null values are skipped, as are values whose text equals the
        /// attribute's HideValue. Each supported value type has its own formatting and visibility
        /// rule, and a line is added only when the value is printable and its text is non-empty.
        /// </summary>
        protected void PropertyToString(Type type, ref List<string> list)
        {
            var props = ProxyLibrary.GetPropertyCache<DescriptionTaskAttribute>(type);
            foreach (var dprop in props)
            {
                var desc = dprop.Attribute as DescriptionTaskAttribute;
                if (desc != null && dprop.Core.Get != null)
                {
                    object result = dprop.Core.Get(this);
                    if (result == null) continue;
                    string namedesc = desc.Description;
                    string value = string.Empty;
                    bool original = false;
                    // HideValue is compared by ToString, so an enum property whose value equals
                    // its HideValue, such as DatabaseSelectionType.None, produces no line.
                    bool printable = (desc.HideValue == null) 
                        || !(desc.HideValue.ToString() == result.ToString());
                    if (printable)
                    {
                        Type t = result.GetType();
                        if (t == typeof (DatabaseSelectionType))
                        {
                            printable = TaskAllowesDatbaseSelection;
                            // SpecifiedDatabases lists the names themselves. The trailing ", " is
                            // removed, so ["a","b"] becomes "a, b". Any other type uses its short
                            // text from valueSelectionType.
                            if (DatabaseSelectionType == DatabaseSelectionType.SpecifiedDatabases)
                            {
                                foreach (object o in SelectedDatabases)
                                    value += string.Format(@"{0}, ", o);

                                if (value.Length > 0)
                                    value = value.Remove(value.Length - 2, 2);
                            }
                            else value = valueSelectionType[DatabaseSelectionType];
                        }
                        else if (t == typeof (TableSelectionType))
                        {
                            printable = TaskAllowesTableSelection;
                            // The table-selection line shows the object type's description, and
                            // only when specific tables are chosen and an object type is set.
                            if (TableSelectionType == TableSelectionType.Specific && ObjectTypeSelection != ObjectSelectionType.Invalid)
                            {
                                value = ReflectionUtils.EnumDescription(typeof (ObjectSelectionType), ObjectTypeSelection);
                            }
                        }
                        else if (t == typeof (ObjectSelectionType))
                        {
                            // The object-selection line lists the chosen table names, and only for
                            // TableView or View with at least one table.
                            if (ObjectTypeSelection == ObjectSelectionType.TableView
                                || ObjectTypeSelection == ObjectSelectionType.View)
                            {
                                if (selectedTables.Count > 0)
                                {
                                    foreach (object o in selectedTables) 
                                        value += string.Format(@"{0}, ", o.ToString());
                                    if (value.Length > 0)
                                        value = value.Remove(value.Length - 2, 2);
                                }
                                else printable = false;
                            }
                            else printable = false;
                        }
                        else if (t == typeof (TypeTimeUnit))
                        {
                            // Time units only print for tasks that implement IOlderThanTimeUnits
                            // with EnabledOlderThan on, as in "3 Days" from the count and the
                            // unit's description.
                            var prop = this as IOlderThanTimeUnits;
                            if (prop != null && prop.EnabledOlderThan)
                            {
                                value = string.Format(@"{0} {1}", prop.OlderThanTimeUnits, ReflectionUtils.EnumDescription(typeof (TypeTimeUnit), prop.OlderThanTimeUnitType));
                            }
                            else printable = false;
                        }
                        else if (t == typeof (bool))
                        {
                            // A true boolean prints just its description text; a false one prints
                            // nothing.
                            value = namedesc;
                            printable = (bool) result;
                            original = true;
                        }
                        else if (t.IsEnum)
                        {
                            value = ReflectionUtils.EnumDescription(t, result);
                            if (t == typeof (ExcludeMode))
                            {
                                // Exclude flags are hidden when the task does not allow database
                                // selection.
                                printable = TaskAllowesDatbaseSelection;
                            }
                        }
                        else if (t == typeof (ArrayList))
                        {
                            // Other lists are joined with ", " and no trailing separator.
                            int count = ((ArrayList)result).Count;
                            for (int i = 0; i < count; i++)
                                value += ((ArrayList) result)[i] + (i == count - 1 ? string.Empty : @", ");
                        }
                        else
                        {
                            value = result.ToString();
                        }
                    }

                    if (printable && !string.IsNullOrEmpty(value))
                        list.Add(MakeString(namedesc, value, desc.IsFormat, original));
                }
            }
        }

        /// <summary>
        /// Builds the task's description lines: the class description first, then one line per
        /// printable property. An exception while reading properties is logged and the lines
        /// gathered so far are still returned.
        /// </summary>
        protected virtual string[] MakeDescription()
        {
            List<String> list;
            var lines = new List<string>();
            lines.Add(ClassDescription());
            list = lines;

            try
            {
                PropertyToString(GetType(), ref list);
            }
            catch (Exception ex)
            {
                LogManager.Log.Error(@"MakeDescription()", ex);
            }
            return list.ToArray();
        }

        #endregion

        #region Task methods

        /// <summary>
        /// A new connection invalidates all database choices, so the selection type returns to
        /// None, which also clears the database and table selections outside initialization.
        /// </summary>
        protected override void ChengedConnection()
        {
            DatabaseSelectionType = DatabaseSelectionType.None;
        }

        /// <summary>
        /// Subclasses return true to get the extended exclude and include options in the selection
        /// dialog even in new-style plans.
        /// </summary>
        protected virtual bool CanUseExtendSelectedFlags()
        {
            return false;
        }

        /// <summary>
        /// Copies the server name and the four pattern lists into the dialog model, then sets which
        /// advanced options it may show. The options depend on LiteSpeedEnabled, the task's version
        /// (Version500, Version530, Version700) and the server's major version.
        /// </summary>
        protected virtual void SetSelectDatabasesMode(DatabasesSelectedList result)
        {
            result.Server = TaskConnection.ServerName;
            result.ExcludeMask = ExcludeMask;
            result.ExcludeRegex = ExcludeRegex;
            result.IncludeMask = IncludeMask;
            result.IncludeRegex = IncludeRegex;

            if (LiteSpeedEnabled)
            {
                // Below Version500 the dialog gets no advanced options and ordering is off.
                if (LessThan(ScriptConsts.Version500))
                {
                    result.Advanced = AdvancedMode.None;
                    result.Ordered = false;
                }
                else if (CreateOldStyle || CanUseExtendSelectedFlags())
                {
                    result.ExcludedMode = Exclude;
                    // The Regex option is withheld in old-style plans unless the Version530 block
                    // below adds it back.
                    result.Advanced = AdvancedMode.New | AdvancedMode.ExcludeMask | (CreateOldStyle ? 0 : AdvancedMode.Regex);

                    if (GreaterThanEquals(ScriptConsts.Version530))
                        result.Advanced |= AdvancedMode.Deleted | AdvancedMode.LogShippng | AdvancedMode.Mask | AdvancedMode.Regex | AdvancedMode.IncludeWildcard | AdvancedMode.IncludeRegex;

                    if (GreaterThanEquals(ScriptConsts.Version700))
                    {
                        result.Advanced |= AdvancedMode.ReadOnly;
                    }
                    else
                    {
                        // Before Version700 the ReadOnly option is not offered, so the dialog's
                        // ReadOnly value is forced off.
                        result.ReadOnly = false;
                    }

                    // Primary and secondary filtering needs a server major version above 10 as
                    // well as Version700; SmartDiffTask gets only the Primary option.
                    if ((TaskConnection.ServerMajorVersion > 10) && GreaterThanEquals(ScriptConsts.Version700))
                    {
                        result.Advanced |= AdvancedMode.Primary;
                        if (GetType() != typeof (SmartDiffTask))
                            result.Advanced |= AdvancedMode.Secondary;
                    }

                    // Ordering is never offered in old-style plans.
                    result.Ordered = !CreateOldStyle && Ordered;
                }
            } 
            else if (TaskConnection.ServerMajorVersion > 9)
            {
                result.Advanced = AdvancedMode.AllowesOnline;
                result.AllowesOnline = IgnoreDatabasesInNotOnlineState;
            }
        }

        /// <summary>
        /// Copies the dialog's exclude flags, pattern lists and ordering back into the task;
        /// together with SetSelectDatabasesMode it round-trips these settings.
        /// </summary>
        protected virtual void GetSelectDatabasesMode(DatabasesSelectedList result)
        {
            Exclude = result.ExcludedMode;
            ExcludeMask = result.ExcludeMask;
            ExcludeRegex = result.ExcludeRegex;
            IncludeMask = result.IncludeMask;
            IncludeRegex = result.IncludeRegex;
            Ordered = result.Ordered;
        }

        /// <summary>
        /// Returns the databases the task will act on, with exclusions removed. It works on a copy
        /// seeded from SelectedDatabases, so the stored selection is not changed; for computed
        /// selection types the copy is cleared and rebuilt.
        /// </summary>
        public ArrayList GatherDatabases()
        {
            var gather = new ArrayList(SelectedDatabases);
            GetDatabaseList(TaskConnection.GetDatabases(false), DatabaseSelectionType, 
                IncludeMask, IncludeRegex, ExcludeMask, ExcludeRegex, gather, true);
            return gather;
        }

        #endregion

        #region Sql methods

        /// <summary>
        /// Returns current moved back by value units. A week counts as 7 days, so 2 weeks subtracts
        /// 14 days, and month and year steps use calendar arithmetic. An unlisted unit yields
        /// DateTime.MinValue.
        /// </summary>
        protected static DateTime OlderDate(DateTime current, TypeTimeUnit unit, int value)
        {
            DateTime dt = DateTime.MinValue;
            switch (unit)
            {
                case TypeTimeUnit.Minute:
                    dt = current.AddMinutes(-value);
                    break;
                case TypeTimeUnit.Hour:
                    dt = current.AddHours(-value);
                    break;
                case TypeTimeUnit.Day:
                    dt = current.AddDays(-value);
                    break;
                case TypeTimeUnit.Week:
                    dt = current.AddDays(-value * 7);
                    break;
                case TypeTimeUnit.Month:
                    dt = current.AddMonths(-value);
                    break;
                case TypeTimeUnit.Year:
                    dt = current.AddYears(-value);
                    break;
            }
            return dt;
        }

        protected static string OlderDateString(DateTime current, TypeTimeUnit unit, int value)
        {
            // The "s" format gives a sortable, culture-independent timestamp such as
            // 2000-01-31T08:05:00.
            return OlderDate(current, unit, value).ToString(@"s", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Empty hooks: subclasses override them to add text before and after the whole batch, and
        /// before and after each database.
        /// </summary>
        protected virtual void GenerateHeaderBatchCommands(StringBuilder sql)
        {
        }

        protected virtual void GenerateTailBatchCommands(StringBuilder sql)
        {
        }

        protected virtual void GenerateStepHeaderBatchCommands(StringBuilder sql, DatabaseDescription database)
        {
        }

        protected virtual void GenerateStepTailBatchCommands(StringBuilder sql, DatabaseDescription database)
        {
        }

        /// <summary>
        /// The default step only switches the current database, quoting its name with QuoteName and
        /// ending the batch with GO; it writes nothing when database selection is not allowed.
        /// </summary>
        protected virtual void GenerateStepBatchCommands(StringBuilder sql, int step, DatabaseDescription database, TableViewProperty table)
        {
            if (TaskAllowesDatbaseSelection)
                sql.AppendFormat("USE {0}\nGO\n", database.Name.QuoteName());
        }

        /// <summary>
        /// Decides whether a database stays in the batch. It returns false for null, for an offline
        /// database when IgnoreOffline is set, for a log-shipping database when IgnoreLogShipping
        /// is set, and for a name matched by a non-blank mask or non-null regex when Masked or
        /// Regeded is set. Otherwise it returns true.
        /// </summary>
        private bool CheckExclude(IEnumerable<Regex> regexs, IEnumerable<string> masks, IList logShippings,
                              DatabaseDescription desc)
        {
            if (ReferenceEquals(desc, null))
                return false;

            if ((Exclude & ExcludeMode.IgnoreOffline) != 0 && desc.IsOffline)
                return false;

            string name = desc.Name;
            if ((Exclude & ExcludeMode.IgnoreLogShipping) != 0 && !ReferenceEquals(logShippings, null)
                && logShippings.Contains(name))
                return false;

            if ((Exclude & ExcludeMode.Masked) != 0 && !ReferenceEquals(masks, null))
            {
                foreach (var mask in masks)
                {
                    if (string.IsNullOrEmpty(mask)) 
                        continue;
                    if (PathMatchSpec(name, mask))
                        return false;
                }
            }

            if ((Exclude & ExcludeMode.Regeded) != 0 && !ReferenceEquals(regexs, null))
            {
                foreach (var regex in regexs)
                {
                    if (ReferenceEquals(regex, null)) 
                        continue;
                    if (regex.IsMatch(name))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the T-SQL for the whole task. It resolves the target databases, filters them with
        /// CheckExclude, and picks the tables per database. The output is assembled as head, then
        /// every step header, then every step body, then every step tail, then the tail. For
        /// databases A and B that gives headA headB bodyA bodyB tailA tailB, not one block per
        /// database.
        /// </summary>
        protected string GenerateBatchCommands()
        {
            var lHead = new StringBuilder();
            var lBody = new StringBuilder();
            var lStepHead = new StringBuilder();
            var lStepTail = new StringBuilder();
            
            GenerateHeaderBatchCommands(lHead);

            // step counts databases, starting at 0, and is passed to each body hook so overrides
            // can number their output.
            int step = 0;
            if (TaskAllowesDatbaseSelection && DatabaseSelectionType != DatabaseSelectionType.None)
            {
                // Without LiteSpeed these stay empty, so CheckExclude can only apply the offline
                // rule.
                string[] lExLike = new string[0];
                Regex[] lExRegex = new Regex[0];

                var lLogShippings = new ArrayList();

                if (LiteSpeedEnabled)
                {
                    if ((Exclude & ExcludeMode.Masked) != 0)
                    {
                        lExLike = new string[ExcludeMask.Count];
                        ExcludeMask.CopyTo(lExLike);
                    }

                    if ((Exclude & ExcludeMode.Regeded) != 0)
                    {
                        lExRegex = new Regex[ExcludeRegex.Count];
                        for (int i = 0; i < lExRegex.Length; i++)
                        {
                            try
                            {
                                lExRegex[i] = new Regex(ExcludeRegex[i].ToString());
                            }
                            catch
                            {
                                lExRegex[i] = null;
                            }
                        }
                    }

                    if ((Exclude & ExcludeMode.IgnoreLogShipping) != 0)
                    {
                        try
                        {
                            // If the log-shipping query fails, the list is emptied and no database
                            // is excluded for log shipping.
                            lLogShippings.AddRange(TaskConnection.QueryHelper.GetLogShipping());
                        }
                        catch
                        {
                            lLogShippings.Clear();
                        }
                    }
                }

                CoreConnection connection = TaskConnection;

                ArrayList lSysDb = connection.GetSystemDatabase();
                ArrayList lAllDb = connection.GetDatabases();
                // The SystemDatabases case iterates this sorted list; AllUserDatabases only uses
                // it for membership.
                lSysDb.Sort();

                var dbs = new List<DatabaseDescription>();
                IList<TableViewProperty> tables = new List<TableViewProperty>();

                switch (DatabaseSelectionType)
                {
                    case DatabaseSelectionType.AllDatabases:
                        foreach (DatabaseDescription currDB in lAllDb)
                        {
                            if (CheckExclude(lExRegex, lExLike, lLogShippings, currDB))
                                dbs.Add(currDB);
                        }
                        break;
                    case DatabaseSelectionType.SystemDatabases:
                        foreach (DatabaseDescription currDB in lSysDb)
                        {
                            if (CheckExclude(lExRegex, lExLike, lLogShippings, currDB)) 
                                dbs.Add(currDB);
                        }
                        break;
                    case DatabaseSelectionType.AllUserDatabases:
                        foreach (DatabaseDescription currDB in lAllDb)
                        {
                            if (!lSysDb.Contains(currDB) && CheckExclude(lExRegex, lExLike, lLogShippings, currDB)) 
                                dbs.Add(currDB);
                        }
                        break;
                    case DatabaseSelectionType.Wildcard:
                        foreach (DatabaseDescription db in lAllDb)
                        {
                            foreach (string m in IncludeMask)
                            {
                                if (string.IsNullOrEmpty(m)) 
                                    continue;
                                if (PathMatchSpec(db.Name, m))
                                {
                                    if (CheckExclude(lExRegex, lExLike, lLogShippings, db)) 
                                        dbs.Add(db);
                                    break;
                                }
                            }
                        }
                        break;
                    case DatabaseSelectionType.Regex:
                        Regex[] lRegex = new Regex[IncludeRegex.Count];
                        for (int i = 0; i < lRegex.Length; i++)
                        {
                            try
                            {
                                lRegex[i] = new Regex(IncludeRegex[i].ToString());
                            }
                            catch
                            {
                                lRegex[i] = null;
                            }
                        }

                        foreach (DatabaseDescription db in lAllDb)
                        {
                            foreach (Regex r in lRegex)
                            {
                                if (r == null) 
                                    continue;
                                if (r.IsMatch(db.Name))
                                {
                                    if (CheckExclude(lExRegex, lExLike, lLogShippings, db)) 
                                        dbs.Add(db);
                                    break;
                                }
                            }
                        }
                        break;
                    // Each specified name is looked up among the server's databases. A name that
                    // cannot be found stays null, and CheckExclude returns false for null, so it
                    // never reaches dbs whether or not IgnoreMirrorDestination is set.
                    case DatabaseSelectionType.SpecifiedDatabases:
                        foreach (string item in SelectedDatabases)
                        {
                            DatabaseDescription db = null;
                            foreach (DatabaseDescription desc in lAllDb)
                            {
                                if (item.Equals(desc.Name))
                                {
                                    db = desc;
                                    break;
                                }
                            }

                            if (db != null || (Exclude & ExcludeMode.IgnoreMirrorDestination) == 0)
                            {
                                if (CheckExclude(lExRegex, lExLike, lLogShippings, db))
                                    dbs.Add(db);
                            }
                        }
                        break;
                }
                
                bool lUseSelTables = false;

                if (TaskAllowesTableSelection)
                {
                    switch (ObjectTypeSelection)
                    {
                        case ObjectSelectionType.Table:
                        case ObjectSelectionType.View:
                            // Explicit tables are resolved once, against the only database, and
                            // only when exactly one database survived filtering; otherwise the
                            // list stays empty and no per-table steps are produced.
                            if (TableSelectionType == TableSelectionType.Specific)
                            {
                                if (dbs.Count == 1)
                                {
                                    var db = dbs[0];
                                    foreach (string sel in SelectedTables)
                                    {
                                        var obj = db.Of(sel) as TableViewProperty;
                                        if (!ReferenceEquals(obj, null)) 
                                            tables.Add(obj);
                                    }
                                }
                                lUseSelTables = true;
                            }
                            break;
                    }

                    foreach (var database in dbs)
                    {
                        GenerateStepHeaderBatchCommands(lStepHead, database);
                        // Without explicit tables, the object list is rebuilt for each database
                        // from its own objects, filtered by the chosen object type; Invalid and
                        // TableView take every object.
                        if (!lUseSelTables)
                        {
                            tables.Clear();
                            foreach (TableViewProperty iTable in database.AllowedItems)
                            {
                                switch (ObjectTypeSelection)
                                {
                                    case ObjectSelectionType.Table:
                                    case ObjectSelectionType.View:
                                        if (iTable.ObjectType == ObjectTypeSelection) 
                                            tables.Add(iTable);
                                        break;
                                    case ObjectSelectionType.Invalid:
                                    case ObjectSelectionType.TableView:
                                        tables.Add(iTable);
                                        break;
                                }
                            }
                        }

                        foreach (var table in tables)
                        {
                            GenerateStepBatchCommands(lBody, step, database, table);
                        }
                        GenerateStepTailBatchCommands(lStepTail, database);
                        step++;
                    }
                }
                else
                {
                    // Tasks without table selection get one body call per database, with a null
                    // table.
                    foreach (var database in dbs)
                    {
                        GenerateStepHeaderBatchCommands(lStepHead, database);
                        GenerateStepBatchCommands(lBody, step, database, null);
                        GenerateStepTailBatchCommands(lStepTail, database);
                        step++;
                    }
                }
            }
            else
            {
                // Tasks that do not select databases, or have selection type None, get a single
                // pass with a null database and table.
                GenerateStepHeaderBatchCommands(lStepHead, null);
                GenerateStepBatchCommands(lBody, step, null, null);
                GenerateStepTailBatchCommands(lStepTail, null);
            }

            lHead.Append(lStepHead.ToString());
            lHead.Append(lBody.ToString());
            lHead.Append(lStepTail.ToString());

            GenerateTailBatchCommands(lHead);
            
            return lHead.ToString();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// In old-style plans, and outside initialization in new-style ones, LiteSpeed also
        /// requires ExtendEngine; during initialization of a new-style task, the base value alone
        /// is returned.
        /// </summary>
        [OrderXmlAttribute(11)]
        public override bool LiteSpeedEnabled
        {
            get
            {
                bool result = base.LiteSpeedEnabled;
                if (CreateOldStyle)
                    result = result && ExtendEngine;
                else if (!IsInitialize)
                    result = result && ExtendEngine;
                return result;
            }
            set { base.LiteSpeedEnabled = value; }
        }

        [Browsable(false), ReadOnly(true)]
        public bool CreateOldStyle
        {
            // A task with no Plan counts as old-style, so the old-style branches elsewhere then
            // read plan state through a null Plan.
            get
            {
                CoreMaintenancePlan lPlan = Plan;
                var result = lPlan == null;
                if (!result) result = lPlan.CreateOldStyle;
                return result;
            }
        }

        [Browsable(false)]
        public DatabasesSelectedList DatabasesSelectedList
        {
            // Builds a new dialog model on every read, filled from the current selection, the
            // server's databases and SetSelectDatabasesMode. Without a connection the model is
            // returned empty.
            get
            {
                var result = new DatabasesSelectedList();
                CoreConnection connection = TaskConnection;
                if (connection != null)
                {
                    result.ApplyForAllPlan = CreateOldStyle;
                    if (result.ApplyForAllPlan)
                    {
                        // Counts the steps in all subplans; with fewer than two, the dialog need
                        // not warn that the selection applies to the whole plan.
                        int count = 0;
                        foreach (CoreMaintenanceSubplan iSubplan in Plan.AllowedItems)
                        {
                            count += iSubplan.AllowedItems.Count;
                        }
                        result.IgnoreWarning = count < 2;
                    }

                    result.Advanced = AdvancedMode.None;
                    result.DatabaseSelectionType = DatabaseSelectionType;
                    result.AllowedDatabases = connection.GetDatabases();

                    SetSelectDatabasesMode(result);
                    result.SelectedDatabases = SelectedDatabases;
                }
                return result;
            }
            // Applies a model returned from the dialog. For non-specified types the model's
            // database list is cleared first, so only SpecifiedDatabases keeps names. A single
            // specified database with table selection allowed starts with tables and views. The
            // exclude settings are copied last.
            set
            {
                if (value != null)
                {
                    // The DatabaseSelectionType and ObjectTypeSelection setters skip clearing
                    // dependent selections while IsInitialize is true; EndInit sits in finally so
                    // it runs even when applying the model throws.
                    BeginInit();
                    try
                    {
                        DatabaseSelectionType = value.DatabaseSelectionType;
                        if (DatabaseSelectionType != DatabaseSelectionType.SpecifiedDatabases)
                        {
                            value.SelectedDatabases.Clear();
                        }
                        SelectedDatabases = value.SelectedDatabases;

                        if (TaskAllowesTableSelection &&
                            SelectedDatabases.Count == 1 &&
                            DatabaseSelectionType == DatabaseSelectionType.SpecifiedDatabases)
                        {
                            ObjectTypeSelection = ObjectSelectionType.TableView;
                        }
                        
                        GetSelectDatabasesMode(value);
                    }
                    finally
                    {
                        EndInit();
                    }
                    // One notification for DatabaseSelectionType is raised after EndInit, covering
                    // all the values assigned above.
                    OnPropertyChanged("DatabaseSelectionType");

                }
            }
        }

        [Browsable(false), ReadOnly(true)]
        public CheckedDescriptorList TableList
        {
            get
            {
                // Returns the selectable objects of the chosen type, with the saved tables marked
                // as checked. It only applies to a single specified database with a non-empty
                // name; otherwise an empty list is returned.
                var result = new CheckedDescriptorList();
                CoreConnection connection = TaskConnection;
                if (connection != null)
                {
                    var catalog = new List<string>();
                    if (DatabaseSelectionType == DatabaseSelectionType.SpecifiedDatabases)
                    {
                        if (SelectedDatabases.Count == 1)
                        {
                            string dbname = SelectedDatabases[0].ToString();

                            if (!string.IsNullOrEmpty(dbname))
                            {
                                var lTables = new List<string>();
                                var descr = connection.Of(dbname) as DatabaseDescription;

                                if (!ReferenceEquals(descr, null))
                                {
                                    foreach (TableViewProperty view in descr.AllowedItems)
                                    {
                                        if (view.ObjectType == objectTypeSelection)
                                            lTables.Add(view.ToString());
                                    }
                                }

                                foreach (object table in SelectedTables)
                                {
                                    catalog.Add(table.ToString());
                                }

                                result = new CheckedDescriptorList(lTables, catalog);
                            }
                        }
                    }
                }
                return result;
            }
        }

        [Browsable(false), ReadOnly(true)]
        public CoreMaintenanceSubplan Subplan
        {
            get { return Parent as CoreMaintenanceSubplan; }
        }

        [Browsable(false), ReadOnly(true)]
        public virtual string SqlBatchCommands
        {
            // Old-style plans produce their SQL at subplan level, so the subplan's batch is
            // returned, or an empty string when the parent is not a subplan; new-style tasks build
            // their own.
            get
            {
                var result = string.Empty;
                if (CreateOldStyle)
                {
                    var subplan = Parent as CoreMaintenanceSubplan;
                    if (subplan != null)
                        result = subplan.SqlBatchCommands();
                }
                else
                {
                    result = GenerateBatchCommands();
                }
                return result;
            }
        }

        [NonSerialized]
        private Rectangle position = Rectangle.Empty;

        [Browsable(false)]
        public Rectangle Position
        {
            get { return position; }
            set
            {
                // The notification fires only on an actual change.
                if (value != position)
                {
                    position = value;
                    OnPropertyChanged();
                }
            }
        }

        [Browsable(false), DefaultValue(true)]
        public bool TaskAllowesConnection
        {
            // Old-style plans never let a task choose its own connection.
            get { return taskAllowesConnection && !CreateOldStyle; }
            protected set { taskAllowesConnection = value; }
        }

        [Browsable(false), DefaultValue(true)]
        public bool TaskAllowesDatbaseSelection
        {
            get { return taskAllowesDatbaseSelection; }
            protected set { taskAllowesDatbaseSelection = value; }
        }

        [Browsable(false), DefaultValue(true)]
        public bool TaskAllowesTableSelection
        {
            // Old-style plans never allow table selection, which also turns off every
            // single-database table branch in this class.
            get { return taskAllowesTableSelection && !CreateOldStyle; }
            protected set { taskAllowesTableSelection = value; }
        }

        [Browsable(true), ReadOnly(true)]
        public string[] Description
        {
            get { return MakeDescription(); }
        }

        [OrderXml(22), Browsable(true)]
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnPropertyChanged();
                }
            }
        }

        [Browsable(false)]
        public bool Disabled
        {
            // Inverse view of Enabled; setting it goes through Enabled so change notification
            // still happens.
            get { return !Enabled; }
            set { Enabled = !value; }
        }

        [DtsObjectData(520, "LiteSpeedExcludeMode", SpecificCreate.LiteSpeed)]
        [OrderXml(19), Bindable(true)]
        [DescriptionTask(2, "ExcludeDesc")]
        public ExcludeMode Exclude
        {
            get
            {
                // Old-style plans read the plan-wide flags. For servers below major version 11,
                // the replica, primary and secondary flags are masked out of the returned value
                // but stay stored.
                ExcludeMode result = CreateOldStyle ? Plan.Exclude : exclude;
                if (TaskConnection.ServerMajorVersion < 11)
                {
                    result &= ~ExcludeMode.IgnoreReplica;
                    result &= ~ExcludeMode.Primary;
                    result &= ~ExcludeMode.Secondary;
                }
                return result;
            }
            set
            {
                // The value is copied to the plan on every set, even when it equals the task's own
                // flags.
                Plan.Exclude = value;
                if (exclude != value)
                {
                    exclude = value;
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectArray(270, "ExcludeMask", "ExcludeMaskList", SpecificCreate.LiteSpeed)]
        [OrderXml(25), Bindable(true)]
        public ArrayList ExcludeMask
        {
            get { return CreateOldStyle ? Plan.ExcludeMask : excludeMask; }
            set
            {
                // Every list setter clears and refills the current list rather than replacing it.
                // Assigning the list to itself is skipped, because Clear would otherwise empty the
                // source before AddRange. A null value leaves the list empty.
                ArrayList lOwner = ExcludeMask;
                if (!ReferenceEquals(lOwner, value))
                {
                    lOwner.Clear();
                    if (!ReferenceEquals(value, null))
                        lOwner.AddRange(value);
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectArray(280, "ExcludeRegex", "ExcludeRegexList", SpecificCreate.LiteSpeed)]
        [OrderXml(30), Bindable(true)]
        public ArrayList ExcludeRegex
        {
            get { return CreateOldStyle ? Plan.ExcludeRegex : excludeRegex; }
            set
            {
                ArrayList lOwner = ExcludeRegex;
                if (!ReferenceEquals(lOwner, value))
                {
                    lOwner.Clear();
                    if (!ReferenceEquals(value, null))
                        lOwner.AddRange(value);
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectArray(260, "IncludeMask", "IncludeMaskList", SpecificCreate.LiteSpeed)]
        [OrderXml(26), Bindable(true)]
        public ArrayList IncludeMask
        {
            get { return CreateOldStyle ? Plan.IncludeMask : includeMask; }
            set
            {
                ArrayList lOwner = IncludeMask;
                if (!ReferenceEquals(lOwner, value))
                {
                    lOwner.Clear();
                    if (!ReferenceEquals(value, null))
                        lOwner.AddRange(value);
                    OnPropertyChanged();
                }
            }
        }

        [DtsObjectArray(250, "IncludeRegex", "IncludeRegexList", SpecificCreate.LiteSpeed)]
        [OrderXml(31), Bindable(true)]
        public ArrayList IncludeRegex
        {
            get { return CreateOldStyle ? Plan.IncludeRegex : includeRegex; }
            set
            {
                ArrayList lOwner = IncludeRegex;
                if (!ReferenceEquals(lOwner, value))
                {
                    lOwner.Clear();
                    if (!ReferenceEquals(value, null))
                        lOwner.AddRange(value);
                    OnPropertyChanged();
                }
            }
        }

        [OrderXml(20), Bindable(true), DtsObjectData(530, "LiteSpeedOrdered", SpecificCreate.LiteSpeed)]
        public bool Ordered
        {
            // Like Exclude, the value is mirrored to the plan on every set and read from the plan
            // in old-style mode.
            get { return CreateOldStyle ? Plan.Ordered : ordered; }
            set
            {
                Plan.Ordered = value;
                if (ordered != value)
                {
                    ordered = value;
                    OnPropertyChanged();
                }
            }
        }

        [Bindable(true), DtsObjectData(540, "IgnoreDatabasesInNotOnlineState", SQLVersion.SQLServer2008), DefaultValue(false)]
        public bool IgnoreDatabasesInNotOnlineState
        {
            // Wraps the IgnoreOffline bit of Exclude; setting it toggles only that bit and keeps
            // the others.
            get { return (Exclude & ExcludeMode.IgnoreOffline) != 0; }
            set
            {
                if (value) Exclude |= ExcludeMode.IgnoreOffline;
                else Exclude &= ~ExcludeMode.IgnoreOffline;
            }
        }

        [Bindable(true)]
        public bool AllowesOnline
        {
            // Alias of IgnoreDatabasesInNotOnlineState, used by the dialog's online-state option.
            get { return IgnoreDatabasesInNotOnlineState; }
            set { IgnoreDatabasesInNotOnlineState = value; }
        }

        [OrderXml(15)]
        [DtsObjectArray(400, "DatabaseName", "SelectedDatabases")]
        public ArrayList SelectedDatabases
        {
            // Old-style plans share one database list across all tasks through the plan.
            get { return CreateOldStyle ? Plan.SelectedDatabases : selectedDatabases; }
            set
            {
                ArrayList lOwner = SelectedDatabases;
                if (!ReferenceEquals(value, lOwner))
                {
                    lOwner.Clear();
                    if (value != null)
                        lOwner.AddRange(value);
                    OnPropertyChanged();
                }
            }
        }

        [OrderXml(16)]
        [DtsObjectArray(410, "TableName", "SelectedTables")]
        public ArrayList SelectedTables
        {
            get { return selectedTables; }
            set
            {
                if (!ReferenceEquals(selectedTables, value))
                {
                    selectedTables.Clear();
                    // Names are kept only while TableSelectionType is Specific; otherwise the list
                    // ends up empty. So TableSelectionType must be set before SelectedTables, and
                    // setting it afterwards clears them again.
                    if (value != null && TableSelectionType == TableSelectionType.Specific)
                        selectedTables.AddRange(value);
                    OnPropertyChanged();
                }
            }
        }

        [OrderXml(12), DefaultValue(DatabaseSelectionType.None)]
        [DtsObjectData(300, "DatabaseSelectionType")]
        [DescriptionTask(1, "DatabasesDesc", DatabaseSelectionType.None), Bindable(true)]
        public DatabaseSelectionType DatabaseSelectionType
        {
            get { return CreateOldStyle ? Plan.DatabaseSelectionType : databaseSelectionType; }
            set
            {
                // Compared against the effective value, which may come from the plan. The task's
                // own field is written either way, and the plan as well in old-style mode.
                if (DatabaseSelectionType != value)
                {
                    databaseSelectionType = value;

                    if (CreateOldStyle) 
                        Plan.DatabaseSelectionType = value;
                    // Outside initialization, changing the type clears the object type, table
                    // type, tables and databases. Callers that want to keep names must set them
                    // after the type, as the DatabasesSelectedList setter does.
                    if (!IsInitialize)
                    {
                        objectTypeSelection = ObjectSelectionType.Invalid;
                        tableSelectionType = TableSelectionType.None;
                        SelectedTables.Clear();
                        SelectedDatabases.Clear();
                    }

                    OnPropertyChanged();
                }
            }
        }

        [OrderXml(13)]
        [DtsObjectData(310, "ObjectType")]
        [DefaultValue(ObjectSelectionType.TableView)]
        [DescriptionTask(4, "SelectionDesc", ObjectSelectionType.Invalid)]
        [Bindable(true)]
        public ObjectSelectionType ObjectTypeSelection
        {
            get { return objectTypeSelection; }
            set
            {
                if (objectTypeSelection != value)
                {
                    objectTypeSelection = value;
                    // Changing the object type outside initialization discards the table choice.
                    // The table type is written to its field, so no separate notification is
                    // raised for it.
                    if (!IsInitialize)
                    {
                        tableSelectionType = TableSelectionType.None;
                        SelectedTables.Clear();
                    }
                    OnPropertyChanged();
                }
            }
        }

        [OrderXml(14)]
        [DtsObjectData(320, "TableSelectionType")]
        [DefaultValue(TableSelectionType.None)]
        [DescriptionTask(3, "ObjectDesc", TableSelectionType.None), Bindable(true)]
        public TableSelectionType TableSelectionType
        {
            get { return tableSelectionType; }
            set
            {
                if (tableSelectionType != value)
                {
                    tableSelectionType = value;
                    // Any change of table selection type discards the chosen tables, even during
                    // initialization.
                    SelectedTables.Clear();
                    OnPropertyChanged();
                }
            }
        }

        [DefaultValue(SubSystemType.TSQL)]
        [Browsable(false)]
        [OrderXml(40)]
        [Bindable(true)]
        public SubSystemType SubSystemType
        {
            get { return subSystemType; }
            set
            {
                if (subSystemType != value)
                {
                    subSystemType = value;
                    OnPropertyChanged();
                }
            }
        }

        [Browsable(false), ReadOnly(true), Bindable(true), DefaultValue(false)]
        public virtual bool ExtendEngine
        {
            // Computed from the connection and the old-style mode each time it is read.
            get { return CoreMaintenancePlan.IsExtendEngine(TaskConnection, CreateOldStyle); }
        }

        /// <summary>
        /// These three methods report per-class definition data that ReflectionUtils derives from
        /// the runtime type, so subclasses get their own results.
        /// </summary>
        public string[] DefinitionScripts()
        {
            return ReflectionUtils.DefinitionScripts(GetType());
        }

        public string[] DefinitionMaintenanceClass()
        {
            return ReflectionUtils.DefinitionMaintenanceClass(GetType());
        }

        public int[] DefinitionVersion()
        {
            return ReflectionUtils.DefinitionVersion(GetType());
        }

        [Browsable(false), Bindable(true)]
        [OrderXml(70)]
        public Point Location
        {
            get { return new Point(position.X, position.Y); }
            // Moves the designer rectangle and keeps its current width and height.
            set { Position = new Rectangle(value.X, value.Y, position.Width, position.Height  ); }
        }

        [Browsable(false), Bindable(true)]
        [OrderXml(80)]
        public Size Size
        {
            get { return new Size(position.Width, position.Height); }
            // Resizes the designer rectangle and keeps its current location.
            set { Position = new Rectangle(position.X, position.Y, value.Width, value.Height); }
        }

        [Bindable(true), XmlIgnore, Browsable(false)]
        public NamedDescription[] ObjectTypeList
        {
            get { return objectTypeList; }
        }

        [XmlIgnore, Bindable(true), Browsable(false)]
        public string DatabaseTypeDescription
        {
            // Short text for the effective selection type; throws KeyNotFoundException for a type
            // missing from valueSelectionType.
            get { return valueSelectionType[DatabaseSelectionType]; }
        }

        [Browsable(false), XmlIgnore]
        [Bindable(true)]
        public string TableTypeDescription
        {
            get
            {
                // Empty unless a table type can actually be chosen.
                if (!CanSelectTableType) return string.Empty;
                return ReflectionUtils.EnumDescription(typeof (TableSelectionType), TableSelectionType);
            }
        }
        
        
        [Browsable(false), XmlIgnore]
        [Bindable(true)]
        public bool CanSelectObjectType
        {
            // Object types can be chosen only for exactly one specified database in a task that
            // allows table selection.
            get { return TaskAllowesTableSelection && DatabaseSelectionType == DatabaseSelectionType.SpecifiedDatabases && SelectedDatabases.Count == 1; }
        }

        [Browsable(false)]
        [XmlIgnore]
        [Bindable(true)]
        public bool CanSelectTableType
        {
            // A table selection type is offered only for the TableView or View object types.
            get { return CanSelectObjectType && (ObjectTypeSelection == ObjectSelectionType.TableView || ObjectTypeSelection == ObjectSelectionType.View); }
        }

        [Bindable(true), XmlIgnore, Browsable(false)]
        public bool CanChangeTaskName
        {
            get
            {
                var result = false;
                CoreMaintenanceSubplan lSubplan = Subplan;
                if (lSubplan != null)
                {
                    // A task outside a subplan can never be renamed. In old-style plans, renaming
                    // also needs the subplan to allow steps.
                    result = !CreateOldStyle || lSubplan.SubplanAllowesSteps;
                }
                return result;
            }
        }

        [Bindable(true), XmlIgnore, Browsable(false)]
        public bool CanViewSQLCommands
        {
            // SQL can be viewed only when the task passes validation.
            get { return Validate; }
        }

        [Browsable(false), XmlIgnore]
        [Bindable(true)]
        public bool NativeOptionAbove2005
        {
            // True only when LiteSpeed is off and the server version is above SQLServer2005.
            get { return !LiteSpeedEnabled && ServerVersion > SQLVersion.SQLServer2005; }
        }
        
        [Browsable(false), Bindable(true)]
        public virtual bool UseTemplateEnabled
        {
            // Templates need LiteSpeed and a task version of at least Version650.
            get { return LiteSpeedEnabled && GreaterThanEquals(ScriptConsts.Version650); }
        }
        #endregion
    }
}

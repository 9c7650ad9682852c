/*
 * Converts a CoreMaintenancePlan to and from package XML in the DTS namespace. BuildTo wraps
 * connections, subplans and tasks in DtsPackage objects and orders each subplan's tasks by walking
 * its link graph, which also assigns thread hints. It then adds one reporting task per subplan,
 * stores the report options as package variables and passes the XML to the writer. BuildFrom loads
 * the XML from the reader into a DtsPackage, then restores report options and designer layout from
 * its variables and design-time properties. Both calls keep the package in the Package property
 * only while they run and dispose it in a finally block, so the private Load helpers work only
 * inside BuildFrom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.Builder.DtsBuilder.DtsObject;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.MaintenanceLink;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.Utils;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder
{
    /// <summary>
    /// Calls share the instance properties below, so one instance runs one build at a time; each
    /// call resets Package to null when it ends.
    /// </summary>
    class DtsBuilderImpl : IBuilder
    {
        #region Private

        /// <summary>
        /// Namespace given to variables whose namespace argument is null or empty; the precedence
        /// expression in BuildTo refers to RunId as global::RunId.
        /// </summary>
        const string Global = "global";

        /// <summary>
        /// Server connection of the plan being built; its ProductVersion picks the package format,
        /// and its Name and ServerVersion become package variables.
        /// </summary>
        CoreConnection LocalConnection { get; set; }

        /// <summary>
        /// Computed once per BuildTo; when true, each subplan's post-execute handler also gets a
        /// GatherExecuteTask.
        /// </summary>
        bool IsPackageLiteSpeed { get; set; }

        /// <summary>
        /// Package under construction or being read; non-null only inside BuildTo and BuildFrom,
        /// which dispose it and reset it to null in finally.
        /// </summary>
        DtsPackage Package { get; set; }

        /// <summary>
        /// Creates a variable through the container's Make, files it under the given namespace
        /// (global when none is given) and appends it to the container's Variables; the variable is
        /// returned so callers can set more on it, as BuildTo does with ReadOnly.
        /// </summary>
        static DtsVariable AddValue(DtsContainer package, string key, object value, string nspace)
        {
            DtsVariable variable = package.Make<DtsVariable>();

            variable.Namespace = string.IsNullOrEmpty(nspace) ? Global : nspace;

            variable.Name = key;

            variable.Value = value;

            package.Variables.Add(variable);

            return variable;
        }
        /// <summary>
        /// Falls back to def only when the key is absent; otherwise the stored object is cast to T,
        /// which must already be its type: a boxed int read as bool throws InvalidCastException,
        /// and a stored null read as a value type throws NullReferenceException.
        /// </summary>
        static T GetValue<T>(IDictionary<string, object> dictionary, string key, T def)
        {
            object result;

            if (!dictionary.TryGetValue(key, out result))
            {
                result = def;
            }

            return (T) result;
        }
        /// <summary>
        /// Adds a locked task wrapping the given SQL task to a handler's executables, named after
        /// its own ID and with FailParentOnFailure cleared; BuildTo also calls it directly to add a
        /// task to a post-execute handler that AddPostEvent created earlier.
        /// </summary>
        static void AddPostEvantExecute(DtsExecutableHandler onPostExecute, CoreSQLTask onPostExecuteTask)
        {
            var task = onPostExecute.Make<DtsTask>();
            task.Lock = true;
            task.Name = task.ID;
            task.FailParentOnFailure = false;
            task.InnerObject = onPostExecuteTask;
            onPostExecute.Executables.Add(task);
        }
        /// <summary>
        /// Creates an OnPostExecute handler for the executable, puts the SQL task in it, attaches
        /// the handler and returns it so more tasks can be appended later.
        /// </summary>
        static DtsEvent AddPostEvent(DtsExecutable executable, CoreSQLTask onPostExecuteTask)
        {
            DtsEvent evt = DtsEvent.OnPostExecute(executable);

            AddPostEvantExecute(evt, onPostExecuteTask);

            executable.EventHandlers.Add(evt);

            return evt;
        }
        /// <summary>
        /// Same task setup as AddPostEvantExecute, applied to a pre-execute handler.
        /// </summary>
        static void AddPreEventExecute(DtsExecutableHandler onPreExecute, CoreSQLTask onPreExecuteTask)
        {
            var task = onPreExecute.Make<DtsTask>();
            task.Lock = true;
            task.Name = task.ID;
            task.FailParentOnFailure = false;
            task.InnerObject = onPreExecuteTask;
            onPreExecute.Executables.Add(task);
        }
        /// <summary>
        /// Pre-execute counterpart of AddPostEvent; BuildTo ignores the returned handler.
        /// </summary>
        static DtsEvent AddPreEvent(DtsExecutable executable, CoreSQLTask onPreExecuteTask)
        {
            DtsEvent evt = DtsEvent.OnPreExecute(executable);

            AddPreEventExecute(evt, onPreExecuteTask);

            executable.EventHandlers.Add(evt);

            return evt;
        }
        #endregion
        #region Private Nested

        /// <summary>
        /// Node of a subplan's task graph used while ordering tasks: it wraps one DtsTask, keeps
        /// the IDs of the tasks its links point to, and carries the sort position the walk assigns.
        /// Equality follows CompareTo, so two nodes with the same SortIndex are equal whatever
        /// their IDs.
        /// </summary>
        class PrecedenceThread : IComparable
        {
            public PrecedenceThread(string id, DtsTask dtsTask)
            {
                ID = id;

                Task = dtsTask;

                // Every node starts as a root; BuildTo clears this for each task that is the
                // target of a link.
                IsRoot = true;

                Constraints = new List<string>();
            }

            public string ID { get; private set; }

            public DtsTask Task { get; private set; }

            /// <summary>
            /// IDs of successor tasks in link order; AddConstraint keeps out duplicates, and the
            /// walk follows the first entry on the same thread hint.
            /// </summary>
            public List<string> Constraints { get; private set; }

            public bool IsRoot { get; set; }

            /// <summary>
            /// Set for a task targeted by more than one link; such tasks are skipped in the root
            /// pass and get their own pass later.
            /// </summary>
            public bool Cross { get; set; }

            /// <summary>
            /// Position given during the walk; sorting the node list orders by it.
            /// </summary>
            public int SortIndex { get; set; }

            public void RemoveConstraint(string key)
            {
                int index = Constraints.IndexOf(key);
                if (index > -1)
                {
                    Constraints.RemoveAt(index);
                }
            }

            public void AddConstraint(string key)
            {
                if (!Constraints.Contains(key))
                {
                    Constraints.Add(key);
                }
            }

            /// <summary>
            /// Goes through the single-item overload, so duplicates are dropped.
            /// </summary>
            public void AddConstraint(IEnumerable<string> list)
            {
                foreach (string item in list)
                {
                    AddConstraint(item);
                }
            }

            public override int GetHashCode()
            {
                return ID.GetHashCode();
            }

            /// <summary>
            /// Orders by SortIndex; any object that is not a PrecedenceThread, null included,
            /// compares as smaller, so this node sorts after it.
            /// </summary>
            public int CompareTo(object obj)
            {
                PrecedenceThread prTh = obj as PrecedenceThread;
                if (prTh != null)
                {
                    return SortIndex.CompareTo(prTh.SortIndex);
                }

                return 1;
            }

            public override string ToString()
            {
                return ID;
            }

            public override bool Equals(object obj)
            {
                return CompareTo(obj) == 0;
            }
        }

        #endregion

        #region IBuilder Members

        /// <summary>
        /// Follows a chain from the given task on the current hint. A cross task is handled only
        /// when useCross is true, which can hold only for the first call from SetThreadHint; deeper
        /// calls pass false, so a chain stops at a task with several incoming links. The task gets
        /// the hint and the next sort index (counter 3 gives SortIndex 3 and leaves 4). Only the
        /// first successor continues the chain; the others are appended to query, the list
        /// SetThreadHint is consuming, so each later opens a new hint.
        /// </summary>
        static void RecursionSetThreadHintContinue(string key, IDictionary<string, PrecedenceThread> dic, int threadHint, List<string> query, bool useCross, ref int sortIndex)
        {
            PrecedenceThread precedence = dic[key];
            if (!precedence.Cross || precedence.Cross && useCross != false)
            {
                precedence.Task.ThreadHint = threadHint;

                precedence.SortIndex = sortIndex++;

                var constraints = new List<string>(precedence.Constraints);

                if (constraints.Count > 0)
                {
                    string first = constraints[0];
                    constraints.RemoveAt(0);
                    query.AddRange(constraints);
                    RecursionSetThreadHintContinue(first, dic, threadHint, query, false, ref sortIndex);
                }
            }
        }
        /// <summary>
        /// Starts chains from one task and increments the hint after each chain. Example from hint
        /// 0 with root A→B,C and B→D,E: A, B and D get 0, C gets 1, E gets 2, and threadHint ends
        /// at 3; sort indices are B 1, D 2, C 3, E 4, while A keeps its existing SortIndex. A task
        /// without successors uses a hint by itself.
        /// </summary>
        static void SetThreadHint(string key, IDictionary<string, PrecedenceThread> dic, ref int threadHint, bool useCross, ref int sortIndex)
        {
            PrecedenceThread precedence = dic[key];

            if (!precedence.Cross || precedence.Cross && useCross != false)
            {
                precedence.Task.ThreadHint = threadHint;

                // Advances the counter without storing it on this task; only the branch without
                // successors writes this task's SortIndex.
                sortIndex++;

                var constraints = new List<string>(precedence.Constraints);

                if (constraints.Count > 0)
                {
                    while (constraints.Count > 0)
                    {
                        // The walk can append to constraints, so the loop also covers entries
                        // added while it runs.
                        RecursionSetThreadHintContinue(constraints[0], dic, threadHint, constraints, useCross, ref sortIndex);
                        threadHint++;
                        constraints.RemoveAt(0);
                    }
                }
                else
                {
                    threadHint++;
                    precedence.SortIndex = sortIndex;
                }
            }
        }
        /// <summary>
        /// Builds the package for the plan and writes its XML through writer; Write and MarkOld run
        /// only when building finishes without an exception, while the package is disposed either
        /// way.
        /// </summary>
        public void BuildTo(CoreMaintenancePlan maintenancePlan, IWriter writer)
        {
            LocalConnection = maintenancePlan.LocalServerConnection;
            Version ver = new Version(LocalConnection.ServerInfo.ProductVersion);
            int packageFormat = 2;
            if (ver.CompareTo(new Version("10.0.0.0")) >= 0)
            {
                packageFormat = 3;
            }
            var document = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = document.CreateXmlDeclaration("1.0", string.Empty, string.Empty);
            document.InsertBefore(xmldecl, document.DocumentElement);
            var package = new DtsPackage(packageFormat) { InnerObject = maintenancePlan, LastModifiedProductVersion = ver.ToString() };
            Package = package;
            try
            {
                foreach (CoreConnection connection in maintenancePlan.ConnectionList)
                {
                    DtsConnection dc = Package.Make<DtsConnection>();
                    dc.InnerObject = connection;
                    Package.Connections.Add(dc);
                }

                var options = maintenancePlan.ReportOptions;

                // Every & and | operand is evaluated, so options.TextFile is read even when the
                // first operand is true. The result is true when post-execute tasks are enabled
                // for the local connection, or when LiteSpeed and advanced reporting are on and a
                // text or HTML report file name is set.
                IsPackageLiteSpeed = maintenancePlan.IsPostExecuteTaskEnabled(LocalConnection) | (options.LiteSpeedEnabled & options.AdvancedReporting & (!string.IsNullOrEmpty(options.TextFile.FileName) || !string.IsNullOrEmpty(options.HtmlFile.FileName)));
                AddValue(Package, "LocalConnectionForReportingAndLogging", LocalConnection.Name, string.Empty);
                // RunId starts empty; the reporting constraint below lets a reporting task run
                // only when RunId is non-empty at run time.
                AddValue(Package, "RunId", string.Empty, string.Empty);
                AddValue(Package, "MaintenanceDesignerVersion", LocalConnection.ServerVersion, string.Empty);

                // 1-based subplan number, stored as SubplanSortIndex; seq - 1 becomes the thread
                // hint of that subplan's reporting task.
                int seq = 1;
                // Reporting tasks are collected here and appended to Package.Executables after the
                // loop, so all subplan sequences come before them.
                var ownOrStabl = new DtsExecutables();
                foreach (CoreMaintenanceSubplan subPlan in maintenancePlan.AllowedItems)
                {
                    DtsSequence dtsSPlan;

                    dtsSPlan = Package.Make<DtsSequence>();

                    dtsSPlan.InnerObject = subPlan;

                    Package.Executables.Add(dtsSPlan);

                    // Stored in the subplans namespace and marked read-only.
                    AddValue(dtsSPlan, "SubplanSortIndex", seq, "subplans").ReadOnly = true;

                    DtsEvent evt = AddPostEvent(dtsSPlan, new SubPlanPostExecuteTask { TaskConnection = LocalConnection });

                    var preExecute = new PreExecuteExecuteTask { TaskConnection = LocalConnection };
                    // SqlStatementSource is used as a format string: its placeholders get the
                    // package ID and the sequence ID, in that order.
                    preExecute.SqlStatementSource = string.Format(preExecute.SqlStatementSource, Package.ID, dtsSPlan.ID);
                    AddPreEvent(dtsSPlan, preExecute);

                    var precedenceTasks = new Dictionary<string, PrecedenceThread>();

                    var constrTasks = new List<string>();

                    var crossTasks = new List<string>();

                    var threadTasks = new List<PrecedenceThread>();

                    // Each allowed task becomes a DtsTask with empty post- and pre-execute
                    // handlers, plus a graph node keyed by its ID.
                    foreach (CorePlanTask corePlanTask in subPlan.AllowedItems)
                    {
                        DtsTask dt = dtsSPlan.Make<DtsTask>();

                        dt.InnerObject = corePlanTask;

                        corePlanTask.ExtendedLogging = options.LogExtendedInfo;

                        dt.EventHandlers.Add(DtsEvent.OnPostExecute(dt));

                        dt.EventHandlers.Add(DtsEvent.OnPreExecute(dt));

                        dtsSPlan.Executables.Add(dt);

                        string id = corePlanTask.ID;

                        var dnt = new PrecedenceThread(id, dt);

                        threadTasks.Add(dnt);

                        // Dictionary.Add throws ArgumentException if two tasks of the subplan
                        // share an ID.
                        precedenceTasks.Add(id, dnt);

                        foreach (CorePlanLink link in corePlanTask.AllowedItems)
                        {
                            // The target ID is normalized with CheckId and written back to the
                            // link before it is used as a key.
                            string toTaskId = link.ToTask.ID = DtsNativeObject.CheckId(link.ToTask.ID);
                            // The first link to a target marks it as a non-root; a second link to
                            // the same target marks it as cross.
                            if (!constrTasks.Contains(toTaskId))
                            {
                                constrTasks.Add(toTaskId);
                            }
                            else if (!crossTasks.Contains(toTaskId))
                            {
                                crossTasks.Add(toTaskId);
                            }
                            dnt.AddConstraint(toTaskId);

                            // Each link also becomes a precedence constraint of the sequence,
                            // apart from the ordering computed below.
                            var preCon = dtsSPlan.Make<DtsPrecedenceConstraint>();
                            preCon.InnerObject = link;
                            dtsSPlan.PrecedenceConstraints.Add(preCon);
                        }
                    }

                    // Each link target must be a task of this subplan under the same ID; otherwise
                    // the indexer throws KeyNotFoundException.
                    foreach(string key in constrTasks)
                    {
                        precedenceTasks[key].IsRoot = false;
                    }

                    foreach (string key in crossTasks)
                    {
                        precedenceTasks[key].Cross = true;
                    }

                    int threadHint = 0;

                    int toDoTask = 0;

                    // Root pass: walks chains from each task without incoming links, in task
                    // order, with cross tasks skipped.
                    foreach (PrecedenceThread key in threadTasks)
                    {
                        if (key.IsRoot)
                        {
                            SetThreadHint(key.ID, precedenceTasks, ref threadHint, false, ref toDoTask);
                        }
                    }

                    // Cross pass: each task targeted more than once now starts its own chains, and
                    // cross tasks are allowed at the first level.
                    foreach (string key in crossTasks)
                    {
                        SetThreadHint(key, precedenceTasks, ref threadHint, true, ref toDoTask);
                    }

                    // Orders by SortIndex; List.Sort is not stable, so nodes with equal SortIndex
                    // can come out in any order.
                    threadTasks.Sort();

                    // Executables are rebuilt in sorted order, replacing the order in which the
                    // tasks were added.
                    dtsSPlan.Executables.Clear();
                    foreach (PrecedenceThread thread in threadTasks)
                    {
                        dtsSPlan.Executables.Add(thread.Task);
                    }

                    precedenceTasks.Clear();
                    foreach (PrecedenceThread thread in threadTasks)
                    {
                        thread.Constraints.Clear();
                    }
                    threadTasks.Clear();
                    constrTasks.Clear();
                    crossTasks.Clear();

                    // One reporting task per subplan, made on the package rather than the
                    // sequence, with FailParentOnFailure cleared.
                    DtsTask uberSubplanTask = Package.Make<DtsTask>();
                    uberSubplanTask.FailParentOnFailure = false;
                    ReportingExecuteTask report = new ReportingExecuteTask{ Options = maintenancePlan.ReportOptions, Name = "Reporting task for-" + dtsSPlan.ID };

                    uberSubplanTask.InnerObject = report;
                    uberSubplanTask.ThreadHint = seq - 1;
                    ownOrStabl.Add(uberSubplanTask);

                    // Package-level constraint from the subplan sequence to its reporting task:
                    // Completion matches any outcome, and ExpressionAndConstraint also requires
                    // the expression to be true, so the report runs after the subplan only when
                    // RunId is non-empty.
                    DtsPrecedenceConstraint preConstr = Package.Make<DtsPrecedenceConstraint>();
                    preConstr.PrecedenceExecutable = dtsSPlan.ID;
                    preConstr.ConstrainedExecutable = uberSubplanTask.ID;
                    preConstr.Expression = "LEN(@[global::RunId]) > 0";
                    preConstr.Value = DtsExecResult.Completion;
                    preConstr.EvalOp = DtsPrecedenceEvalOp.ExpressionAndConstraint;
                    Package.PrecedenceConstraints.Add(preConstr);

                    // GatherExecuteTask goes into the same post-execute handler, after
                    // SubPlanPostExecuteTask.
                    if (IsPackageLiteSpeed)
                    {
                        AddPostEvantExecute(evt, new GatherExecuteTask { TaskConnection = LocalConnection });
                    }
                    seq++;
                }

                foreach(var exec in ownOrStabl)
                {
                    Package.Executables.Add(exec);
                }

                AddValue(Package, "ProxyAccount", string.Empty, string.Empty);

                AddValue(Package, "ExtendedLogging", options.LogExtendedInfo, string.Empty);

                AddValue(Package, "GenerateTextReport", options.GenerateTextFileReport, string.Empty);

                AddValue(Package, "TextReportInNewFile", options.CreateNewFile, string.Empty);
                // With CreateNewFile set the value is ReportPath, otherwise ReportFile;
                // LoadReportingOption uses TextReportInNewFile to put it back into the matching
                // property.
                AddValue(Package, "TextReportPath", options.CreateNewFile ? options.ReportPath : options.ReportFile, string.Empty);

                AddValue(Package, "GenerateEmailReport", options.SendEmail, string.Empty);
                AddValue(Package, "EmailReportToOperator", options.AgentOperator, string.Empty);

                AddValue(Package, "LogRemote", options.LogRemote, string.Empty);
                AddValue(Package, "RemoteConnectionName", options.RemoteConnectionName, string.Empty);

                // These variables exist only when LiteSpeed is enabled; LoadReportingOption reads
                // them only when GenerateHtmlReport is true, and this branch always writes it as
                // true.
                if (options.LiteSpeedEnabled)
                {
                    AddValue(Package, "GenerateHtmlReport", options.LiteSpeedEnabled, string.Empty);
                    if (options.AdvancedReporting)
                    {
                        if (options.TextFile.DeleteEnabled)
                        {
                            // The delete settings are stored as text from
                            // ScriptParser.WriteTypeAndPeriod, which LoadReportingOption reads
                            // back with ReadTypeAndPeriod.
                            string tmp = ScriptParser.WriteTypeAndPeriod(options.TextFile);
                            AddValue(Package, "DelTxtRpt", tmp, string.Empty);
                        }
                        if (options.HtmlFile.Enabled)
                        {
                            AddValue(Package, "HtmlReportPath", options.HtmlFile.FileName, string.Empty);
                            if (options.HtmlFile.DeleteEnabled)
                            {
                                string tmp = ScriptParser.WriteTypeAndPeriod(options.HtmlFile);
                                AddValue(Package, "DelHtmlRpt", tmp, string.Empty);
                            }
                        }
                    }
                    // Stored as an int, which matches the int default GetValue uses when
                    // LoadReportingOption reads it back.
                    AddValue(Package, "LoggingEngine", (int)options.LoggingEngine, string.Empty);
                }

                // Designer data is stored as a package variable named after the plan ID in the
                // mp.designer-1.0 namespace.
                var variable = Package.Make<DtsPackageVariable>();
                variable.Namespace = "mp.designer-1.0";
                variable.PackageVariableValue = maintenancePlan.DisignerInfo;
                variable.Name = maintenancePlan.ID;
                Package.PackageVariables.Add(variable);

                // The root DTS:Executable element is created in the DTS namespace, and the package
                // writes itself under it.
                XmlElement element = document.CreateElement("DTS", "Executable", "www.microsoft.com/SqlServer/Dts");
                document.AppendChild(element);
                Package.SaveToXML(element);
            }
            finally
            {
                // Runs even after an exception, so Package is never left set once the call ends.
                Package.Dispose();
                Package = null;
            }
            writer.Write(maintenancePlan, document.InnerXml);
            maintenancePlan.MarkOld();
        }
        /// <summary>
        /// Rebuilds the plan's DisignerInfo from layout data in the loaded package: format 6 and
        /// later with design-time properties read the NodeLayout entries of each sequence, and
        /// other packages read each subplan's package variable, matched by subplan ID, as a dds
        /// document. The positions are serialized as QuestPlanInfoLocation only if at least one was
        /// found.
        /// </summary>
        void LoadDisignerPosition()
        {
            bool dirty = false;
            var mp = (CoreMaintenancePlan)Package.InnerObject;
            var locInfo = new QuestPlanInfoLocation();
            var xmlDoc = new XmlDocument();
            if (Package.PackageFormatVersion >= 6 && !string.IsNullOrEmpty(Package.DesignTimeProperties))
            {
                using (TextReader reader = new StringReader(Package.DesignTimeProperties))
                {
                    xmlDoc.Load(reader);
                    // Captures the integer parts of an "x,y" pair and drops fractions: "150.5,42"
                    // gives 150 and 42. The digit groups may be empty, so a value such as ",42"
                    // matches with an empty first group and int.Parse throws FormatException.
                    Regex wh = new Regex(@"(?<first>\d*)(\.\d*)?,(?<second>\d*)(\.\d*)?");
                    foreach (DtsExecutableHandler dtsSequence in Package.Executables)
                    {
                        // The type check is exact, so only DtsSequence itself counts; each
                        // sequence gets a SubPlanID entry even when it has no layout.
                        if (dtsSequence.GetType() == typeof(DtsSequence))
                        {
                            var subPlanIdObj = new SubPlanID(dtsSequence.ID);
                            locInfo.SubPlanIDs.Add(subPlanIdObj);
                            // The layout is found by the sequence's RefId; the first child of
                            // LayoutInfo holds the NodeLayout elements.
                            var nodeL = xmlDoc.SelectSingleNode(ScriptConsts.Format("Objects/Sequence[@design-time-name=\"{0}\"]/LayoutInfo", dtsSequence.RefId));
                            if (nodeL != null && nodeL.HasChildNodes)
                            {
                                var layoutRoot = nodeL.FirstChild;
                                foreach (XmlNode node in layoutRoot.ChildNodes)
                                {
                                    if (node.Name.Equals("NodeLayout") && !ReferenceEquals(node.Attributes, null))
                                    {
                                        int left = 0;
                                        int top = 0;
                                        int width = 0;
                                        int height = 0;

                                        string taskId = node.Attributes["Id"].Value;
                                        // Ids prefixed with "{}" lose those two characters:
                                        // "{}Task1" becomes "Task1".
                                        if (taskId.StartsWith("{}"))
                                        {
                                            taskId = taskId.Substring(2, taskId.Length - 2);
                                        }
                                        // Size gives width and height and TopLeft gives left and
                                        // top; a value the pattern does not match leaves zeros.
                                        Match match = wh.Match(node.Attributes["Size"].Value);
                                        if (match.Success)
                                        {
                                            width = int.Parse(match.Result("${first}"));
                                            height = int.Parse(match.Result("${second}"));
                                        }
                                        match = wh.Match(node.Attributes["TopLeft"].Value);
                                        if (match.Success)
                                        {
                                            left = int.Parse(match.Result("${first}"));
                                            top = int.Parse(match.Result("${second}"));
                                        }

                                        subPlanIdObj.TaskPositions.Add(new Position(taskId, new Rectangle(left, top, width, height)));
                                        dirty = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Dictionary.Add throws ArgumentException if two package variables share a name.
                var dicN = new Dictionary<string, DtsPackageVariable>();

                foreach (DtsPackageVariable dp in Package.PackageVariables)
                {
                    dicN.Add(dp.Name, dp);
                }

                foreach (CoreMaintenanceSubplan subPlan in mp.AllowedItems)
                {
                    DtsPackageVariable dp;
                    if (dicN.TryGetValue(subPlan.ID, out dp))
                    {
                        var subPlanIdObj = new SubPlanID(subPlan.ID);
                        locInfo.SubPlanIDs.Add(subPlanIdObj);
                        // The same XmlDocument is reused; each Load replaces the previous
                        // subplan's content.
                        TextReader reader = new StringReader(dp.PackageVariableValue.ToString());
                        xmlDoc.Load(reader);
                        var nodeL = xmlDoc.SelectNodes("//dds/ddscontrol");
                        if (nodeL != null)
                        {
                            foreach (XmlNode node in nodeL)
                            {
                                if (!ReferenceEquals(node.Attributes, null))
                                {
                                    // Coordinates are divided by 25 with integer truncation, so a
                                    // left of 1260 becomes 50.
                                    int left = int.Parse(node.Attributes["left"].Value) / 25;
                                    int top = int.Parse(node.Attributes["top"].Value) / 25;
                                    int height = int.Parse(node.Attributes["height"].Value) / 25;
                                    int width = int.Parse(node.Attributes["width"].Value) / 25;
                                    // The task ID comes from the LogicalObject property's value; a
                                    // control without it adds no position.
                                    var node25 = node.SelectSingleNode("layoutobject/ddsxmlobj/property[@name='LogicalObject']");
                                    if (node25 != null &&!ReferenceEquals(node25.Attributes, null))
                                    {
                                        string id = node25.Attributes["value"].Value;
                                        subPlanIdObj.TaskPositions.Add(new Position(id, new Rectangle(left, top, width, height)));
                                        dirty = true;
                                    }
                                }
                            }
                        }
                    }
                }

                dicN.Clear();
            }
            if (dirty)
            {
                var bl = new System.Text.StringBuilder();
                var xmlS = new XmlSerializer(typeof(QuestPlanInfoLocation));
                using (TextWriter writer = new StringWriter(bl))
                {
                    xmlS.Serialize(writer, locInfo);
                }
                mp.DisignerInfo = bl.ToString();
            }
            // Runs whether or not positions were read: the first variable whose lowercase
            // namespace is in Settings.designers replaces DisignerInfo with its value, and a null
            // value there leaves DisignerInfo as it is.
            foreach (DtsPackageVariable dp in Package.PackageVariables)
            {
                if (Settings.designers.Contains(dp.Namespace.ToLowerInvariant()))
                {
                    object s = dp.PackageVariableValue;
                    if (s == null)
                    {
                        break;
                    }
                    mp.DisignerInfo = s.ToString();
                    break;
                }
            }
        }
        /// <summary>
        /// Maps package variables back onto the plan's report options, mirroring what BuildTo
        /// writes; a missing variable gives the default shown. Dictionary.Add throws
        /// ArgumentException on duplicate variable names.
        /// </summary>
        void LoadReportingOption()
        {
            var dic = new Dictionary<string, object>();
            foreach (DtsVariable dv in Package.Variables)
            {
                dic.Add(dv.Name, dv.Value);
            }
            var mp = (CoreMaintenancePlan)Package.InnerObject;
            var opt = mp.ReportOptions;

            opt.LogExtendedInfo = GetValue(dic, "ExtendedLogging", false);
            opt.CreateNewFile = GetValue(dic, "TextReportInNewFile", false);
            opt.GenerateTextFileReport = GetValue(dic, "GenerateTextReport", false);
            // Goes to ReportPath or ReportFile depending on TextReportInNewFile, so CreateNewFile
            // must be restored first.
            string tmpTxt = GetValue(dic, "TextReportPath", string.Empty);
            if (opt.CreateNewFile)
            {
                opt.ReportPath = tmpTxt;
            }
            else
            {
                opt.ReportFile = tmpTxt;
            }
            opt.SendEmail = GetValue(dic, "GenerateEmailReport", false);
            opt.AgentOperator = GetValue(dic, "EmailReportToOperator", string.Empty);
            opt.LogRemote = GetValue(dic, "LogRemote", false);
            opt.RemoteConnectionName = GetValue(dic, "RemoteConnectionName", string.Empty);
            // GenerateHtmlReport is restored as LiteSpeedEnabled; the other LiteSpeed options are
            // read only when it is true.
            opt.LiteSpeedEnabled = GetValue(dic, "GenerateHtmlReport", false);
            if (opt.LiteSpeedEnabled)
            {
                opt.HtmlFile.FileName = GetValue(dic, "HtmlReportPath", string.Empty);
                // HTML reporting counts as enabled whenever a path was stored.
                opt.HtmlFile.Enabled = !string.IsNullOrEmpty(opt.HtmlFile.FileName);
                string tmp;
                tmp = GetValue(dic, "DelTxtRpt", string.Empty);
                // A non-empty delete string both turns deletion on and is parsed into the file
                // options.
                opt.TextFile.DeleteEnabled = !string.IsNullOrEmpty(tmp);
                if (opt.TextFile.DeleteEnabled)
                {
                    ScriptParser.ReadTypeAndPeriod(tmp, opt.TextFile);
                }
                tmp = GetValue(dic, "DelHtmlRpt", string.Empty);
                opt.HtmlFile.DeleteEnabled = !string.IsNullOrEmpty(tmp);
                if (opt.HtmlFile.DeleteEnabled)
                {
                    ScriptParser.ReadTypeAndPeriod(tmp, opt.HtmlFile);
                }
                // Defaults to 0 when absent; a stored value must be a boxed int for the GetValue
                // cast to succeed.
                opt.LoggingEngine = (LoggingType)GetValue(dic, "LoggingEngine", 0);
            }

            dic.Clear();
        }
        /// <summary>
        /// Reads the XML for the plan through reader, loads it into a DtsPackage tied to the plan,
        /// and lets reader fill in each subplan's details. It then restores the report options and
        /// designer positions; both helpers read Package, so they run inside the try block before
        /// disposal. The /DTS:Executable query relies on Package.NamespaceManager resolving the DTS
        /// prefix.
        /// </summary>
        public void BuildFrom(CoreMaintenancePlan maintenancePlan, IReader reader)
        {
            var document = new XmlDocument();
            using (TextReader xmlReader = new StringReader(reader.Read(maintenancePlan)))
            {
                document.Load(xmlReader);
            }
            var package = new DtsPackage(document) { InnerObject = maintenancePlan };
            Package = package;
            try
            {
                XmlNode node = document.SelectSingleNode("/DTS:Executable", Package.NamespaceManager);
                Package.LoadFromXML(node);
                foreach (CoreMaintenanceSubplan subPlan in maintenancePlan.AllowedItems)
                {
                    reader.ReadSubplanDetail(subPlan);
                }

                LoadReportingOption();

                LoadDisignerPosition();
            }
            finally
            {
                Package.Dispose();
                Package = null;
            }
        }
        #endregion
    }
}

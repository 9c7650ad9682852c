// Stand-in for SQL Server (not a database engine): the answers it gives, read from the data file
// (its format is described at the top of server.xml), and the package store behind
// sp_ssis_/sp_dts_ putpackage, getpackage, deletepackage and sp_maintplan_delete_plan.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Stubs
{
    sealed class Column { public string Name; public SqlType Type; }
    sealed class ResultSet { public List<Column> Columns = new List<Column>(); public List<object[]> Rows = new List<object[]>(); }
    sealed class Msg { public bool Error; public int Number; public byte State, Class; public string Text; }

    /// <summary>What a batch or call gets back.</summary>
    sealed class Answer
    {
        public List<object> Items = new List<object>();    // ResultSet or Msg, in order
        public int Return;
        public Dictionary<string, string> Outputs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public long? Rows;
        public string Source;
    }

    sealed class Param { public string Name; public bool Output; public SqlType Type; public object Value; public byte[] Raw; }

    /// <summary>A batch (Params null) or an RPC, with the text it is matched on.</summary>
    sealed class Request
    {
        public string Text, Proc, Login, Database, App;
        public List<Param> Params;
    }

    sealed class DataFile
    {
        public readonly string Name = "STANDIN";
        public readonly int[] Version = { 10, 50, 1600 };
        readonly List<XElement> entries = new List<XElement>();
        readonly List<Regex> regexes = new List<Regex>();
        public readonly PackageStore Store = new PackageStore();

        public DataFile(string path)
        {
            var root = XDocument.Load(path, LoadOptions.SetLineInfo).Root;
            Name = (string)root.Attribute("name") ?? Name;
            if (root.Attribute("version") != null) Version = ((string)root.Attribute("version")).Split('.').Select(int.Parse).ToArray();
            foreach (var e in root.Elements("entry"))
            {
                entries.Add(e);
                regexes.Add(new Regex((string)e.Attribute("match"), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant));
            }
            foreach (var p in root.Elements("package"))
                Store.Put((string)p.Attribute("name"), (string)p.Attribute("folderid"), Encoding.UTF8.GetBytes(p.Value));
        }

        /// <summary>
        /// Package-store calls are tried first, so no data-file entry ever sees them. Otherwise the
        /// first entry, in file order, whose pattern matches the request text gives the answer.
        /// </summary>
        public Answer Answer(Request req, Action<string> log)
        {
            var a = Store.Answer(req, log);
            if (a != null) return a;
            for (int i = 0; i < entries.Count; i++)
            {
                var m = regexes[i].Match(req.Text);
                if (m.Success) return Build(entries[i], regexes[i], m, req);
            }
            // A request that no entry matches gets no rows, messages or error back, whereas SQL
            // Server would run it.
            return new Answer { Source = "no entry matched: empty answer" };
        }

        Answer Build(XElement e, Regex rx, Match m, Request req)
        {
            string Sub(string s, Dictionary<string, string> package = null) => Regex.Replace(s, @"\$\{(\w+)\}", x =>
            {
                string n = x.Groups[1].Value;
                if (package != null && package.TryGetValue(n, out string v)) return v;
                if (rx.GroupNumberFromName(n) >= 0) return m.Groups[n].Value;
                return n == "login" ? req.Login : n == "database" ? req.Database : n == "app" ? req.App : x.Value;
            });
            object[] Cells(ResultSet rs, XElement r, Dictionary<string, string> package)
                => r.Elements().Select((v, i) => v.Name == "null" ? null : rs.Columns[i].Type.FromText(Sub(v.Value, package))).ToArray();
            string Filter(XElement r, string name) => r.Attribute(name) == null ? null : Sub((string)r.Attribute(name));
            var a = new Answer { Source = "entry at line " + ((IXmlLineInfo)e).LineNumber };
            if (e.Attribute("rows") != null) a.Rows = (long)e.Attribute("rows");
            foreach (var x in e.Elements())
            {
                switch (x.Name.LocalName)
                {
                    case "result":
                        var rs = new ResultSet();
                        foreach (var c in x.Elements("column"))
                            rs.Columns.Add(new Column { Name = (string)c.Attribute("name") ?? "", Type = SqlType.Parse((string)c.Attribute("type")) });
                        foreach (var r in x.Elements())
                        {
                            if (r.Name == "row") rs.Rows.Add(Cells(rs, r, null));
                            else if (r.Name == "packages")
                            {
                                var kept = Store.Listed(Filter(r, "name"), Filter(r, "id"));
                                if ((bool?)r.Attribute("count") == true) rs.Rows.Add(new[] { rs.Columns[0].Type.FromText(kept.Count.ToString(CultureInfo.InvariantCulture)) });
                                else rs.Rows.AddRange(kept.Select(p => Cells(rs, r, p)));
                            }
                        }
                        // A char or binary column whose values do not fit its length is sent as (max).
                        for (int i = 0; i < rs.Columns.Count; i++)
                        {
                            var t = rs.Columns[i].Type;
                            if ((t.Tds == 0xE7 || t.Tds == 0xA7 || t.Tds == 0xA5) && rs.Rows.Any(r => r.Length > i && r[i] != null && t.Encode(r[i]).Length > t.Len)) t.Len = 0xFFFF;
                        }
                        a.Items.Add(rs);
                        break;
                    case "error":
                    case "info":
                        bool err = x.Name == "error";
                        a.Items.Add(new Msg
                        {
                            Error = err, Text = Sub(x.Value), Number = (int?)x.Attribute("number") ?? 50000,
                            State = (byte)((int?)x.Attribute("state") ?? 1), Class = (byte)((int?)x.Attribute("class") ?? (err ? 16 : 0))
                        });
                        break;
                    case "return": a.Return = int.Parse(Sub(x.Value).Trim(), CultureInfo.InvariantCulture); break;
                    case "output": a.Outputs[(string)x.Attribute("name")] = (bool?)x.Attribute("null") == true ? null : Sub(x.Value); break;
                }
            }
            return a;
        }
    }

    /// <summary>
    /// Packages stored through sp_ssis_putpackage / sp_dts_putpackage, kept in memory by name and
    /// folder and handed back by the matching getpackage. The procedures are recognised in an RPC
    /// by name, in the statement of an sp_executesql RPC, in a batch "exec sp_executesql N'...'" and
    /// in a plain batch "exec [msdb].[dbo].[sp_..._deletepackage] @name = N'..', @folderid = '..'".
    /// A package put here is listed as a plan (<see cref="Listed"/>) until it is deleted, also by
    /// "sp_maintplan_delete_plan @plan_id = N'..'" with its id anywhere in a batch or call.
    /// </summary>
    sealed class PackageStore
    {
        /// <summary>
        /// Packages are kept only in memory for the life of this object, unlike msdb, which stores
        /// them in a table that outlasts the connection.
        /// </summary>
        readonly Dictionary<string, byte[]> packages = new Dictionary<string, byte[]>();
        // The plan row of each package put here, by the same key: name, id, createdate and owner.
        readonly Dictionary<string, Dictionary<string, string>> listed = new Dictionary<string, Dictionary<string, string>>();
        static readonly Regex DeletePlan = new Regex(@"sp_maintplan_delete_plan\]?\s+@plan_id\s*=\s*N?'(?<id>[^']*)'", RegexOptions.IgnoreCase);
        static readonly Regex Proc = new Regex(@"exec(?:ute)?\s+(?:\[?\w*\]?\s*\.\s*)*\[?sp_(?:ssis|dts)_(?<op>put|get|delete)package\]?", RegexOptions.IgnoreCase);
        static readonly Regex ExecuteSql = new Regex(@"^\s*exec(?:ute)?\s+(?:\[?\w*\]?\s*\.\s*)*\[?sp_executesql\]?", RegexOptions.IgnoreCase);
        static readonly Regex Arg = new Regex(@"\G\s*(?:(?<n>@\w+)\s*=\s*)?(?<v>N'(?:[^']|'')*'|'(?:[^']|'')*'|0x[0-9A-F]*|@\w+|[-+]?\d[\d.]*|NULL)\s*(?<c>,)?", RegexOptions.IgnoreCase);
        static readonly string[] PutArgs = { "@name", "@id", "@description", "@createdate", "@folderid", "@packagedata" };
        static readonly string[] GetArgs = { "@name", "@folderid" };

        static string Key(object name, object folder)
            => Convert.ToString(name).ToUpperInvariant() + "|" + (Guid.TryParse(Convert.ToString(folder), out Guid g) ? g.ToString() : Convert.ToString(folder));

        public void Put(string name, string folder, byte[] data) { lock (packages) packages[Key(name, folder)] = data; }

        /// <summary>The plan rows of the packages put here, those with the name or id given (ignoring case).</summary>
        public List<Dictionary<string, string>> Listed(string name, string id)
        {
            lock (packages)
                return listed.Values.Where(p => (name == null || string.Equals(p["name"], name, StringComparison.OrdinalIgnoreCase))
                    && (id == null || string.Equals(p["id"], id, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        /// <summary>Answers getpackage and putpackage calls; deletepackage and sp_maintplan_delete_plan calls are carried out and null returned, as for anything else.</summary>
        public Answer Answer(Request req, Action<string> log)
        {
            string stmt = req.Text;
            // A matching sp_maintplan_delete_plan call anywhere in the text drops the packages
            // listed with that id, even inside a comment or string, and nothing else is removed.
            // SQL Server removes the plan's subplans and their jobs as well, and only when the
            // call actually runs.
            foreach (Match dm in DeletePlan.Matches(stmt)) DropPlan(dm.Groups["id"].Value, log);
            var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            string proc = req.Proc?.Split('.').Last().Trim('[', ']');
            if (proc != null && proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && req.Params.Count > 0)
            {
                stmt = Convert.ToString(req.Params[0].Value);
                foreach (var p in req.Params.Skip(2)) vars[p.Name] = p.Value;
            }
            else if (proc != null)
            {
                var op = Regex.Match(proc, @"^sp_(?:ssis|dts)_(put|get|delete)package$", RegexOptions.IgnoreCase);
                return op.Success ? Do(op.Groups[1].Value.ToLowerInvariant(), req.Params.ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase), req.Login, log) : null;
            }
            else if (ExecuteSql.IsMatch(stmt))
            {
                var m = ExecuteSql.Match(stmt);
                var args = Args(stmt, m.Index + m.Length, vars);
                if (args.Count < 1) return null;
                stmt = Convert.ToString(args[0].Value);
                var decl = args.Count > 1 ? Regex.Matches(Convert.ToString(args[1].Value), @"@\w+").Cast<Match>().Select(x => x.Value).ToList() : new List<string>();
                for (int i = 2; i < args.Count; i++) vars[args[i].Key ?? (i - 2 < decl.Count ? decl[i - 2] : "")] = args[i].Value;
            }
            Answer answer = null;
            // Every package call found in the statement is carried out in order, without regard to
            // control flow, so a call inside an IF branch or a comment runs here although SQL
            // Server might skip it. The answer is that of the last put or get.
            foreach (Match pm in Proc.Matches(stmt))
            {
                string op = pm.Groups["op"].Value.ToLowerInvariant();
                var args = Args(stmt, pm.Index + pm.Length, vars);
                var names = op == "put" ? PutArgs : GetArgs;
                var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < args.Count; i++)
                    if (args[i].Key != null || i < names.Length) named[args[i].Key ?? names[i]] = args[i].Value;
                answer = Do(op, named, req.Login, log) ?? answer;
            }
            return answer;
        }

        /// <summary>sp_maintplan_delete_plan: the packages put here with the plan's id are deleted.</summary>
        void DropPlan(string id, Action<string> log)
        {
            lock (packages)
                foreach (var key in listed.Where(p => string.Equals(p.Value["id"], id, StringComparison.OrdinalIgnoreCase)).Select(p => p.Key).ToList())
                {
                    log("-- package store: delete plan " + id + ": package '" + listed[key]["name"] + "'");
                    listed.Remove(key);
                    packages.Remove(key);
                }
        }

        Answer Do(string op, Dictionary<string, object> args, string login, Action<string> log)
        {
            args.TryGetValue("@name", out object name);
            args.TryGetValue("@folderid", out object folder);
            string key = Key(name, folder);
            lock (packages)
            {
                if (op == "delete")
                {
                    listed.Remove(key);
                    log("-- package store: delete '" + name + "' in folder " + folder + (packages.Remove(key) ? "" : " (was not there)"));
                    return null;
                }
                if (op == "put")
                {
                    args.TryGetValue("@packagedata", out object data);
                    var bytes = data as byte[] ?? (data is string s ? SqlType.Hex(s) : new byte[0]);
                    args.TryGetValue("@id", out object id);
                    args.TryGetValue("@createdate", out object created);
                    // A package seeded by the data file is listed by its entries, also when put again.
                    if (!packages.ContainsKey(key) || listed.ContainsKey(key))
                        listed[key] = new Dictionary<string, string>
                        {
                            ["name"] = Convert.ToString(name), ["id"] = Convert.ToString(id), ["owner"] = login,
                            ["createdate"] = created is DateTime d ? d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) : Convert.ToString(created)
                        };
                    packages[key] = bytes;
                    return new Answer { Source = "package store: put '" + name + "' in folder " + folder + " (" + bytes.Length + " bytes)" };
                }
                var rs = new ResultSet();
                rs.Columns.Add(new Column { Name = "packagedata", Type = SqlType.Parse("image") });
                bool found = packages.TryGetValue(key, out byte[] stored);
                if (found) rs.Rows.Add(new object[] { stored });
                var a = new Answer { Source = "package store: get '" + name + "' in folder " + folder + (found ? " (" + stored.Length + " bytes)" : " (not there: no rows)") };
                a.Items.Add(rs);
                return a;
            }
        }

        /// <summary>The argument list of an exec from a position: named or positional T-SQL literals or @variables.</summary>
        static List<KeyValuePair<string, object>> Args(string text, int pos, Dictionary<string, object> vars)
        {
            var list = new List<KeyValuePair<string, object>>();
            // An @variable that was never set gives null here, whereas SQL Server reports that it
            // must be declared. An argument of any form other than a literal, variable or NULL
            // ends the list at that point.
            for (var m = Arg.Match(text, pos); m.Success; m = Arg.Match(text, m.Index + m.Length))
            {
                string v = m.Groups["v"].Value;
                object value;
                if (v.StartsWith("N'", StringComparison.OrdinalIgnoreCase)) value = v.Substring(2, v.Length - 3).Replace("''", "'");
                else if (v.StartsWith("'")) value = v.Substring(1, v.Length - 2).Replace("''", "'");
                else if (v.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) value = SqlType.Hex(v);
                else if (v.StartsWith("@")) value = vars.TryGetValue(v, out object o) ? o : null;
                else if (v.Equals("NULL", StringComparison.OrdinalIgnoreCase)) value = null;
                else value = v;
                list.Add(new KeyValuePair<string, object>(m.Groups["n"].Success ? m.Groups["n"].Value : null, value));
                if (!m.Groups["c"].Success) break;
            }
            return list;
        }
    }
}

namespace Quest.MaintenancePlan.PL.Utils.BackupInfo
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text.RegularExpressions;
    using Quest.MaintenancePlan.Interfaces;
    using Quest.MaintenancePlan.PL.Utils;

    public class BaseJobSaver
    {
        protected StringCollection m_databases;
        private Dictionary<string, string> m_dictionary;
        private BaseJobSaverItemCollection m_items;
        private readonly SerializeMode m_mode;
        protected bool isInitialize;
        protected string m_caption;
        protected string m_script;
        private static readonly Regex regexComment = new Regex(@"/\*\*(.|\s)+?\*\*/");

        public BaseJobSaver(string script, string caption, SerializeMode mode)
        {
            this.m_script = script;
            this.m_caption = caption;
            this.m_mode = mode;
        }

        public BaseJobSaver(string script, SerializeMode mode)
        {
            this.m_script = script;
            this.m_caption = string.Empty;
            this.m_mode = mode;
        }

        public virtual string GenerateScript()
        {
            string script = this.m_script;
            script = script + Environment.NewLine;
            script = script + Environment.NewLine + "/**" + this.m_caption + "**/" + Environment.NewLine;
            script = script + "/**";
            foreach (BaseJobSaverItem item in this.Items ?? new BaseJobSaverItemCollection())
            {
                script = script + item.GenerateScript() + Environment.NewLine;
            }
            script = script + "**/";
            return script;
        }

        /// <summary>
        /// Blocks are tried in script order, so a caption block written by GenerateScript is tried
        /// before the items block. If no block parses, m_items stays null and the next read of
        /// Items scans the script again.
        /// </summary>
        protected virtual void Initialize()
        {
            if (this.m_mode != SerializeMode.Serialize)
            {
                foreach (Match match in regexComment.Matches(this.m_script))
                {
                    if (match.Value.Length > 6)
                    {
                        try
                        {
                            // Each '\n'-separated line is one serialized item. A throw from any
                            // line drops this attempt and moves to the catch.
                            string[] strArray = match.Value.Substring(3, match.Value.Length - 6).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            this.m_items = new BaseJobSaverItemCollection();
                            foreach (string str in strArray)
                            {
                                this.m_items.Add(new BaseJobSaverItem(SerializeHelper.Deserialize(str)));
                            }
                            this.isInitialize = true;
                            return;
                        }
                        catch
                        {
                            // The brace fallback runs only when nothing was added before the
                            // throw. For "{a} {b}", splitting on '{' gives "a} " and "b}". Each
                            // trimmed piece that ends in '}' loses it, giving the raw items "a"
                            // and "b".
                            if (((this.m_items == null) || (this.m_items.Count == 0)) && ((match.Value.Substring(3, match.Value.Length - 6).Trim().StartsWith("{") && match.Value.Substring(3, match.Value.Length - 6).Trim().EndsWith("}"))))
                            {
                                string[] strArray2 = match.Value.Substring(3, match.Value.Length - 6).Trim().Split(new char[] { '{' }, StringSplitOptions.RemoveEmptyEntries);
                                this.m_items = new BaseJobSaverItemCollection();
                                foreach (string str2 in strArray2)
                                {
                                    if (str2.Trim().EndsWith("}"))
                                    {
                                        string src = str2.Trim();
                                        src = src.Substring(0, src.Length - 1);
                                        BaseJobSaverItem item3 = new BaseJobSaverItem(src);
                                        this.m_items.Add(item3);
                                    }
                                }
                                this.isInitialize = true;
                                return;
                            }
                            // Resets the list so the next matching block starts clean.
                            this.m_items = null;
                        }
                    }
                }
            }
            else
            {
                // Serialize mode ignores the script contents and starts an empty list to be
                // filled.
                this.m_items = new BaseJobSaverItemCollection();
            }
        }

        public BaseJobSaverItemCollection Items
        {
            get
            {
                if (this.m_items == null)
                {
                    this.Initialize();
                }
                return this.m_items;
            }
            set
            {
                this.m_items = value;
            }
        }

        /// <summary>
        /// Created empty on first read, for use by subclasses.
        /// </summary>
        protected Dictionary<string, string> Dictionary
        {
            get
            {
                if (this.m_dictionary == null)
                {
                    this.m_dictionary = new Dictionary<string, string>();
                }
                return this.m_dictionary;
            }
            set
            {
                this.m_dictionary = value;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return (this.Items.Count == 0);
            }
        }

        /// <summary>
        /// Only the first item's Databases is checked. A null Items, no items, or a null or empty
        /// Databases all count as empty.
        /// </summary>
        public bool DatabasesCollectionIsEmpty
        {
            get
            {
                if (this.Items == null)
                {
                    return true;
                }
                if (this.Items.Count < 1)
                {
                    return true;
                }
                if (this.Items[0].Databases == null)
                {
                    return true;
                }
                if (this.Items[0].Databases.Count < 1)
                {
                    return true;
                }
                return false;
            }
        }
    }
}

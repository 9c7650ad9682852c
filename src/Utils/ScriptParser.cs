using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.PL.Utils.Objects;

namespace Quest.MaintenancePlan.PL.Utils
{
    /// <summary>
    /// Class for parseing the maintenanceplans scripts
    /// </summary>
    public class ScriptParser
    {
        #region static members

        /// <summary>
        /// Unquote a string
        /// </summary>
        /// <param name="s">string to unquote</param>
        /// <returns>Unquoted string</returns>
        private static string UnquotedStr(string s)
        {
            // Strips one pair of enclosing double quotes only when the trimmed text is longer than
            // two characters, then collapses doubled quotes; the token "C:\x y" with its quotes
            // becomes C:\x y.
            string result = (s ?? string.Empty).Trim();
            if (result.Length > 2 && result[0] == '"' && result[result.Length - 1] == '"')
            {
                result = result.Substring(1, result.Length - 2);
            }
            return result.Replace("\"\"", "\"");
        }

        /// <summary>
        /// This methods facilitates to return an id for compares, thus we ignore the case.
        /// This methods trim and convert the string to UPPERCASE.
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>an key-id</returns>
        private static string KeyID(string key)
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(key))
            {
                // Trimming and invariant upper-casing make " -bkupdb" and "-BkUpDB" the same key;
                // null or empty gives an empty key.
                result = key.Trim().ToUpper(CultureInfo.InvariantCulture);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// A double-quoted run, spaces included, is one token; anything else splits on whitespace,
        /// so "C:\x y" stays whole.
        /// </summary>
        const string regexCmdLine = @"(""[^""]*"")|([^\s]+)"; // matches words and text surrrounded by " (quots)

        private string script = string.Empty;

        private bool extended = false;
        private bool tsql = false;

        static readonly Regex regex = new Regex(
            regexCmdLine,
            RegexOptions.IgnoreCase
            | RegexOptions.Multiline
            | RegexOptions.Compiled
            | RegexOptions.CultureInvariant);

        /// <summary>
        /// Per instance, so each ScriptParser keeps its own option table. Setting Script on one
        /// instance clears and refills only that instance's options.
        /// </summary>
        readonly Hashtable hash = new Hashtable();

        public ScriptParser()
        {
        }

        #region properties

        public string Script
        {
            get
            {
                return script;
            }
            set
            {
                // Reset first so switches and flags from a previous script never survive a new
                // assignment.
                extended = false;
                hash.Clear();

                script = value ?? string.Empty;

                int pos = script.IndexOf("/**");
                // Only a marker after the first character cuts the text, and line breaks are
                // removed only in that case; otherwise the regex treats them as whitespace.
                if (pos > 0)
                {
                    script = script.Substring(0, pos).Replace(Environment.NewLine, "").Trim();
                }

                // Doubled single quotes, the T-SQL escape inside a string literal, become single
                // ones before the opening quote is searched for.
                script = script.Replace("''", "'"); // convert '' to '
                string text = script.ToUpper(CultureInfo.InvariantCulture);

                extended = text.IndexOf("xp_slssqlmaint".ToUpper(CultureInfo.InvariantCulture)) > -1;
                // xp_sqlmaint is not a substring of xp_slssqlmaint, so a script calling only the
                // latter has simple false and extended true.
                bool simple = text.IndexOf("xp_sqlmaint".ToUpper(CultureInfo.InvariantCulture)) > -1;

                // Empty text or text naming neither procedure is treated as plain T-SQL, and the
                // switch table stays empty.
                this.tsql = string.IsNullOrEmpty(script) || !(simple || extended);

                if (!this.tsql)
                {
                    if (extended || text.IndexOf("xp_sqlmaint".ToUpper(CultureInfo.InvariantCulture)) > -1)
                    {
                        this.tsql = false;
                        // The first single quote opens the argument string, so it and all text
                        // before it are dropped; without a quote no switches are read.
                        int startIndex = text.IndexOf('\'');

                        if (startIndex > -1)
                        {
                            script = script.Remove(0, startIndex + 1);

                            MatchCollection matches = regex.Matches(script);

                            for (int i = 0; i < matches.Count; i++)
                            {
                                string param = matches[i].Value;

                                // Tokens not starting with '-' and not taken as a value of an
                                // earlier switch are ignored.
                                if (!string.IsNullOrEmpty(param) && param[0] == '-')
                                {
                                    List<string> cl;
                                    string key = KeyID(param);

                                    // A repeated switch extends its list: "-X a -X b" gives -X the
                                    // values a and b.
                                    if (!hash.ContainsKey(key))
                                    {
                                        cl = new List<string>();
                                    }
                                    else
                                    {
                                        cl = (List<string>)hash[key];
                                    }

                                    while (i < matches.Count - 1)
                                    {
                                        param = matches[i + 1].Value;

                                        int num;
                                        // A token starting with '-' ends the value list unless it
                                        // parses as an integer, so in "-N -5" the -5 is a value of
                                        // -N.
                                        if (!int.TryParse(param, out num) &&
                                            (string.IsNullOrEmpty(param) || param[0] == '-'))
                                        {
                                            break;
                                        }

                                        string val = (UnquotedStr(param) ?? string.Empty).Trim();
                                        // Values that trim to empty are skipped.
                                        if (!string.IsNullOrEmpty(val))
                                        {
                                            cl.Add(val);
                                        }
                                        i++;
                                    }

                                    // Stored even with no values, so Contains returns true while
                                    // Params returns an empty array.
                                    hash[key] = cl;
                                }
                            }
                        }
                    }

                }
            }
        }

        public void RemoveKey(string key)
        {
            string keyID = KeyID(key);
            if (hash.Contains(keyID))
            {
                hash.Remove(keyID);
            }
        }

        public bool Extended
        {
            get
            {
                return extended;
            }
        }

        public bool IsTSQL
        {
            get
            {
                return tsql;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Returns a new array on each call, so changing it does not touch the table; unknown keys
        /// give an empty array.
        /// </summary>
        public string[] Params(string key)
        {
            string keyID = KeyID(key);
            if (hash.ContainsKey(keyID))
            {
                return ((List<string>)hash[keyID]).ToArray();
            }

            return new string[0];
        }

        public bool Contains(string key)
        {
            return hash.ContainsKey(KeyID(key));
        }

        /// <summary>
        /// Uses only the first value; no key or no values gives 0, and a non-numeric first value
        /// makes int.Parse throw.
        /// </summary>
        public int ReadInteger(string key)
        {
            string[] sn = Params(key);
            if (sn != null && sn.Length > 0)
            {
                return int.Parse(sn[0]);
            }
            return 0;
        }

        /// <summary>
        /// First value of the switch, or an empty string when the switch is absent or has no
        /// values.
        /// </summary>
        public string ReadString(string key)
        {
            string result = string.Empty;

            if (Contains(key))
            {
                string[] ss = Params(key);
                if (ss.Length > 0)
                {
                    result = ss[0];
                }
            }

            return result;
        }

        /// <summary>
        /// Joins all values with commas and drops the trailing one: values PRIMARY and FG2 give
        /// "PRIMARY,FG2"; an absent switch gives an empty string.
        /// </summary>
        public string ReadFileGroups(string key)
        {
            string result = string.Empty;
            StringBuilder sb = new StringBuilder();
            if (Contains(key))
            {
                string[] ss = Params(key);
                foreach (string s in ss)
                {
                    sb.AppendFormat("{0},", s);
                }

                if (sb.Length > 0)
                {
                    sb.Length -= 1;
                }

                result = sb.ToString();
            }
            return result;
        }

        /// <summary>
        /// Expects the unit name alone, as in "days" giving Day; an absent switch, an empty value
        /// or an unknown name ends in the generic exception below.
        /// </summary>
        public TypeTimeUnit ReadTimeUnitType(string key)
        {
            try
            {
                string s = ReadString(key).Trim().ToUpper(CultureInfo.InvariantCulture);
                if (typeUnit.ContainsKey(s))
                {
                    return (TypeTimeUnit)typeUnit.Value(s);
                }
            }
            catch
            {
            }

            throw new Exception("Error in ReadTimeUnitType");
        }

        /// <summary>
        /// Writes the parsed period and unit into the target; any failure, including a null target,
        /// is rethrown with the inner message prefixed.
        /// </summary>
        public static void ReadTypeAndPeriod(string value, IOlderThanTimeUnits olderThanTimeUnits)
        {
            try
            {
                int period;
                TypeTimeUnit typeTimeUnit;
                ReadTypeAndPeriod(value, out typeTimeUnit, out period);

                olderThanTimeUnits.OlderThanTimeUnits = period;
                olderThanTimeUnits.OlderThanTimeUnitType = typeTimeUnit;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in ReadTypeAndPeriod: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Parses the value at position index of the switch, e.g. index 1 of "-X 2DAYS 4WEEKS"
        /// gives Week and 4; a bad index or value is rethrown as a generic exception.
        /// </summary>
        public void ReadTypeAndPeriod(string key, int index, out TypeTimeUnit thanTimeUnitType, out int thanTimeUnits)
        {
            try
            {
                ReadTypeAndPeriod(Params(key)[index], out thanTimeUnitType, out thanTimeUnits);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in ReadTypeAndPeriod: {0}", ex.Message));
            }
        }

        public static void ReadTypeAndPeriod(string value, out TypeTimeUnit thanTimeUnitType, out int thanTimeUnits)
        {
            // Defaults satisfy the out-parameter rule; a valid value overwrites both.
            thanTimeUnits = 0;
            thanTimeUnitType = TypeTimeUnit.Hour;

            bool throwEx = string.IsNullOrEmpty(value);
            if (!throwEx)
            {
                // The value must start with a digit; the leading digits form the count and the
                // rest, trimmed and upper-cased, must name a unit: "12 days" gives 12 and Day,
                // "4WEEKS" gives 4 and Week.
                char ch = value[0];
                throwEx = !char.IsDigit(ch);
                if (!throwEx)
                {
                    List<char> digitChar = new List<char>();
                    int pos = 0;
                    int len = value.Length;
                    while (pos < len && char.IsDigit(ch))
                    {
                        digitChar.Add(ch);
                        ch = value[++pos];
                    }
                    throwEx = pos > len;
                    if (!throwEx)
                    {
                        thanTimeUnits = int.Parse(new string(digitChar.ToArray()));
                        string typeUnitStr = value.Substring(pos).Trim().ToUpper(CultureInfo.InvariantCulture);
                        throwEx = !typeUnit.ContainsKey(typeUnitStr);
                        if (!throwEx)
                        {
                            thanTimeUnitType = (TypeTimeUnit)typeUnit.Value(typeUnitStr);
                        }
                    }
                }
            }

            if (throwEx)
            {
                throw new Exception(string.Format("Invalid value: \"{0}\"", value));
            }
        }

        /// <summary>
        /// Upper-cases the value so "tape" maps to Tape; any lookup or cast failure becomes one
        /// generic exception.
        /// </summary>
        public EnumBackupDeviceType ReadDeviceType(string key)
        {
            try
            {
                string s = ReadString(key).Trim().ToUpperInvariant();
                return (EnumBackupDeviceType)deviceType.Value(s);
            }
            catch (Exception)
            {
                throw new Exception("Error in ReadDeviceType");
            }
        }

        /// <summary>
        /// Reverse lookup in the same table, so Disk gives "DISK".
        /// </summary>
        public static string WriteDeviceType(EnumBackupDeviceType enumBackupDeviceType)
        {
            return deviceType.Key(enumBackupDeviceType);
        }

        /// <summary>
        /// Case-insensitive match using the current culture: an array holding "Disk" contains
        /// "DISK".
        /// </summary>
        public static bool ValueContains(string[] param, string value)
        {
            foreach (string s in param)
            {
                if (string.Compare(s, value, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the first -DELTYPE value; FileAny is the result when the switch is missing or the
        /// lookup returns null.
        /// </summary>
        public FileBackupType ReadFileBackupType()
        {
            FileBackupType result = FileBackupType.FileAny;

            string ss = ReadString("-DELTYPE");

            if (!string.IsNullOrEmpty(ss))
            {
                object v = fileBackupType.Value(ss);
                if (v != null)
                {
                    result = (FileBackupType)v;
                }
            }

            return result;
        }

        public static string WriteTypeAndPeriod(IOlderThanTimeUnits olderThanTimeUnits)
        {
            return WriteTypeAndPeriod(olderThanTimeUnits.OlderThanTimeUnitType, olderThanTimeUnits.OlderThanTimeUnits);
        }

        /// <summary>
        /// Count first, then unit name, the form ReadTypeAndPeriod reads back: Month and 3 give
        /// "3MONTHS".
        /// </summary>
        public static string WriteTypeAndPeriod(TypeTimeUnit thanTimeUnitType, int thanTimeUnits)
        {
            try
            {
                return string.Format("{0}{1}", thanTimeUnits, WriteType(thanTimeUnitType));
            }
            catch (Exception)
            {
                throw new Exception("Error in WriteTypeAndPeriod: TypeTimeUnit = " + thanTimeUnitType);
            }
        }

        /// <summary>
        /// A unit with no name in the table throws rather than writing an incomplete value.
        /// </summary>
        public static string WriteType(TypeTimeUnit thanTimeUnitType)
        {
            string ss = typeUnit.Key(thanTimeUnitType);
            if (string.IsNullOrEmpty(ss))
            {
                throw new Exception("Error in WriteType");
            }

            return ss;
        }

        public static string WriteFileBackupType(FileBackupType backupType)
        {
            return fileBackupType.Key(backupType);
        }
        #endregion

        public override string ToString()
        {
            return script;
        }

        /// <summary>
        /// Compares the script text with obj.ToString(), so a plain string holding the same
        /// processed script also counts as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return string.Compare(script, obj.ToString()) == 0;
        }

        public override int GetHashCode()
        {
            return script.GetHashCode();
        }
        #region private members

        /// <summary>
        /// Names are upper case because ReadDeviceType upper-cases its input before lookup, as the
        /// period readers do for typeUnit.
        /// </summary>
        private static readonly NamedKeyValueList deviceType = new NamedKeyValueList 
        {
            {"DISK", EnumBackupDeviceType.Disk}, 
            {"TAPE", EnumBackupDeviceType.Tape}, 
            {"TSM", EnumBackupDeviceType.TSM}, 
            {"TSMARCHIVE", EnumBackupDeviceType.TsmArchive},
            {"SMARTDISK", EnumBackupDeviceType.SmartDisk}
        };

        /// <summary>
        /// Keys here are mixed case, and ReadFileBackupType passes the value without changing its
        /// case.
        /// </summary>
        private static readonly NamedKeyValueList fileBackupType = new NamedKeyValueList 
        {
            {"FileBkup", FileBackupType.FileBack}, 
            {"FileRpt", FileBackupType.FileRpt}, 
            {"FileAny", FileBackupType.FileAny}
        };

        private static readonly NamedKeyValueList typeUnit = new NamedKeyValueList 
        {
            {"MINUTES", TypeTimeUnit.Minute}, 
            {"HOURS", TypeTimeUnit.Hour}, 
            {"DAYS", TypeTimeUnit.Day}, 
            {"WEEKS", TypeTimeUnit.Week}, 
            {"MONTHS", TypeTimeUnit.Month}, 
            {"YEARS", TypeTimeUnit.Year}
        };

        #endregion

    }

}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Quest.MaintenancePlan.Interfaces.Enumerations;

namespace Quest.MaintenancePlan.Interfaces.Utils
{
    /// <summary>
    /// Helpers for writing T-SQL and maintenance switch scripts, and the backup engine versions
    /// that features depend on.
    /// </summary>
    public static class ScriptConsts
    {
        #region backup engine versions
        public static readonly Version Version480 = new Version(4, 8, 0, 0);
        public static readonly Version Version500 = new Version(5, 0, 0, 0);
        public static readonly Version Version511 = new Version(5, 1, 1, 0);
        public static readonly Version Version520 = new Version(5, 2, 0, 0);
        public static readonly Version Version530 = new Version(5, 3, 0, 0);
        public static readonly Version Version600 = new Version(6, 0, 0, 0);
        public static readonly Version Version610 = new Version(6, 1, 0, 0);
        public static readonly Version Version650 = new Version(6, 5, 0, 0);
        public static readonly Version Version700 = new Version(7, 0, 0, 0);
        #endregion

        /// <summary>
        /// Day tokens of switch scripts (-ExcludeDays), upper case, Sunday first.
        /// </summary>
        public static readonly string[] ShortWeekDays = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };

        public static readonly Dictionary<string, DaysOfWeek> HashDaysOfWeek = new Dictionary<string, DaysOfWeek>
        {
            { "SUN", DaysOfWeek.Sunday },
            { "MON", DaysOfWeek.Monday },
            { "TUE", DaysOfWeek.Tuesday },
            { "WED", DaysOfWeek.Wednesday },
            { "THU", DaysOfWeek.Thursday },
            { "FRI", DaysOfWeek.Friday },
            { "SAT", DaysOfWeek.Saturday }
        };

        /// <summary>
        /// Characters a package object (plan, subplan, task) name cannot hold.
        /// </summary>
        private static readonly char[] invalidNameChars = { '/', '\\', ':', '[', ']', '.', '=' };

        #region quoting
        /// <summary>
        /// Doubles single quotes, for text placed inside a T-SQL string literal; null gives "".
        /// </summary>
        public static string EscapeString(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// T-SQL string literal without the N prefix: ab'c gives 'ab''c'.
        /// </summary>
        public static string SingleQuotedStr(this string value)
        {
            return "'" + EscapeString(value) + "'";
        }

        /// <summary>
        /// T-SQL delimited identifier: a]b gives [a]]b].
        /// </summary>
        public static string QuoteName(this string value)
        {
            return "[" + (value ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Switch script value in double quotes: a b gives "a b".
        /// </summary>
        public static string DoubleQuotedStr(string value)
        {
            return "\"" + value + "\"";
        }

        /// <summary>
        /// Escapes double quotes with a backslash, for a name that is then double-quoted.
        /// </summary>
        public static string DoubleDashQuotedStr(string value)
        {
            return (value ?? string.Empty).Replace("\"", "\\\"");
        }

        /// <summary>
        /// A GUID text as a quoted T-SQL literal, without braces (callers add N where they want it).
        /// </summary>
        public static string GuidToID(string id)
        {
            return SingleQuotedStr((id ?? string.Empty).Trim().Trim('{', '}'));
        }

        /// <summary>
        /// Date and time in ISO 8601 form, read the same way whatever the server's date format.
        /// </summary>
        public static string DateTimeSql(DateTime value)
        {
            return value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }
        #endregion

        #region formatting
        /// <summary>
        /// string.Format with the invariant culture, so scripts do not depend on the user's locale.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static void Append(StringBuilder sb, string value)
        {
            sb.Append(value);
        }

        public static void AppendFormat(StringBuilder sb, string format, params object[] args)
        {
            sb.Append(Format(format, args));
        }

        /// <summary>
        /// One switch and its value: "-Rpt value ".
        /// </summary>
        public static void AppendFormat01(StringBuilder sb, string key, object value)
        {
            AppendFormat(sb, "{0} {1} ", key, value);
        }

        /// <summary>
        /// One index option: "PAD_INDEX = ON, ".
        /// </summary>
        public static void AppendBool(StringBuilder sb, string name, bool value)
        {
            AppendFormat(sb, "{0} = {1}, ", name, value ? "ON" : "OFF");
        }
        #endregion

        #region names and paths
        /// <summary>
        /// Removes the characters a package object name cannot hold; null gives "".
        /// </summary>
        public static string ValidateName(string name)
        {
            var result = new StringBuilder(name ?? string.Empty);
            foreach (char c in invalidNameChars)
                result.Replace(c.ToString(), string.Empty);
            return result.ToString();
        }

        /// <summary>
        /// Adds a backslash to a non-empty server path that does not end with one.
        /// </summary>
        public static string IncludeTrailingPathDelimiter(string path)
        {
            path = path ?? string.Empty;
            return path.Length == 0 || path.EndsWith("\\") ? path : path + "\\";
        }

        /// <summary>
        /// "bak" and ".bak" give ".bak"; an empty extension stays empty.
        /// </summary>
        public static string IncludeDotExtension(string extension)
        {
            extension = extension ?? string.Empty;
            return extension.Length == 0 || extension.StartsWith(".") ? extension : "." + extension;
        }

        /// <summary>
        /// Folder, file name and extension joined into one server path.
        /// </summary>
        public static string MakeFullFileName(string directory, string fileName, string extension)
        {
            return IncludeTrailingPathDelimiter(directory) + fileName + IncludeDotExtension(extension);
        }

        /// <summary>
        /// Folder part of a server path (Windows separators, whatever the local platform):
        /// C:\Rpt\a.txt gives C:\Rpt; a bare name gives "".
        /// </summary>
        public static string FileDirectory(string fullFileName)
        {
            fullFileName = fullFileName ?? string.Empty;
            int pos = fullFileName.LastIndexOf('\\');
            return pos < 0 ? string.Empty : fullFileName.Substring(0, pos);
        }
        #endregion
    }
}

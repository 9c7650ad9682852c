/*
 * The class is internal, so it is visible only inside its own assembly. Its members are plain
 * static methods, so SingleQuotedStr and QuoteName are called as ScriptConsts.SingleQuotedStr(s)
 * and cannot be used as extensions on a string from this namespace.
 */
namespace Quest.MaintenancePlan.PL.Interfaces.Utils
{
    /// <summary>
    /// Inside Quest.MaintenancePlan.PL.*, a relative "Interfaces.Utils.ScriptConsts" (and "using
    /// Interfaces.Utils") finds Quest.MaintenancePlan.PL.Interfaces first, so it lands here. Each
    /// member forwards to Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.
    /// </summary>
    internal static class ScriptConsts
    {
        /// <summary>
        /// Holds the same Version object as the public field, read when this class is first
        /// initialized, so comparisons against either field give the same result.
        /// </summary>
        public static readonly System.Version Version700 = global::Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.Version700;

        public static string SingleQuotedStr(string value)
        {
            return global::Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.SingleQuotedStr(value);
        }

        public static string QuoteName(string value)
        {
            return global::Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.QuoteName(value);
        }

        public static string DoubleQuotedStr(string value)
        {
            return global::Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.DoubleQuotedStr(value);
        }

        public static string GuidToID(string id)
        {
            return global::Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.GuidToID(id);
        }

        public static string ValidateName(string name)
        {
            return global::Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.ValidateName(name);
        }

        /// <summary>
        /// The public Format applies the invariant culture. args is passed on as the same array, so
        /// the params expansion happens only once, at the caller.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            return global::Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts.Format(format, args);
        }
    }
}

/*
 * Base class for the tree-browser helpers: subclasses supply the roots, the children and the
 * folder operations. This class keeps a list of file-name patterns and decides which file names
 * may be shown. BrowserNodeCollection.Add calls Check for each file entry, so Mask must be set
 * before listing for the filter to apply.
 */
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Runtime.InteropServices;

namespace Quest.MaintenancePlan.PL.Utils.Browser
{
    public abstract class BrowserHelper : IBrowserHelper
    {
        /// <summary>
        /// Null until Mask is set; null and empty both mean no filtering.
        /// </summary>
        private string[] maskList;

        /// <summary>
        /// Windows shell wildcard match from shlwapi, so a pattern such as '*.bak' follows the
        /// shell's matching rules.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "PathMatchSpecW", CharSet = CharSet.Auto)]
        public static extern bool PathMatchSpec(string pszFile, string pszSpec);

        protected BrowserHelper()
            : base()
        {
            IsNetwork = false;
        }

        [DefaultValue("")]
        public string Mask
        {
            get
            {
                StringBuilder result = new StringBuilder();
                if (maskList != null)
                {
                    // Joins the patterns with '|' and then drops the trailing separator, so
                    // {'*.bak', '*.trn'} gives '*.bak|*.trn'.
                    foreach (string mask in maskList)
                        result.AppendFormat("{0}|", mask);
                    if (result.Length > 0)
                        result.Length -= 1;
                }
                return result.ToString();
            }
            set
            {
                // Null or empty text clears all patterns, so Check then passes every name.
                if (!string.IsNullOrEmpty(value))
                {
                    // Splits on '|' and removes blank pieces. '*.bak|| *.trn' keeps '*.bak' and '
                    // *.trn', the second with its leading space, because the trim is used only for
                    // the emptiness test.
                    ArrayList list = new ArrayList(value.Split('|'));

                    for (int i = list.Count - 1; i > -1; i--)
                    {
                        if (string.IsNullOrEmpty(list[i].ToString().Trim()))
                            list.RemoveAt(i);
                    }
                    
                    maskList = list.ToArray(typeof(string)) as string[];
                }
                else
                    maskList = new string[0];
            }
        }

        #region IBrowserHelper

        public abstract BrowserNodeCollection GetRoots();

        public abstract BrowserNodeCollection GetChildNodes(string fullPath);

        public abstract BrowserNode Create(string fullPath, string folderName);

        public abstract bool Delete(string fullPath);

        public abstract BrowserNode Rename(string fullPath, string newName);

        /// <summary>
        /// A name passes if it matches any pattern in the list. With no patterns, everything
        /// passes.
        /// </summary>
        public bool Check(string text)
        {
            if (maskList != null && maskList.Length > 0)
            {
                foreach (string mask in maskList)
                {
                    if (!string.IsNullOrEmpty(mask) && PathMatchSpec(text, mask))
                        return true;
                }
                return false;
            }
            return true;
        }

        public bool IsNetwork { get; protected set; }
        #endregion
    }
}

namespace Quest.MaintenancePlan.PL.Utils.Browser
{
    /// <summary>
    /// Browses a tree of folders and files (server, local or network) and edits its folders.
    /// </summary>
    public interface IBrowserHelper
    {
        bool IsNetwork { get; }
        BrowserNodeCollection GetRoots();
        BrowserNodeCollection GetChildNodes(string fullPath);
        BrowserNode Create(string fullPath, string folderName);
        bool Delete(string fullPath);
        BrowserNode Rename(string fullPath, string newName);
        /// <summary>Whether a name passes the helper's masks.</summary>
        bool Check(string text);
    }
}

/*
 * Browses the file system of the SQL Server machine behind a CoreConnection, so paths refer to the
 * server's disks rather than local ones. Listing and folder operations all go through
 * Connection.QueryHelper, whose boolean results report success. SQLBackupBrowserHelper narrows
 * this to the server's backup directories: a single root opens onto those directories, and deeper
 * paths use the general server browsing.
 */
using System;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.Utils.Objects;

namespace Quest.MaintenancePlan.PL.Utils.Browser
{
    public class SQLBrowserHelper : BrowserHelper
    {
        /// <summary>
        /// Supplies the server name used in labels and the query helper used for every operation.
        /// </summary>
        protected CoreConnection Connection { get; private set; }

        public SQLBrowserHelper(CoreConnection connection)
            : base()
        {
            Connection = connection;
        }

        public IBrowserHelper BackupHelper
        {
            // Each read builds a new helper on the same connection and copies the current mask by
            // passing it through the Mask string.
            get { return new SQLBackupBrowserHelper(Connection) {Mask = Mask}; }
        }

        #region IBrowserHelper Members

        public override BrowserNodeCollection GetRoots()
        {
            BrowserNodeCollection result = new BrowserNodeCollection();
            string srvName = "[" + Connection.ServerName + "]";
            foreach (string drive in Connection.QueryHelper.FileSystemMedia())
            {
                // The label drops the last two characters of the drive string and adds '$' after
                // the bracketed server name. For a drive 'C:\' on server DB1 this gives '[DB1]C$',
                // and the node path keeps the drive string unchanged.
                result.Add(srvName + drive.Substring(0, drive.Length - 2) + "$", drive, this, BrowserNodeType.Media);
            }
            return result;
        }

        public override BrowserNodeCollection GetChildNodes(string fullPath)
        {
            BrowserNodeCollection result = new BrowserNodeCollection();
            foreach (FileSystem fileSystem in Connection.QueryHelper.FileSystemField(fullPath))
            {
                // Folder paths get a trailing backslash and file paths do not; file entries still
                // go through the mask filter.
                result.Add(fileSystem.Name, fileSystem.Name + (fileSystem.FileType == FileType.File ? String.Empty : "\\"),
                    this  ,fileSystem.FileType == FileType.File ? BrowserNodeType.File : BrowserNodeType.Folder);
            }
            // Groups the nodes by type and then by the base name ordering, through
            // BrowserNode.CompareTo.
            result = Sort(result);
            return result;
        }

        private static BrowserNodeCollection Sort(BrowserNodeCollection nodes)
        {
            // Sorts through an array and refills the same collection, so the object returned is
            // the one passed in. Re-adding uses List.Add and does not filter again.
            BrowserNode[] arr = new BrowserNode[nodes.Count];
            nodes.CopyTo(arr, 0);
            Array.Sort(arr);
            nodes.Clear();
            foreach (BrowserNode node in arr)
            {
                nodes.Add(node);
            }
            return nodes;
        }

        public override BrowserNode Create(string fullPath, string folderName)
        {
            BrowserNode result = null;
            // Returns null when the server reports failure, so callers must check the result
            // before using the node.
            if (Connection.QueryHelper.FileSystemHelper(fullPath, FileOperation.MkDir))
                result = new BrowserNode(folderName, folderName + "\\", this, BrowserNodeType.Folder);
            return result;
        }

        public override bool Delete(string fullPath)
        {
            return Connection.QueryHelper.FileSystemHelper(fullPath, FileOperation.RmDir);
        }

        public override BrowserNode Rename(string fullPath, string newName)
        {
            BrowserNode result = null;
            // As with Create, a failed rename returns null instead of a node.
            if (Connection.QueryHelper.FileSystemHelper(fullPath, newName, FileOperation.Rename))
                result = new BrowserNode(newName, newName + "\\", this, BrowserNodeType.Folder);
            return result;
        }
        #endregion
    }

    /// <summary>
    /// Rename is not overridden, so renaming at any level uses the general server rename.
    /// </summary>
    public class SQLBackupBrowserHelper : SQLBrowserHelper
    {
        /// <summary>
        /// The backup tree treats an empty path as its root.
        /// </summary>
        private static bool isRoot(string fullPath)
        {
            return string.IsNullOrEmpty(fullPath);
        }

        public SQLBackupBrowserHelper(CoreConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// The single root has an empty path, so expanding it sends GetChildNodes into its root
        /// branch.
        /// </summary>
        public override BrowserNodeCollection GetRoots()
        {
            return new BrowserNodeCollection
            {
                { "Backup directories", string.Empty, this, BrowserNodeType.SpecialFolder }
            };
        }

        public override BrowserNodeCollection GetChildNodes(string fullPath)
        {
            BrowserNodeCollection result;
            if (isRoot(fullPath))
            {
                result = new BrowserNodeCollection();
                // At the root, lists the server's backup directories as folders; unlike deeper
                // levels, they are not sorted.
                foreach (string drive in Connection.QueryHelper.BackupField(Connection.ServerName))
                {
                    result.Add(drive, drive + "\\", this, BrowserNodeType.Folder);
                }
            }
            else
                result = base.GetChildNodes(fullPath);
            return result;
        }

        public override BrowserNode Create(string fullPath, string folderName)
        {
            BrowserNode result;
            if (isRoot(fullPath))
            {
                // The helper's outcome is not checked here, and a node is returned either way.
                Connection.QueryHelper.BackupFieldHelper(Connection.ServerName, folderName, FileOperation.MkDir);
                result = new BrowserNode(folderName, folderName + "\\", this, BrowserNodeType.Folder);
            }
            else
                result = base.Create(fullPath, folderName);
            return result;
        }

        public override bool Delete(string fullPath)
        {
            bool result = true;
            // At the root the result stays true whatever the helper does.
            if (isRoot(fullPath))
                Connection.QueryHelper.BackupFieldHelper(Connection.ServerName, fullPath, FileOperation.RmDir);
            else
                result = base.Delete(fullPath);
            return result;
        }
    }
}

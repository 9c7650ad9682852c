/*
 * Browses the local file system. An empty path lists the machine's drives, and any other path
 * lists the folders and mask-filtered files directly inside it. Folder create, delete and rename
 * act on disk at once through System.IO. The single root node has an empty path, which is what
 * makes GetChildNodes list the drives when the root is expanded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Quest.MaintenancePlan.PL.Utils.Browser
{
    public class FileSystemBrowserHelper : BrowserHelper
    {
        const string csFloppy = "3.5 Floppy ({0})";
        const string csLocal = "Local Disk ({0})";
        const string csCDROM = "CD ROM ({0})";

        /// <summary>
        /// Removable drives are labelled as floppies only under these two letters.
        /// </summary>
        static readonly List<string> floppy = new List<string>() { "A:", "B:" };

        public override BrowserNodeCollection GetRoots()
        {
            return new BrowserNodeCollection
            {
                { "Computer", string.Empty, this, BrowserNodeType.SpecialFolder }
            };
        }

        public override BrowserNodeCollection GetChildNodes(string fullPath)
        {
            BrowserNodeCollection result = new BrowserNodeCollection();
            if (string.IsNullOrEmpty(fullPath))
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    // Drive types without a case below keep '{0}' and show only the bare name,
                    // such as 'E:'.
                    string mask = "{0}";
                    string fullName = drive.Name;

                    string name  = fullName;
                    // Drops the trailing backslash for the label only; the node's path keeps it. A
                    // fixed drive 'C:\' becomes 'Local Disk (C:)' with path 'C:\'.
                    if (fullName.EndsWith("\\"))
                        name = fullName.Substring(0, fullName.Length - 1);

                    switch (drive.DriveType)
                    {
                        case DriveType.Removable:
                            if (floppy.Contains(name))
                                mask = csFloppy;
                            break;
                        case DriveType.Fixed:
                            mask = csLocal;
                            break;
                        case DriveType.CDRom:
                            mask = csCDROM;
                            break;
                    }

                    result.Add(string.Format(mask, name), fullName, this, BrowserNodeType.Media);
                }
            }
            else
            {
                DirectoryInfo directory = new DirectoryInfo(fullPath);
                // GetDirectories and GetFiles throw for a missing or inaccessible folder, and
                // nothing here catches that.
                foreach (DirectoryInfo current in directory.GetDirectories())
                {
                    string name = current.Name;
                    // Node paths here hold only the entry's own name, with a trailing backslash
                    // for folders, not the full path.
                    result.Add(name, name + "\\", this, BrowserNodeType.Folder);
                }

                foreach (FileInfo file in directory.GetFiles())
                {
                    string name = file.Name;
                    result.Add(name, name, this, BrowserNodeType.File);
                }
            }

            return result;
        }

        public override BrowserNode Create(string fullPath, string folderName)
        {
            // CreateDirectory also creates any missing parent folders and does nothing if the
            // folder already exists.
            Directory.CreateDirectory(fullPath);
            return new BrowserNode(folderName, folderName + "\\", this, BrowserNodeType.Folder);
        }

        public override bool Delete(string fullPath)
        {
            // Directory.Delete without the recursive flag throws on a non-empty folder, so true is
            // returned only after a successful delete.
            Directory.Delete(fullPath);
            return true;
        }

        public override BrowserNode Rename(string fullPath, string newName)
        {
            // Expects fullPath to end in a separator. 'C:\Data\Old\' is cut to 'C:\Data\Old', its
            // parent 'C:\Data' is taken, and renaming to New moves the folder to 'C:\Data\New'.
            string parent = Path.GetDirectoryName(fullPath.Substring(0, fullPath.Length - 1));
            Directory.Move(fullPath, Path.Combine(parent, newName));
            return new BrowserNode(newName, newName + "\\", this, BrowserNodeType.Folder);
        }
    }
}

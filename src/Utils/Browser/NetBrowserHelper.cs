/*
 * Browses Windows network machines and their shares through netapi32. GetRoots lists the
 * workstations and servers reported by NetServerEnum as Network nodes. GetChildNodes on 'SERVER'
 * lists that machine's disk shares, and on 'SERVER\share' or deeper it reads the UNC folder
 * directly with System.IO. Each native buffer is released with NetApiBufferFree in a finally
 * block. The tree is read-only: create, delete and rename throw NotSupportedException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

namespace Quest.MaintenancePlan.PL.Utils.Browser
{
    public class NetBrowserHelper : BrowserHelper
    {
        /// <summary>
        /// Passing -1 asks the native call to allocate a buffer large enough for every entry at
        /// once, so no resume loop is needed.
        /// </summary>
        const int MAX_PREFERRED_LENGTH = -1;
        /// <summary>
        /// GetRoots ORs these two server-type bits to ask for both workstations and servers.
        /// </summary>
        const int SV_TYPE_WORKSTATION = 1;
        const int SV_TYPE_SERVER = 2;

        /// <summary>
        /// Matches the level-100 record of NetServerEnum: a platform id followed by a pointer to
        /// the machine name.
        /// </summary>
        protected struct SERVER_INFO
        {
            public int PlatformId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Name;
        }

        /// <summary>
        /// Share type values as reported by NetShareEnum. Special is the high bit, which is set on
        /// administrative shares such as C$.
        /// </summary>
        [Flags]
        public enum ShareType : int
        {
            Disk = 0x0,
            Printer = 0x1,
            Device = 0x2,
            IPC = 0x3,
            Special = -0x80000000
        }

        /// <summary>
        /// Matches the level-1 share record: name, type and remark, as Unicode strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct SHARE_INFO
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NetName;
            public ShareType ShareType;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Remark;
        }

        #region native

        [DllImport("netapi32", CharSet = CharSet.Unicode)]
        static extern int NetShareEnum(string lpServerName, int dwLevel, out IntPtr lpBuffer, int dwPrefMaxLen, out int entriesRead, out int totalEntries, ref int hResume);

        [DllImport("netapi32", CharSet = CharSet.Auto, SetLastError = true), SuppressUnmanagedCodeSecurity]
        static extern int NetServerEnum(string serverNane, int dwLevel, ref IntPtr pBuf, int dwPrefMaxLen, out int entriesRead, out int totalEntries, int dwServerType, string domain, out int dwResumeHandle);

        [DllImport("netapi32")]
        static extern int NetApiBufferFree(IntPtr lpBuffer);

        #endregion

        public NetBrowserHelper()
            : base()
        {
            IsNetwork = true;
        }

        public override BrowserNodeCollection GetRoots()
        {
            BrowserNodeCollection result = new BrowserNodeCollection();
            IntPtr pBuf = IntPtr.Zero;
            try
            {
                int entriesRead, totalEntries, resumeHandle;
                // Level 100 returns SERVER_INFO records, and the null domain argument asks for the
                // primary domain.
                int retVal = NetServerEnum(null, 100, ref pBuf, MAX_PREFERRED_LENGTH, out entriesRead, out totalEntries, SV_TYPE_WORKSTATION | SV_TYPE_SERVER, null, out resumeHandle);
                // A non-zero status leaves the result empty without throwing.
                if (retVal == 0)
                {

                    for (int i = 0; i < entriesRead; i++)
                    {
                        // Records lie back to back in the buffer, so entry i starts at i times the
                        // marshalled record size.
                        IntPtr newIntPtr = new IntPtr(pBuf.ToInt64() + (i * Marshal.SizeOf(typeof(SERVER_INFO))));
                        SERVER_INFO svrInfo = (SERVER_INFO)Marshal.PtrToStructure(newIntPtr, typeof(SERVER_INFO));

                        // Adds the node directly, so no mask filtering applies. The path is the
                        // machine name plus a backslash, for example 'SERVER\'.
                        result.Add(new BrowserNode(svrInfo.Name, svrInfo.Name + "\\", this, BrowserNodeType.Network));
                    }
                }
            }
            catch
            {
                // Any failure yields an empty list, and the finally block still frees the buffer.
                return new BrowserNodeCollection();
            }
            finally
            {
                if (pBuf != IntPtr.Zero)
                    NetApiBufferFree(pBuf);
            }

            return result;
        }

        public override BrowserNodeCollection GetChildNodes(string fullPath)
        {
            // Strips one trailing backslash, so 'SERVER\' and 'SERVER' take the same branch.
            if (fullPath.LastIndexOf('\\') == fullPath.Length - 1)
                fullPath = fullPath.Substring(0, fullPath.Length - 1);

            BrowserNodeCollection result = new BrowserNodeCollection();
            // A backslash after the first character means a share or a deeper path, such as
            // 'SERVER\Backups'; a bare machine name has none.
            if (fullPath.LastIndexOf('\\') > 0)
            {
                // comp\drive
                try
                {
                    // Prefixing two backslashes turns 'SERVER\Backups' into the UNC path
                    // \\SERVER\Backups.
                    DirectoryInfo networkDirectory = new DirectoryInfo(@"\\" + fullPath);
                    foreach (DirectoryInfo current in networkDirectory.GetDirectories())
                    {
                        string name = current.Name;
                        result.Add(name, name + "\\", this, BrowserNodeType.Folder);
                    }

                    foreach (FileInfo current in networkDirectory.GetFiles())
                    {
                        string name = current.Name;
                        result.Add(name, name, this, BrowserNodeType.File);
                    }
                }
                catch
                {
                    // An unreachable or denied share gives an empty list rather than an exception.
                    return new BrowserNodeCollection();
                }
            }
            else
            {
                // comp
                IntPtr pBuf = IntPtr.Zero;
                // Unlike the folder branch, errors in this branch are not caught and reach the
                // caller; only the buffer release is guaranteed.
                try
                {
                    int entriesRead, totalEntries, resumeHandle = 0;
                    // Level 1 returns SHARE_INFO records for the named machine.
                    int retVal = NetShareEnum(fullPath, 1, out pBuf, MAX_PREFERRED_LENGTH, out entriesRead, out totalEntries, ref resumeHandle);
                    if (retVal == 0 && entriesRead > 0)
                    {
                        int structSize = Marshal.SizeOf(typeof(SHARE_INFO));
                        int current = 0;
                        IntPtr currentPtr = pBuf.ToInt64() == 0 ? pBuf : new IntPtr(pBuf.ToInt64());
                        while (current < entriesRead)
                        {
                            IntPtr newIntPtr = new IntPtr(currentPtr.ToInt64());
                            SHARE_INFO shInfo = (SHARE_INFO)Marshal.PtrToStructure(newIntPtr, typeof(SHARE_INFO));
                            // Only plain disk shares pass. IPC and printer shares, and
                            // administrative shares whose type carries the Special bit, compare
                            // unequal to 0 and are skipped.
                            if ((int)shInfo.ShareType == (int)ShareType.Disk)
                            {
                                result.Add(new BrowserNode(shInfo.NetName, shInfo.NetName + "\\", this, BrowserNodeType.Folder));
                            }

                            current++;
                            // Moves to the next record by the marshalled record size.
                            currentPtr = new IntPtr(currentPtr.ToInt64() + structSize);
                        }
                    }
                }
                finally
                {
                    if (pBuf != IntPtr.Zero)
                        NetApiBufferFree(pBuf);
                }
            }

            return result;
        }

        public override BrowserNode Create(string fullPath, string folderName)
        {
            // Network shares can only be listed here; no folder changes are offered.
            throw new NotSupportedException();
        }

        public override bool Delete(string fullPath)
        {
            throw new NotSupportedException();
        }

        public override BrowserNode Rename(string fullPath, string newName)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Wraps the Win32 registry functions from advapi32 in an object that holds one open key handle at
 * a time, along with a chosen root hive and a path string for where that handle points. Paths that
 * begin with a backslash are resolved from the root. Other paths are resolved from the currently
 * open key, or from the root if no key is open. OpenKey moves the current key, while CreateKey and
 * DeleteKey act on other keys and leave the current one in place. The value getters and setters
 * all go through the current key, so a key must be opened before them, and text is encoded at one
 * or two bytes per character according to a static width detected by the first constructor call.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Quest.MaintenancePlan.PL.Utils
{
    /// <summary>
    /// Common registry support
    /// </summary>
    /// <example>
    /// RegistryHelper root = new RegistryHelper(RootKey.LocalMashine);
    /// root.CreateKey(@"Software\MyApp");
    /// root.OpenKey(@"Software\MyApp");
    /// root.SetString("Param1", "Value");
    /// </example>
    public class RegistryHelper : IDisposable
    {
        /// <summary>
        /// Predefined root handles, mapped from RootKey in the static table and passed as base
        /// handles for opens, creates and deletes without ever being opened themselves.
        /// </summary>
        private const uint HKEY_CLASSES_ROOT = 0x80000000;
        private const uint HKEY_CURRENT_USER = 0x80000001;
        private const uint HKEY_LOCAL_MACHINE = 0x80000002;
        private const uint HKEY_USERS = 0x80000003;
        private const uint HKEY_PERFORMANCE_DATA = 0x80000004;
        private const uint HKEY_CURRENT_CONFIG = 0x80000005;
        private const uint HKEY_DYN_DATA = 0x80000006;

        /// <summary>
        /// Flags that select the 32- or 64-bit registry view; the constructor ORs the 64-bit flag
        /// into the stored access rights.
        /// </summary>
        private const uint KEY_WOW64_32KEY = 0x0200;
        private const uint KEY_WOW64_64KEY = 0x0100;

        private const uint READ_CONTROL = 0x00020000;

        private const uint ERROR_SUCCESS = 0;

        private const uint STANDARD_RIGHTS_READ = READ_CONTROL;
        private const uint STANDARD_RIGHTS_WRITE = READ_CONTROL;
        private const uint STANDARD_RIGHTS_ALL = (0x001F0000);

        private const uint KEY_QUERY_VALUE = (0x0001);
        private const uint KEY_SET_VALUE = (0x0002);
        private const uint KEY_CREATE_SUB_KEY = (0x0004);
        private const uint KEY_ENUMERATE_SUB_KEYS = (0x0008);
        private const uint KEY_NOTIFY = (0x0010);
        private const uint KEY_CREATE_LINK = (0x0020);
        private const uint _SYNCHRONIZE = (0x00100000);
        private const uint REG_OPTION_NON_VOLATILE = (0x00000000);
        /// <summary>
        /// Mask that clears the synchronize bit from the combined rights below.
        /// </summary>
        private const uint NOT_SYNCHRONIZE = (~_SYNCHRONIZE);

        /// <summary>
        /// Worked value: 0x00020000 | 0x1 | 0x8 | 0x10 = 0x00020019; the synchronize bit is not
        /// set, so the mask leaves it unchanged.
        /// </summary>
        public const uint KEY_READ = ((STANDARD_RIGHTS_READ |
                                              KEY_QUERY_VALUE |
                                              KEY_ENUMERATE_SUB_KEYS |
                                              KEY_NOTIFY)
                                             &
                                             (NOT_SYNCHRONIZE));

        /// <summary>
        /// Worked value: 0x00020000 | 0x2 | 0x4 = 0x00020006.
        /// </summary>
        public const uint KEY_WRITE = ((STANDARD_RIGHTS_WRITE |
                                               KEY_SET_VALUE |
                                               KEY_CREATE_SUB_KEY)
                                              &
                                              (NOT_SYNCHRONIZE));

        /// <summary>
        /// Equals KEY_READ, since KEY_READ has no synchronize bit for the mask to clear.
        /// </summary>
        public const uint KEY_EXECUTE = (KEY_READ &
                                                (NOT_SYNCHRONIZE));

        /// <summary>
        /// Worked value: 0x001F0000 | 0x3F = 0x001F003F, and clearing 0x00100000 leaves 0x000F003F.
        /// </summary>
        public const uint KEY_ALL_ACCESS = ((STANDARD_RIGHTS_ALL |
                                                    KEY_QUERY_VALUE |
                                                    KEY_SET_VALUE |
                                                    KEY_CREATE_SUB_KEY |
                                                    KEY_ENUMERATE_SUB_KEYS |
                                                    KEY_NOTIFY |
                                                    KEY_CREATE_LINK)
                                                   &
                                                   (NOT_SYNCHRONIZE));

        /// <summary>
        /// Maps each RootKey to its predefined handle; built by the first constructor call and
        /// shared by every instance afterwards.
        /// </summary>
        static Hashtable rootKeyHash;

        /// <summary>
        /// Unboxes the handle stored for the enum value; the table stores uint values, so the cast
        /// matches them exactly.
        /// </summary>
        private static uint key(RootKey key) { return (uint)rootKeyHash[key]; }
        /// <summary>
        /// Flushes pending writes of a handle; a zero handle means nothing is open and is reported
        /// as success without calling the API.
        /// </summary>
        protected static uint FlushKey(uint key)
        {
            uint result = ERROR_SUCCESS;
            if (key != 0)
            {
                result = RegFlushKey(key);
            }

            return result;
        }
        /// <summary>
        /// Chooses the handle a path is resolved against: the open key for relative paths, the root
        /// handle for absolute paths or when no key is open. With nothing open, "Software" and
        /// "\Software" both resolve from the root.
        /// </summary>
        protected uint GetBaseKey(bool relative)
        {
            uint result = currentKey;
            if (result == 0 || !relative)
            {
                result = key(rootKey);
            }
            return result;
        }
        /// <summary>
        /// Replaces the current key and path; the old handle is closed here, so callers open the
        /// new handle first, which lets a relative open still use the old one as its base.
        /// </summary>
        protected void ChangeKey(uint key, string path)
        {
            CloseKey();
            currentKey = key;
            currentPath = path;
        }
        /// <summary>
        /// Opens a key with the instance's access rights and returns the raw handle without making
        /// it current; the caller owns that handle and must close it, as DeleteKey does.
        /// </summary>
        protected uint GetKey(string key)
        {
            uint subKey;
            string subPath = RelativePath(key);
            bool relative = IsRelative(key);
            RegOpenKeyEx(
                    GetBaseKey(relative),
                    subPath,
                    0,
                    access,
                    out subKey);
            return subKey;
        }
        /// <summary>
        /// Null or empty counts as relative, so it resolves against the current key; "\Software" is
        /// absolute and "Software" is relative.
        /// </summary>
        protected static bool IsRelative(string value)
        {
            return String.IsNullOrEmpty(value) || (value[0] != '\\');
        }
        /// <summary>
        /// Strips only the single leading backslash of an absolute path, so "\Software\App" becomes
        /// "Software\App"; relative paths, null included, come back unchanged.
        /// </summary>
        protected static string RelativePath(string value)
        {
            if (!IsRelative(value))
            {
                return (value ?? string.Empty).Substring(1);
            }

            return value;
        }

        /// <summary>
        /// Path of the current key as built by OpenKey, with no leading backslash; CloseKey resets
        /// it to empty.
        /// </summary>
        string currentPath = String.Empty;

        /// <summary>
        /// Rights used when opening keys; every constructor overwrites this default with its own
        /// value plus the 64-bit view flag.
        /// </summary>
        private uint access = KEY_ALL_ACCESS;
        private RootKey rootKey;

        /// <summary>
        /// Handle of the open key, where zero means none; CloseKey, DeleteValue and GetBaseKey all
        /// test for zero.
        /// </summary>
        private uint currentKey;
        /// <summary>
        /// When set, the RootKey setter closes the old root handle before switching roots.
        /// </summary>
        private bool closeRootKey;

        /// <summary>
        /// Bytes per character for string values: 1 selects the system default code page and any
        /// other value selects UTF-16; it is detected once, in the first constructor call.
        /// </summary>
        static int defaultCharSize = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryHelper"/> class.
        /// </summary>
        public RegistryHelper()
            : this(RootKey.ClassRoot, KEY_ALL_ACCESS)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryHelper"/> class.
        /// </summary>
        /// <param name="rootKey">The root key.</param>
        public RegistryHelper(RootKey rootKey)
            : this(rootKey, KEY_ALL_ACCESS)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryHelper"/> class.
        /// </summary>
        /// <param name="rootKey">The root key.</param>
        /// <param name="access">The access rights.</param>
        public RegistryHelper(RootKey rootKey, uint access)
        {
            this.rootKey = rootKey;
            // The 64-bit view flag is added to whatever rights are passed, so KEY_READ 0x00020019
            // becomes 0x00020119; the Access setter later stores its value as given, without this
            // flag.
            this.access = access | KEY_WOW64_64KEY; //x64

            // The table and the character width are built only while the table is still null, so
            // later constructions reuse both.
            if (rootKeyHash == null)
            {
                rootKeyHash = new Hashtable() {
                    { RootKey.ClassRoot, HKEY_CLASSES_ROOT },
                    { RootKey.CurrentUser, HKEY_CURRENT_USER },
                    { RootKey.LocalMashine, HKEY_LOCAL_MACHINE },
                    { RootKey.Users, HKEY_USERS },
                    { RootKey.PerformanceData, HKEY_PERFORMANCE_DATA },
                    { RootKey.CurrentConfig, HKEY_CURRENT_CONFIG },
                    { RootKey.DynData, HKEY_DYN_DATA },
                };

                // The buffer holds two nonzero bytes followed by two zero bytes; CharSet.Auto
                // binds lstrlen to its ANSI or wide variant, counting bytes gives 2 and counting
                // two-byte characters gives 1, so 3 minus the result yields 1 or 2.
                sbyte[] lo = new sbyte[4] { 0x41, 0x41, 0, 0 };
                defaultCharSize = 3 - lstrlen(lo);
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="RegistryHelper"/> class.
        /// </summary>
        ~RegistryHelper()
        {
            // Releases the open handle when the object is collected without an explicit Dispose.
            Dispose();
        }
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing, because CloseKey skips a zero handle.
            CloseKey();
        }

        /// <summary>
        /// Handles are passed as uint to match the root constants and the currentKey field;
        /// CharSet.Auto lets the marshaler pick the ANSI or wide entry point for each import.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegDeleteKeyEx(uint hkey, string subkey, uint sam, uint reserved);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegCreateKeyEx(uint hkey,
                                                   string subkey,
                                                   uint reserved,
                                                   string lpClass,
                                                   uint options,
                                                   uint sam,
                                                   IntPtr securityAttributes,
                                                   out uint result,
                                                   uint disposition);

        /// <summary>
        /// Only the subkey count and the longest subkey name length are requested, with null
        /// pointers for the rest; DeleteKey uses both to size its enumeration.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegQueryInfoKey(uint hKey,
                                                    IntPtr lpClass,
                                                    IntPtr lpcbClass,
                                                    IntPtr lpReserved,
                                                    out uint lpcSubKeys,
                                                    out uint lpcbMaxSubKeyLen,
                                                    IntPtr lpcbMaxClassLen,
                                                    IntPtr lpcValues,
                                                    IntPtr lpcbMaxValueNameLen,
                                                    IntPtr lpcbMaxValueLen,
                                                    IntPtr lpcbSecurityDescriptor,
                                                    IntPtr lpftLastWriteTime);

        /// <summary>
        /// lpcbName is in and out: the buffer capacity in characters goes in, and the length of the
        /// returned name comes out.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegEnumKeyEx(uint hKey,
                                                 uint dwIndex,
                                                 System.Text.StringBuilder lpName,
                                                 ref uint lpcbName,
                                                 IntPtr lpReserved,
                                                 IntPtr lpClass,
                                                 IntPtr lpcbClass,
                                                 IntPtr lpftLastWriteTime);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegDeleteKey(uint hkey, string subKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegCloseKey(uint hkey);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegFlushKey(uint hkey);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegDeleteValue(uint hkey, string value);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegOpenKeyEx(uint hkey,
                                                 string subkey,
                                                 uint options,
                                                 uint sam,
                                                 out uint result);

        /// <summary>
        /// Passing a null data pointer makes the call report only the value's type and size;
        /// GetDataInfo uses this overload.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegQueryValueEx(uint hkey,
                                                   string valueName,
                                                   IntPtr reserved,
                                                   ref Microsoft.Win32.RegistryValueKind type,
                                                   IntPtr zero,
                                                   ref int dataSize);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegQueryValueEx(uint hkey,
                                                   string valueName,
                                                   IntPtr reserved,
                                                   ref Microsoft.Win32.RegistryValueKind type,
                                                   ref int data,
                                                   ref int dataSize);

        /// <summary>
        /// Byte-array overload, filled by GetByteData once the size is known.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegQueryValueEx(uint hkey,
                                                   string valueName,
                                                   IntPtr reserved,
                                                   ref Microsoft.Win32.RegistryValueKind type,
                                                   [Out] Byte[] data,
                                                   ref int dataSize);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegSetValueEx(uint hKey,
                                                 string Name,
                                                 uint Reserved,
                                                 Microsoft.Win32.RegistryValueKind type,
                                                 byte[] data,
                                                 int size);

        /// <summary>
        /// These overloads bind to the same RegSetValueEx entry point with typed data arguments: an
        /// int, a long or a string.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, EntryPoint = "RegSetValueEx")]
        private static extern int RegSetValueEx(uint hKey,
                                                string lpValueName,
                                                int Reserved,
                                                Microsoft.Win32.RegistryValueKind dwType,
                                                ref int lpData,
                                                int cbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, EntryPoint = "RegSetValueEx")]
        internal static extern int RegSetValueEx(uint hKey,
                                                string lpValueName,
                                                int Reserved,
                                                Microsoft.Win32.RegistryValueKind dwType,
                                                ref long lpData,
                                                int cbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, EntryPoint = "RegSetValueEx")]
        private static extern int RegSetValueEx(uint hKey,
                                                string lpValueName,
                                                int Reserved,
                                                Microsoft.Win32.RegistryValueKind dwType,
                                                string lpData,
                                                int cbData);

        /// <summary>
        /// Binds to RegQueryValueEx with a StringBuilder receiving the data and a size passed in
        /// and out by reference.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, EntryPoint = "RegQueryValueEx")]
        internal static extern int RegQueryValueEx(uint hKey,
                                                string lpValueName,
                                                int[] lpReserved,
                                                ref Microsoft.Win32.RegistryValueKind dwType,
                                                System.Text.StringBuilder lpData,
                                                ref int lpcbData);

        /// <summary>
        /// Called only by the constructor to detect the character width.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int lstrlen(SByte[] ptr);
        /// <summary>
        /// Gets or sets the root key.
        /// </summary>
        public RootKey RootKey
        {
            get { return rootKey; }
            // Switching roots closes the current key, because its handle and path belong to the
            // old root; assigning the same root keeps the key open.
            set
            {
                if (rootKey != value)
                {
                    if (closeRootKey)
                    {
                        RegCloseKey(key(rootKey));
                        closeRootKey = false;
                    }
                    rootKey = value;

                    CloseKey();
                }
            }
        }
        /// <summary>
        /// Gets the current key.
        /// </summary>
        public uint CurrentKey { get { return currentKey; } }
        /// <summary>
        /// Gets or sets the desired registry access rights.
        /// </summary>
        public uint Access
        {
            get { return access; }
            // A changed value closes the current key so that the next open uses the new rights;
            // the value is stored exactly as given.
            set
            {
                if (access != value)
                {
                    access = value;
                    CloseKey();
                }
            }
        }
        /// <summary>
        /// Gets the current path key.
        /// </summary>
        public string CurrentPath { get { return currentPath; } }
        /// <summary>
        /// Flushes and closes the current key.
        /// </summary>
        public void CloseKey()
        {
            // Flushing before closing writes the key's changes out before the handle goes, and
            // resetting both fields marks that no key is open.
            if (currentKey != 0)
            {
                FlushKey(currentKey);
                RegCloseKey(currentKey);
                currentKey = 0;
                currentPath = String.Empty;
            }
        }
        /// <summary>
        /// Creates or opens a registry key. 
        /// </summary>
        /// <param name="key">Key to create or open.</param>
        /// <returns>If the function succeeds the result, if the function fails an instance of the ApplicationException class.</returns>
        public bool CreateKey(string key)
        {
            // Creates a missing key or opens an existing one, then closes the handle at once, so
            // the current key is untouched; the result is true whenever the method returns,
            // because failure throws. Creation always requests KEY_ALL_ACCESS rather than the
            // instance's rights.
            bool retValue;
            uint subKey;
            bool relative = IsRelative(key);
            string subPath = RelativePath(key);


            retValue = (RegCreateKeyEx(
                    GetBaseKey(relative),
                    subPath,
                    0,
                    null,
                    REG_OPTION_NON_VOLATILE,
                    KEY_ALL_ACCESS,
                    IntPtr.Zero,
                    out subKey,
                    0) == ERROR_SUCCESS);

            if (retValue)
                RegCloseKey(subKey);
            else
                throw new ApplicationException("Wrong create registry key: '" + key + "'");
            return retValue;
        }
        /// <summary>
        /// Opens a registry key.
        /// </summary>
        /// <param name="key">Key to open.</param>
        /// <returns>True if the key was opened.</returns>		
        public bool OpenKey(string key)
        {
            return OpenKey(key, false);
        }
        /// <summary>
        /// With canCreate the key is created if it is missing; an empty path always goes through
        /// RegOpenKeyEx, which returns a new handle to the base key itself. On failure the current
        /// key stays as it was and false is returned.
        /// </summary>
        public bool OpenKey(string key, bool canCreate)
        {
            uint subKey;
            bool retValue;

            string subPath = RelativePath(key);
            bool relative = IsRelative(key);

            if (canCreate && !String.IsNullOrEmpty(subPath))
                retValue = (RegCreateKeyEx(
                        GetBaseKey(relative),
                        subPath,
                        0,
                        null,
                        REG_OPTION_NON_VOLATILE,
                        access,
                        IntPtr.Zero,
                        out subKey, 0) == ERROR_SUCCESS);
            else
                retValue = (RegOpenKeyEx(
                        GetBaseKey(relative),
                        subPath,
                        0,
                        access,
                        out subKey) == ERROR_SUCCESS);
            // The stored path is extended from the current path only for relative keys opened
            // while a key is open. With "Software" open, OpenKey("App") stores "Software\App", and
            // OpenKey("\Software\App") stores the same path resolved from the root.
            if (retValue)
            {
                if (currentKey != 0)
                {
                    if (relative)
                    {
                        subPath = currentPath + '\\' + subPath;
                    }
                }

                // The old handle is closed only at this point, after it has served as the base for
                // the open above.
                ChangeKey(subKey, subPath);
            }

            return retValue;
        }

        /// <summary>
        /// Deletes a registry key.
        /// </summary>
        /// <param name="key">Key's full path to destroy.</param>		
        public bool DeleteKey(string key)
        {
            bool relative = IsRelative(key);
            string subPath = RelativePath(key);
            // The current handle is saved because the recursion below points currentKey at the key
            // being deleted for a while.
            uint prevKey = currentKey;

            // A zero handle skips the subtree walk, and the delete at the end is still attempted.
            uint subKey = GetKey(key);
            if (subKey != 0)
            {
                try
                {
                    // The subkeys are deleted first, each by its name relative to this key.
                    uint count, maxLength;
                    // Pointing currentKey at the opened key makes GetBaseKey resolve each child's
                    // bare name against it during the recursive calls.
                    currentKey = subKey;
                    if (RegQueryInfoKey(
                        subKey,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        out count,
                        out maxLength,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        IntPtr.Zero) == ERROR_SUCCESS)
                    {
                        // Enumerating from the last index down keeps the lower indices valid while
                        // each child is removed; with three subkeys, indices 2, 1 and 0 are
                        // visited in that order.
                        for (int i = (int)count - 1; i > -1; i--)
                        {
                            // The buffer gets room for the longest name plus the terminating null,
                            // since the length reported by RegQueryInfoKey excludes the
                            // terminator.
                            uint size = maxLength + 1;
                            var name = new System.Text.StringBuilder((int)size);
                            if (RegEnumKeyEx(subKey,
                                (uint)i,
                                name,
                                ref size,
                                IntPtr.Zero,
                                IntPtr.Zero,
                                IntPtr.Zero,
                                IntPtr.Zero) == ERROR_SUCCESS)
                            {
                                // Child names carry no leading backslash, so they count as
                                // relative and resolve against the key set above, deleting each
                                // subtree depth-first.
                                DeleteKey(name.ToString());
                            }
                        }
                    }
                }
                finally
                {
                    // The saved handle is restored and the opened one closed even if a recursive
                    // call throws, so the caller's current key survives.
                    currentKey = prevKey;
                    RegCloseKey(subKey);
                }
            }

            // The key itself is deleted last, resolved from the same base as the open above; a key
            // that does not exist gives false.
            return RegDeleteKey(GetBaseKey(relative), subPath) == ERROR_SUCCESS;
        }

        /// <summary>
        /// Deletes a value from the current registry key.
        /// </summary>
        /// <returns>True if the value was deleted.</returns>
        public bool DeleteValue(string key)
        {
            // Without an open key there is nothing to delete from, so false is returned without
            // calling the API.
            if (currentKey == 0)
                return false;

            return RegDeleteValue(currentKey, key) == ERROR_SUCCESS;
        }
        /// <summary>
        /// Asks only for the value's type and byte size, passing no data buffer; callers start the
        /// size at 0.
        /// </summary>
        protected bool GetDataInfo(string value, ref Microsoft.Win32.RegistryValueKind type, ref int size)
        {
            return RegQueryValueEx(
                currentKey,
                value,
                IntPtr.Zero,
                ref type,
                IntPtr.Zero,
                ref size) == ERROR_SUCCESS;
        }
        /// <summary>
        /// Reads a value in two calls, first its size and then its bytes into an array of that
        /// size; a value that cannot be queried yields an empty array, and a failing second read
        /// throws.
        /// </summary>
        protected byte[] GetByteData(string value)
        {
            int size = 0;
            Microsoft.Win32.RegistryValueKind type = Microsoft.Win32.RegistryValueKind.Unknown;
            if (GetDataInfo(value, ref type, ref size))
            {
                byte[] result = new byte[size];
                if (RegQueryValueEx(
                    currentKey,
                    value,
                    IntPtr.Zero,
                    ref type,
                    result,
                    ref size) != ERROR_SUCCESS)
                    throw new ApplicationException("Wrong read value'" + value + "'");
                return result;
            }
            return new byte[0];
        }
        /// <summary>
        /// Writes through the current key with the given type and size; any nonzero result from
        /// RegSetValueEx throws ApplicationException.
        /// </summary>
        protected void PutData(string value, Microsoft.Win32.RegistryValueKind type, byte[] data, int size)
        {
            if (RegSetValueEx(currentKey, value, 0, type, data, size) != ERROR_SUCCESS)
                throw new ApplicationException("Wrong write value'" + value + "'");
        }
        /// <summary>
        /// Retrieves the type and data for the specified 32-bit value.
        /// </summary>
        /// <param name="value">Name of the value whose data is wanted.</param>
        /// <returns></returns>
        public int GetInteger(string value)
        {
            byte[] data = GetByteData(value);
            // The first four bytes are read as unsigned and reinterpreted as signed, so a stored
            // 0xFFFFFFFF comes back as -1.
            return (Int32)BitConverter.ToUInt32(data, 0);
        }
        /// <summary>
        /// Retrieves the type and data for the specified bool value.
        /// </summary>
        /// <param name="value">Name of the value whose data is wanted.</param>
        /// <returns></returns>
        public bool GetBoolean(string value)
        {
            // Any nonzero stored value counts as true.
            return GetInteger(value) != 0;
        }
        /// <summary>
        /// Retrieves the type and data for the specified string value.
        /// </summary>
        /// <param name="value">Name of the value whose data is wanted.</param>
        /// <returns></returns>
        public string GetString(string value)
        {
            byte[] data = GetByteData(value);
            // The bytes are decoded with the width detected at startup and trailing nulls are
            // trimmed, so the UTF-16 bytes for "ab" plus a terminator give "ab".
            if (defaultCharSize == 1)
            {
                return System.Text.Encoding.Default.GetString(data, 0, data.Length).TrimEnd(new char[] { '\0' });
            }
            return System.Text.Encoding.Unicode.GetString(data, 0, data.Length).TrimEnd(new char[] { '\0' });
        }
        /// <summary>
        /// Retrieves the type and data for the specified string value.
        /// </summary>
        /// <param name="value">Name of the value whose data is wanted.</param>
        /// <returns></returns>
        public string[] GetStrings(string value)
        {
            byte[] data = GetByteData(value);
            String szResult;

            if (defaultCharSize == 1)
            {
                szResult = System.Text.Encoding.Default.GetString(data, 0, data.Length).TrimEnd(new char[] { '\0' });
            }
            else
            {
                szResult = System.Text.Encoding.Unicode.GetString(data, 0, data.Length).TrimEnd(new char[] { '\0' });
            }
            // Trailing nulls are trimmed before splitting, so "a\0b\0\0" gives "a" and "b"; two
            // nulls in a row between entries still give an empty entry, and no data gives an empty
            // array.
            if (!String.IsNullOrEmpty(szResult))
            {
                return szResult.Split(new char[] { '\0' });
            }

            return new string[0];
        }
        /// <summary>
        /// Sets data and type of a specified value under a registry key.
        /// </summary>
        /// <param name="name">Name of the value to set.</param>
        /// <param name="value">Data to be stored.</param>
        public void SetInteger(string name, int value)
        {
            // BitConverter yields four bytes, the size a DWord value takes.
            byte[] data = BitConverter.GetBytes(value);

            PutData(name, Microsoft.Win32.RegistryValueKind.DWord, data, data.Length);
        }
        /// <summary>
        /// Sets data and type of a specified value under a registry key.
        /// </summary>
        /// <param name="name">Name of the value to set.</param>
        /// <param name="value">Data to be stored.</param>
        public void SetBoolean(string name, bool value)
        {
            // Stores 1 or 0 as a DWord, which GetBoolean reads back as true for any nonzero value.
            SetInteger(name, value ? 1 : 0);
        }
        /// <summary>
        /// Sets data and type of a specified value under a registry key.
        /// </summary>
        /// <param name="name">Name of the value to set.</param>
        /// <param name="value">Data to be stored.</param>
        public void SetString(string name, string value)
        {
            byte[] data;
            if (defaultCharSize == 1)
            {
                // A null character is appended so the stored data carries its terminator; "ab"
                // becomes 3 bytes in the single-byte branch and 6 in UTF-16.
                data = System.Text.Encoding.Default.GetBytes(value + (Char)0);
            }
            else
            {
                data = System.Text.Encoding.Unicode.GetBytes(value + (Char)0);
            }

            PutData(name, Microsoft.Win32.RegistryValueKind.String, data, data.Length);
        }
        /// <summary>
        /// Sets data and type of a specified value under a registry key.
        /// </summary>
        /// <param name="name">Name of the value to set.</param>
        /// <param name="value">Data to be stored.</param>
        public void SetStrings(string name, string[] value)
        {
            // Entries are joined by nulls and one more null is appended after the last, so
            // {"a","b"} becomes "a\0b\0", which is 8 bytes in UTF-16.
            string data = string.Join("\0", value) + (char)0;

            byte[] strNameBytes;
            if (defaultCharSize == 1)
            {
                strNameBytes = System.Text.Encoding.Default.GetBytes(data);
            }
            else
            {
                strNameBytes = System.Text.Encoding.Unicode.GetBytes(data);
            }

            PutData(name, Microsoft.Win32.RegistryValueKind.MultiString, strNameBytes, strNameBytes.Length);
        }
    }
}

/*
 * Describes a Windows server and discovers servers and domains through Netapi32. GetServerInfo
 * queries one named host, FindServers enumerates hosts matching ServerType flags, and FindDomains
 * lists trusted domain names. Each reads a native buffer record by record with
 * Marshal.PtrToStructure and frees it with NetApiBufferFree. Native error codes and exceptions
 * yield null instead of throwing. Instances order by name and then by resolved address bytes,
 * Equals reuses that order, and the address is looked up through DNS on first use.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.ResManager;
using UnmanagedType = System.Runtime.InteropServices.UnmanagedType;

namespace Quest.MaintenancePlan.PL.MaintenanceHead {
  [Serializable]
  public class ServerInfo : Element, IComparable {
    private IPAddress ipAddress;

    /// <summary>
    /// Bits passed as the flags argument of DsEnumerateDomainTrusts to choose which trusts come
    /// back; DS_DOMAIN_ALL is the OR of the other six.
    /// </summary>
    [Flags]
    public enum DomainType {
      DS_DOMAIN_ALL = 0x3F,
      DS_DOMAIN_DIRECT_INBOUND = 0x20,
      DS_DOMAIN_DIRECT_OUTBOUND = 0x2,
      DS_DOMAIN_IN_FOREST = 0x1,
      DS_DOMAIN_NATIVE_MODE = 0x10,
      DS_DOMAIN_PRIMARY = 0x8,
      DS_DOMAIN_TREE_ROOT = 0x4
    }

    /// <summary>
    /// Type bits passed to NetServerEnum and read back from sv101_type; ALL is -1, with every bit
    /// set.
    /// </summary>
    [Flags]
    public enum ServerType {
      ALL = -1,
      AFP = 0x40,
      ALTERNATE_XPORT = 0x20000000,
      BACKUP_BROWSER = 0x20000,
      CLUSTER_NT = 0x1000000,
      CLUSTER_VS_NT = 0x4000000,
      DCE = 0x10000000,
      DFS = 0x800000,
      DIALIN_SERVER = 0x400,
      DOMAIN_BAKCTRL = 0x10,
      DOMAIN_CTRL = 0x8,
      DOMAIN_ENUM = -2147483648,
      DOMAIN_MASTER = 0x80000,
      DOMAIN_MEMBER = 0x100,
      LOCAL_LIST_ONLY = 0x40000000,
      MASTER_BROWSER = 0x40000,
      NOVELL = 0x80,
      NT = 0x1000,
      POTENTIAL_BROWSER = 0x10000,
      PRINTQ_SERVER = 0x200,
      SERVER = 0x2,
      SERVER_MFPN = 0x4000,
      SERVER_NT = 0x8000,
      SERVER_OSF = 0x100000,
      SERVER_VMS = 0x200000,
      SQLSERVER = 0x4,
      TERMINALSERVER = 0x2000000,
      TIME_SOURCE = 0x20,
      WFW = 0x2000,
      WINDOWS = 0x400000,
      WORKSTATION = 0x1,
      XENIX_SERVER = 0x800
    }

    [DllImport ("Netapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int DsEnumerateDomainTrusts (IntPtr servername, uint flags, out IntPtr domains, out uint domainCount);

    [DllImport ("Netapi32.dll", EntryPoint = "NetApiBufferFree")]
    private static extern int NetApiBufferFree (IntPtr bufptr);

    /// <summary>
    /// Field order and types must match the native record, since FindDomains steps through the
    /// buffer by Marshal.SizeOf of this struct.
    /// </summary>
    [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DS_DOMAIN_TRUSTS {
      [MarshalAs (UnmanagedType.LPWStr)]
      public string NetbiosDomainName;

      [MarshalAs (UnmanagedType.LPWStr)]
      public string DnsDomainName;

      public uint Flags;
      public uint ParentIndex;
      public uint TrustType;

      public uint TrustAttributes;
      public IntPtr DomainSidPtr;

      [MarshalAs (UnmanagedType.Struct)]
      public Guid DomainGuid;
    }

    /// <summary>
    /// Layout of the level-101 record; GetServerInfo and FindServers depend on it matching native
    /// memory.
    /// </summary>
    [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SERVER_INFO_101 {
      public int sv101_platform_id;
      public string sv101_name;
      public int sv101_version_major;
      public int sv101_version_minor;
      public int sv101_type;
      public string sv101_comment;
    }

    [DllImport ("Netapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern int NetServerEnum (string servername, int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, int servertype, [MarshalAs (UnmanagedType.LPWStr)] string domain, int resume_handle);

    /// <summary>
    /// ERROR_MORE_DATA is accepted like success, so the records already returned are still read.
    /// MAX_PREFERRED_LENGTH of -1 lets the API allocate a buffer large enough for all the data.
    /// </summary>
    private const int ERROR_MORE_DATA = 234;
    private const int MAX_PREFERRED_LENGTH = -1;
    private const int INFO_LEVEL = 101;

    protected virtual void EnumServerInfo (ref bool Continue) {
    }

    /// <summary>
    /// Returns null when the call fails, returns no buffer, or throws. Any returned buffer is freed
    /// after the copy.
    /// </summary>
    public static ServerInfo GetServerInfo (string server) {
      ServerInfo res = null;
      try {
        IntPtr buf;
        if (NetServerGetInfo (Marshal.StringToBSTR (server), INFO_LEVEL, out buf) == 0 && buf != IntPtr.Zero) {
          SERVER_INFO_101 info = (SERVER_INFO_101) (Marshal.PtrToStructure (buf, typeof (SERVER_INFO_101)));
          res = new ServerInfo (info);
        }

        if (buf != IntPtr.Zero) NetApiBufferFree (buf);
      } catch {
        res = null;
      }

      return res;
    }

    [DllImport ("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int NetServerGetInfo (IntPtr servername, int level, out IntPtr bufptr);

    /// <summary>
    /// ipAddress starts null, so the DNS lookup waits until IPAddress is read.
    /// </summary>
    public ServerInfo (SERVER_INFO_101 info) {
      PlatformId = info.sv101_platform_id;
      Name = info.sv101_name;
      VersionMajor = info.sv101_version_major;
      VersionMinor = info.sv101_version_minor;
      Type = (ServerType) info.sv101_type;
      Comment = info.sv101_comment;
      ipAddress = null;
    }

    public ServerInfo () { }

    public string Name { get; set; }

    [Browsable (true)]
    [DisplayNameRes ("TCP/IP Address")]
    public IPAddress IPAddress {
      get {
        if (ipAddress == null) {
          try {
            IPHostEntry he = Dns.GetHostEntry (Name);
            ipAddress = he.AddressList[0];
          } catch (Exception) {
            ipAddress = new IPAddress (new byte[] {0, 0, 0, 0});
          }
        }

        return ipAddress;
      }
    }

    [Browsable (true)]
    [DisplayNameRes ("Description")]
    public string Comment { get; private set; }

    [Browsable (false)]
    public int PlatformId { get; private set; }

    [Browsable (false)]
    public ServerType Type { get; private set; }

    [Browsable (false)]
    public int VersionMajor { get; private set; }

    [Browsable (false)]
    public int VersionMinor { get; private set; }

    [Browsable (false)]
    public string Version { get { return string.Format ("{0}.{1}", VersionMajor, VersionMinor); } }

    /// <summary>
    /// IntPtr.Zero queries the local computer. The result is null on an error code or exception,
    /// and an empty array when no trusts come back. Otherwise it is the sorted, trimmed, uppercased
    /// NetBIOS names, with blank ones skipped.
    /// </summary>
    public static string[] FindDomains (DomainType type) {
      string[] names;
      try {
        uint domainCount;
        IntPtr domains;
        int err = DsEnumerateDomainTrusts (IntPtr.Zero, (uint) type, out domains, out domainCount);
        if (err == 0 || err == ERROR_MORE_DATA) {
          if (domains != IntPtr.Zero && domainCount > 0) {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string> ();
            int offset = 0;
            for (int i = 0; i < domainCount; ++i) {
              DS_DOMAIN_TRUSTS info = (DS_DOMAIN_TRUSTS) (Marshal.PtrToStructure ((IntPtr) (domains.ToInt64 () + offset), typeof (DS_DOMAIN_TRUSTS)));
              if (info.NetbiosDomainName != null && info.NetbiosDomainName.Trim () != string.Empty)
                list.Add (info.NetbiosDomainName.Trim ().ToUpper ());

              // Records lie back to back, so record i sits at the buffer start plus i times the
              // struct size.
              offset += Marshal.SizeOf (typeof (DS_DOMAIN_TRUSTS));
            }

            names = list.ToArray ();
          } else {
            names = new string[0];
          }
        } else {
          names = null;
        }

        if (domains != IntPtr.Zero)
          NetApiBufferFree (domains);

        if (names != null)
          Array.Sort (names);
      } catch {
        names = null;
      }

      return names;
    }

    public static ArrayList FindServers () {
      return FindServers (ServerInfo.ServerType.ALL, string.Empty);
    }

    public static ArrayList FindServers (ServerType type) {
      return FindServers (type, string.Empty);
    }

    /// <summary>
    /// An empty domain is passed as null, which the API treats as the primary domain, and a null
    /// server name means the local computer. With resume handle 0 and a single call, only the
    /// entriesRead records of that result are listed.
    /// </summary>
    public static ArrayList FindServers (ServerType type, string domain) {
      IntPtr buffer;
      int entriesRead, totalRead;
      ArrayList list;
      try {
        list = new ArrayList ();
        int ret_val = NetServerEnum (null, INFO_LEVEL, out buffer, MAX_PREFERRED_LENGTH, out entriesRead, out totalRead, (int) type,
                                     string.IsNullOrEmpty (domain) ? null : domain, 0);
        if (ret_val == 0 || ret_val == ERROR_MORE_DATA) {
          if (buffer != IntPtr.Zero && entriesRead > 0) {
            long offset = buffer.ToInt64 ();
            int increment = Marshal.SizeOf (typeof (SERVER_INFO_101));
            for (int i = 0; i < entriesRead; ++i) {
              SERVER_INFO_101 info = (SERVER_INFO_101) (Marshal.PtrToStructure ((IntPtr) offset, typeof (SERVER_INFO_101)));
              list.Add (new ServerInfo (info));
              offset += increment;
            }
          }
        }

        if (buffer != IntPtr.Zero)
          NetApiBufferFree (buffer);
        // Sorting goes through CompareTo, so servers sharing a name trigger DNS lookups for both
        // to break the tie.
        list.Sort ();
      } catch {
        list = null;
      }

      return list;
    }

    public virtual int CompareTo (object obj) {
      int res = -1;
      ServerInfo info = obj as ServerInfo;
      if (info != null) {
        res = String.Compare (Name, info.Name);
        if (res == 0) {
          byte[] srcA = IPAddress.GetAddressBytes ();
          byte[] srcB = info.IPAddress.GetAddressBytes ();
          for (int i = 0; i < srcA.Length; i++) {
            res = srcA[i] - srcB[i];
            if (res != 0) break;
          }
        }
      }

      return res;
    }

    /// <summary>
    /// Equal means the same name and address bytes. GetHashCode uses only Name, which stays
    /// consistent with that.
    /// </summary>
    public override bool Equals (object obj) {
      return CompareTo (obj) == 0;
    }

    public override int GetHashCode () {
      return Name.GetHashCode ();
    }

    public override string ToString () {
      return Name;
    }
  }
}

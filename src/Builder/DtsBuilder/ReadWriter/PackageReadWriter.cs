/*
 * Stores maintenance plans as packages in msdb and loads them back. PackageManagerFactory maps the
 * server version to a name table that gives each package operation a stored-procedure or table
 * name. Read and Write look those names up before they format their SQL. Read decodes the stored
 * bytes to text and fills in the owner. Write parses the package XML, deletes the old package,
 * inserts the new bytes, resets the owner and rereads each allowed subplan's job and schedule
 * details, connecting on entry and disconnecting in a finally block.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Quest.MaintenancePlan.PL.Enumerations;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using System.Xml;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using System.Globalization;
using Quest.MaintenancePlan.PL.Data;
using System.Collections.Generic;
using Ex = Quest.MaintenancePlan.PL.Utils.Objects.MaintenancePlanException;
using SConsts = Quest.MaintenancePlan.Interfaces.Utils.ScriptConsts;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;

namespace Quest.MaintenancePlan.PL.Builder.DtsBuilder.ReadWriter
{
    internal class PackageReadWriter : IReadWriter
    {
        #region IPackageNameManager
        /// <summary>
        /// Gives the msdb object names used for package storage, one property per operation, so
        /// callers never hard-code a version-specific name.
        /// </summary>
        public interface IPackageNameManager
        {
            string AddFolder { get; }
            string AddLogEntry { get; }
            string CheckExists { get; }
            string DeleteFolder { get; }
            string DeletePackage { get; }
            string GetFolder { get; }
            string GetPackage { get; }
            string GetPackageRoles { get; }
            string ListFolders { get; }
            string ListPackages { get; }
            string PutPackage { get; }
            string RenameFolder { get; }
            string SetPackageRoles { get; }
            string SysPackgesData { get; }
        }

        /// <summary>
        /// Cannot be constructed; its only entry point is the static Manager method, which hands
        /// out one shared name table per supported server version.
        /// </summary>
        public sealed class PackageManagerFactory
        {
            #region PackageEnum
            /// <summary>
            /// Keys of the per-version name dictionaries; every member must have an entry in each
            /// dictionary, or the matching property throws on lookup.
            /// </summary>
            enum PackageEnum
            {
                addfolder,
                addlogentry,
                checkexists,
                deletefolder,
                deletepackage,
                getfolder,
                getpackage,
                getpackageroles,
                listfolders,
                listpackages,
                putpackage,
                renamefolder,
                setpackageroles,
                syspackgesdata
            }
            #endregion

            #region PackageNameManager Base
            /// <summary>
            /// Implements every interface property as a lookup in PkgList, so a subclass only has
            /// to supply the dictionary.
            /// </summary>
            private abstract class PackageNameManager : IPackageNameManager
            {
                protected abstract Dictionary<PackageEnum, String> PkgList { get; }

                public string AddFolder { get { return this.PkgList[PackageEnum.addfolder]; } }
                public string AddLogEntry { get { return this.PkgList[PackageEnum.addlogentry]; } }
                public string CheckExists { get { return this.PkgList[PackageEnum.checkexists]; } }
                public string DeleteFolder { get { return this.PkgList[PackageEnum.deletefolder]; } }
                public string DeletePackage { get { return this.PkgList[PackageEnum.deletepackage]; } }
                public string GetFolder { get { return this.PkgList[PackageEnum.getfolder]; } }
                public string GetPackage { get { return this.PkgList[PackageEnum.getpackage]; } }
                public string GetPackageRoles { get { return this.PkgList[PackageEnum.getpackageroles]; } }
                public string ListFolders { get { return this.PkgList[PackageEnum.listfolders]; } }
                public string ListPackages { get { return this.PkgList[PackageEnum.listpackages]; } }
                public string PutPackage { get { return this.PkgList[PackageEnum.putpackage]; } }
                public string RenameFolder { get { return this.PkgList[PackageEnum.renamefolder]; } }
                public string SetPackageRoles { get { return this.PkgList[PackageEnum.setpackageroles]; } }
                public string SysPackgesData { get { return this.PkgList[PackageEnum.syspackgesdata]; } }
            }
            #endregion

            #region SingletonForSql2K5
            /// <summary>
            /// Name table whose entries use the sp_dts_ procedures and the sysdtspackages90 table.
            /// </summary>
            private sealed class SingletonForSql2005 : PackageNameManager
            {
                private static readonly Dictionary<PackageEnum, String> list = new Dictionary<PackageEnum, string>()
                {
                   { PackageEnum.addfolder, "[dbo].[sp_dts_addfolder]" },
                   { PackageEnum.addlogentry, "[dbo].[sp_dts_addlogentry]" },
                   { PackageEnum.checkexists, "[dbo].[sp_dts_checkexists]" },
                   { PackageEnum.deletefolder, "[dbo].[sp_dts_deletefolder]" },
                   { PackageEnum.deletepackage, "[dbo].[sp_dts_deletepackage]" },
                   { PackageEnum.getfolder, "[dbo].[sp_dts_getfolder]" },
                   { PackageEnum.getpackage, "[dbo].[sp_dts_getpackage]" },
                   { PackageEnum.getpackageroles, "[dbo].[sp_dts_getpackageroles]" },
                   { PackageEnum.listfolders, "[dbo].[sp_dts_listfolders]" },
                   { PackageEnum.listpackages, "[dbo].[sp_dts_listpackages]" },
                   { PackageEnum.putpackage, "[dbo].[sp_dts_putpackage]" },
                   { PackageEnum.renamefolder, "[dbo].[sp_dts_renamefolder]" },
                   { PackageEnum.setpackageroles, "[dbo].[sp_dts_setpackageroles]" },
                   { PackageEnum.syspackgesdata, "[dbo].[sysdtspackages90]" }
                };

                /// <summary>
                /// Created lazily by Instatce on first access and then reused for every later call.
                /// </summary>
                private static SingletonForSql2005 Handle;
                private SingletonForSql2005() { }

                protected override Dictionary<PackageReadWriter.PackageManagerFactory.PackageEnum, string> PkgList
                {
                    get { return SingletonForSql2005.list; }
                }

                public static SingletonForSql2005 Instatce
                {
                    get
                    {
                        if (object.ReferenceEquals(Handle, null))
                        {
                            Handle = new SingletonForSql2005();
                        }
                        return Handle;
                    }
                }
            }
            #endregion

            #region SingletonForSql2K8
            /// <summary>
            /// Name table whose entries use the sp_ssis_ procedures and the sysssispackages table;
            /// otherwise identical to the 2005 table.
            /// </summary>
            private sealed class SingletonForSql2008 : PackageNameManager
            {
                private static readonly Dictionary<PackageEnum, String> list = new Dictionary<PackageEnum, string>()
                {
                   { PackageEnum.addfolder, "[dbo].[sp_ssis_addfolder]" },
                   { PackageEnum.addlogentry, "[dbo].[sp_ssis_addlogentry]" },
                   { PackageEnum.checkexists, "[dbo].[sp_ssis_checkexists]" },
                   { PackageEnum.deletefolder, "[dbo].[sp_ssis_deletefolder]" },
                   { PackageEnum.deletepackage, "[dbo].[sp_ssis_deletepackage]" },
                   { PackageEnum.getfolder, "[dbo].[sp_ssis_getfolder]" },
                   { PackageEnum.getpackage, "[dbo].[sp_ssis_getpackage]" },
                   { PackageEnum.getpackageroles, "[dbo].[sp_ssis_getpackageroles]" },
                   { PackageEnum.listfolders, "[dbo].[sp_ssis_listfolders]" },
                   { PackageEnum.listpackages, "[dbo].[sp_ssis_listpackages]" },
                   { PackageEnum.putpackage, "[dbo].[sp_ssis_putpackage]" },
                   { PackageEnum.renamefolder, "[dbo].[sp_ssis_renamefolder]" },
                   { PackageEnum.setpackageroles, "[dbo].[sp_ssis_setpackageroles]" },
                   { PackageEnum.syspackgesdata, "[dbo].[sysssispackages]" }
                };

                private static SingletonForSql2008 Handle;
                private SingletonForSql2008() { }

                protected override Dictionary<PackageReadWriter.PackageManagerFactory.PackageEnum, string> PkgList
                {
                    get { return SingletonForSql2008.list; }
                }

                public static SingletonForSql2008 Instatce
                {
                    get
                    {
                        if (object.ReferenceEquals(Handle, null))
                        {
                            Handle = new SingletonForSql2008();
                        }
                        return Handle;
                    }
                }
            }
            #endregion

            private PackageManagerFactory() { }

            /// <summary>
            /// Clamps the version into the range covered by the dictionary, relying on the enum's
            /// integer order: anything ordered before SQLServer2005 becomes SQLServer2005, and
            /// anything after SQLServer2008 becomes SQLServer2008.
            /// </summary>
            public static IPackageNameManager Manager(SQLVersion version)
            {
                version = (SQLVersion)Math.Min((int)Math.Max((int)version, (int)SQLVersion.SQLServer2005), (int)SQLVersion.SQLServer2008);
                return packageNameManagers[version];
            }

            /// <summary>
            /// Built once, when the factory's static fields are initialised, by reading each
            /// singleton's Instatce, so both name tables exist before Manager first runs.
            /// </summary>
            private static readonly Dictionary<SQLVersion, PackageNameManager> packageNameManagers = new Dictionary<SQLVersion, PackageNameManager>()
            {
                { SQLVersion.SQLServer2005, SingletonForSql2005.Instatce },
                { SQLVersion.SQLServer2008, SingletonForSql2008.Instatce }
            };
        }
        #endregion
        
        #region Constants
        /// <summary>
        /// Placeholders: {0} is the get-package procedure name, {1} the already quoted plan name
        /// and {2} the folder id; the name and folder reach the procedure as sp_executesql
        /// parameters.
        /// </summary>
        private const string SpGetPackage = "exec sp_executesql N'exec [msdb].{0} @mp, @fld',N'@mp nvarchar(4000),@fld uniqueidentifier',N{1},'{2}'";
        /// <summary>
        /// Only {0}, the get-folder procedure name, is filled in; the folder name and parent id are
        /// fixed in the text.
        /// </summary>
        private const string SpMaintenancePlansID = "exec sp_executesql N'exec [msdb].{0} @mpFld, @parentFld',N'@mpFld nvarchar(4000),@parentFld uniqueidentifier',N'Maintenance Plans','00000000-0000-0000-0000-000000000000'";

        /// <summary>
        /// Reads the job, schedule and description columns of one subplan, matched by subplan id
        /// and plan name; {0} and {1} receive already quoted strings.
        /// </summary>
        private const String LoadDescription = @"
exec sp_executesql N'select
sp.subplan_id AS [ID],
sp.job_id AS [JobID],
sp.schedule_id AS [ScheduleID],
sp.msx_job_id AS [MsxJobID],
sp.subplan_description AS [Description]
from msdb.dbo.sysmaintplan_plans as s inner join msdb.dbo.sysmaintplan_subplans as sp on sp.plan_id=s.id
where (sp.subplan_id=@subplan_id)and((s.name=@plan))',
N'@subplan_id nvarchar(4000),@plan nvarchar(4000)',
@subplan_id=N{0},
@plan=N{1}
";

        /// <summary>
        /// {0} is the package table name from SysPackgesData; the owner SID is resolved from the
        /// login name passed in {1}, and the row is matched by package name in {2}.
        /// </summary>
        private const String changeOwner = @"
update [msdb].{0}
set	[ownersid] = suser_sid(N{1})
where	[name] = N{2}";

        /// <summary>
        /// Returns the owner login name of the package row matched by name, reading from the same
        /// table as changeOwner.
        /// </summary>
        private const String getOwner = @"
select suser_sname(ownersid) as owner 
from msdb.{0}
where name = N{1}
";
        #endregion

        #region XPdbo.put_data
        #region Commands
        /// <summary>
        /// Parameter names shared by XpPutData and paramList; the names in both must match, since
        /// Write sets values by name.
        /// </summary>
        private const string DtsName = "@dtsName";
        private const string DtsID = "@dtsID";
        private const string DtsDesc = "@dtsDesc";
        private const string DtsCreateDate = "@dtsCreateDate";
        private const string DtsFolderId = "@dtsFolderId";
        private const string DtsData = "@dtsData";
        private const string DtsFormat = "@dtsFormat";
        private const string DtsType = "@dtsType";
        private const string DtsMajor = "@dtsMajor";
        private const string DtsMinor = "@dtsMinor";
        private const string DtsBuild = "@dtsBuild";
        private const string DtsComment = "@dtsComment";
        private const string DtsVerId = "@dtsVerId";

        /// <summary>
        /// {0} is the put-package procedure; all values are bound as SqlParameters rather than
        /// formatted into the text.
        /// </summary>
        private const string XpPutData = @"
exec [msdb].{0}
  @name=@dtsName,
  @id=@dtsID,
  @description=@dtsDesc,
  @createdate=@dtsCreateDate,
  @folderid=@dtsFolderId,
  @packagedata=@dtsData,
  @packageformat=@dtsFormat,
  @packagetype=@dtsType,
  @vermajor=@dtsMajor,
  @verminor=@dtsMinor,
  @verbuild=@dtsBuild,
  @vercomments=@dtsComment,
  @verid=@dtsVerId";
        #endregion

        /// <summary>
        /// One shared set of parameter objects reused by every Write; access is serialised by
        /// locking this list, and each use detaches them again.
        /// </summary>
        private static readonly List<SqlParameter> paramList =
                    new List<SqlParameter>()
                { 
                    new SqlParameter(DtsName, SqlDbType.NVarChar, 4000),
                    new SqlParameter(DtsID, SqlDbType.UniqueIdentifier),
                    new SqlParameter(DtsDesc, SqlDbType.NVarChar, 4000),
                    new SqlParameter(DtsCreateDate, SqlDbType.DateTime),
                    new SqlParameter(DtsFolderId, SqlDbType.UniqueIdentifier),
                    new SqlParameter(DtsData, SqlDbType.VarBinary),
                    new SqlParameter(DtsFormat, SqlDbType.Int),
                    new SqlParameter(DtsType, SqlDbType.Int),
                    new SqlParameter(DtsMajor, SqlDbType.Int),
                    new SqlParameter(DtsMinor, SqlDbType.Int),
                    new SqlParameter(DtsBuild, SqlDbType.Int),
                    new SqlParameter(DtsComment, SqlDbType.NVarChar, 4000),
                    new SqlParameter(DtsVerId, SqlDbType.UniqueIdentifier),
            
                };
        #endregion
        
        /// <summary>
        /// Runs the get-folder procedure and returns the folderid column of the first row, trimmed
        /// and upper-cased, for example " abc-1 " becoming "ABC-1".
        /// </summary>
        private static string GetFolderId(IPackageNameManager manager,  CoreConnection connection)
        {
            string folderId=string.Empty;
            string sql = String.Format(CultureInfo.InvariantCulture,SpMaintenancePlansID, manager.GetFolder);
            using (CoreSafeReader reader = connection.ExecuteReader(sql))
            {
                if (reader.Read())
                {
                    folderId = reader.GetValue("folderid").ToString().Trim().ToUpperInvariant();
                }
            }
            // Covers both a missing row and an empty value, so callers never format an empty
            // folder id into SQL or into a Guid.
            if (String.IsNullOrEmpty(folderId))
            {
                throw new Ex("Maintenance Plans folder ID is empty.");
            }
            return folderId;
        }

        /// <summary>
        /// Loads job id, schedule id and the subplan's own data from the server; a subplan whose
        /// Parent is null is left untouched.
        /// </summary>
        public void ReadSubplanDetail(CoreMaintenanceSubplan subplan)
        {
            CoreMaintenancePlan plan = (CoreMaintenancePlan)subplan.Parent;
            if (plan != null)
            {
                CoreConnection cnn = plan.LocalServerConnection;
                cnn.Connect();
                // The subplan and its schedule stay in init mode for the whole load, and the
                // finally block ends init in reverse order before disconnecting, even when a query
                // throws.
                subplan.BeginInit();
                subplan.Schedule.BeginInit();
                try
                {
                    // Both values are passed through SingleQuotedStr before being placed into the
                    // N{0} and N{1} slots of LoadDescription.
                    string sql = SConsts.Format(LoadDescription, SConsts.SingleQuotedStr(subplan.ID), SConsts.SingleQuotedStr(plan.Name));
                    using (CoreSafeReader reader = plan.LocalServerConnection.ExecuteReader(sql))
                    {
                        if (reader.Read())
                        {
                            subplan.JobID = reader.GetValue("JobID").ToString().Trim().ToUpperInvariant();
                            // A null ScheduleID becomes an empty string, which marks the schedule
                            // as new on the next line.
                            subplan.Schedule.ID = (reader.IsDBNull("ScheduleID") ? string.Empty : reader.GetValue("ScheduleID").ToString()).Trim().ToUpperInvariant();
                            subplan.Schedule.IsNew = String.IsNullOrEmpty(subplan.Schedule.ID);
                        }
                    }
                    // OnRead may overwrite Name from the server, so the in-memory name is saved
                    // and put back afterwards.
                    String oldName=subplan.Name;
                    subplan.OnRead(cnn);
                    subplan.Name = oldName;
                    subplan.Schedule.Read(cnn);
                }
                finally
                {
                    subplan.Schedule.EndInit();
                    subplan.EndInit();
                    cnn.Disconnect();
                }
            }
        }

        /// <summary>
        /// Returns the package text of the plan, or an empty string if the get-package call yields
        /// no row; the owner is read in a second query either way.
        /// </summary>
        public string Read(CoreMaintenancePlan maintenancePlan)
        {
            string result = string.Empty;
            CoreConnection cnn = maintenancePlan.LocalServerConnection;
            cnn.Connect();
            try
            {
                IPackageNameManager mng = PackageManagerFactory.Manager(cnn.LocalServerVersion);
                string folderId = GetFolderId(mng, cnn);
                string sql = SConsts.Format(SpGetPackage, mng.GetPackage, SConsts.SingleQuotedStr(maintenancePlan.Name), folderId);
                using (CoreSafeReader reader = cnn.ExecuteReader(sql))
                {
                    if (reader.Read())
                    {
                        int stamp = 0;
                        // Reads the first column as raw bytes through the underlying
                        // SqlDataReader.
                        byte[] buffer = ((SqlDataReader)reader.DataReader).GetSqlBytes(0).Value;
                        // Skips a leading FF FE byte-order mark, so decoding starts at index 2.
                        if (buffer.Length > 2 && buffer[0] == 0xFF && buffer[1] == 0xFE)
                        {
                            stamp = 2;
                        }
                        Encoding encode = Encoding.UTF8;
                        // Treats the text as UTF-16 when the second byte after any mark is zero;
                        // for example, the bytes 3C 00 44 00 pass this test, while UTF-8 text such
                        // as 3C 44 does not.
                        if (buffer.Length > stamp + 2 && buffer[stamp + 1] == 0x00)
                        {
                            encode = Encoding.Unicode;
                        }
                        // Decodes from the stamp offset to the end, so a skipped mark never
                        // appears in the result.
                        result = encode.GetString(buffer, stamp, buffer.Length - stamp);
                    }
                }
                // The owner is looked up by plan name in the version's package table and stays
                // unchanged if no row matches.
                using (CoreSafeReader reader = cnn.ExecuteReader(SConsts.Format(getOwner, mng.SysPackgesData, SConsts.SingleQuotedStr(maintenancePlan.Name)))) 
                {
                    if (reader.Read())
                    {
                        maintenancePlan.Owner = reader.GetString("owner");
                    }
                }
            }
            finally
            {
                cnn.Disconnect();
            }
            return result;
        }

        /// <summary>
        /// Finds the DTS:Property child whose DTS:Name attribute equals key and returns its trimmed
        /// text; a missing property throws instead of returning null.
        /// </summary>
        private static string GetValue(XmlNode element, string key, XmlNamespaceManager nsmng)
        {
            XmlNode node = element.SelectSingleNode(String.Format("DTS:Property[@DTS:Name=\"{0}\"]", key), nsmng);
            if (node == null)
            {
                throw new Ex(String.Format((IFormatProvider)CultureInfo.InvariantCulture, "Maintenance Plans error read proprty \"{0}\".", key));
            }
            return node.InnerText.Trim();
        }

        /// <summary>
        /// Replaces the stored package with data and then refreshes the subplans; data must be XML
        /// whose root is DTS:Executable.
        /// </summary>
        public void Write(CoreMaintenancePlan maintenancePlan, string data)
        {
            XmlDocument doc;
            using (TextReader tr = new StringReader(data))
            {
                doc = new XmlDocument();
                doc.Load(tr);
            }
            // The DTS prefix must be registered for the XPath queries here and in GetValue to
            // resolve.
            XmlNamespaceManager nsmng = new XmlNamespaceManager(doc.NameTable);
            nsmng.AddNamespace("DTS", "www.microsoft.com/SqlServer/Dts");
            XmlNode root_node = doc.SelectSingleNode(@"/DTS:Executable", nsmng);
            // PackageFormatVersion, PackageType and VersionGUID come from the package XML itself,
            // so a package missing one fails before anything is deleted or written.
            string format = GetValue(root_node, "PackageFormatVersion", nsmng), type = GetValue(root_node, "PackageType", nsmng);
            Guid versionId = new Guid(GetValue(root_node, "VersionGUID", nsmng));
            CoreConnection connection = maintenancePlan.LocalServerConnection;
            // The connection is opened only after the XML has been read, so parse errors leave the
            // server untouched.
            connection.Connect();                

            try
            {
                IPackageNameManager mng = PackageManagerFactory.Manager(connection.LocalServerVersion);
                // The folder id is needed both in the delete script and as the FolderId parameter
                // of the insert.
                string folderId = GetFolderId(mng, connection);
                StringBuilder sb = new StringBuilder();
                maintenancePlan.GenerateScript(sb);
                // The plan's script carries %PACKAGE_DELETE% and %PACKAGE_FOLDER% placeholders,
                // replaced here with the version's delete procedure and the folder id before the
                // script runs.
                string deletePlanScript =
                    sb.ToString().Replace("%PACKAGE_DELETE%", mng.DeletePackage).Replace("%PACKAGE_FOLDER%", folderId);
                connection.ExecuteNonQuery(deletePlanScript);
                string sql = SConsts.Format(XpPutData, mng.PutPackage);
                // The lock keeps two concurrent writes from attaching the same shared parameter
                // objects to two commands at once.
                lock (PackageReadWriter.paramList)
                {
                    using (SqlCommand command = connection.GetSqlCommand(sql))
                    {
                        SqlParameterCollection ps = command.Parameters;
                        try
                        {
                            Encoding encode = Encoding.UTF8;
                            // Attaches the shared parameter objects; their values are then set by
                            // name, so every name in XpPutData must have an entry in paramList.
                            ps.AddRange(PackageReadWriter.paramList.ToArray());
                            ps[PackageReadWriter.DtsName].Value = maintenancePlan.Name;
                            ps[PackageReadWriter.DtsID].Value = new Guid(maintenancePlan.ID);
                            ps[PackageReadWriter.DtsDesc].Value = maintenancePlan.Description;
                            ps[PackageReadWriter.DtsCreateDate].Value = maintenancePlan.CreateDate;
                            ps[PackageReadWriter.DtsFolderId].Value = new Guid(folderId);
                            // The package text is stored as UTF-8 bytes without a byte-order mark;
                            // Read's decoding handles this case as well as UTF-16.
                            ps[PackageReadWriter.DtsData].Value = encode.GetBytes(data);
                            ps[PackageReadWriter.DtsFormat].Value = format;
                            ps[PackageReadWriter.DtsType].Value = type;
                            ps[PackageReadWriter.DtsMajor].Value = maintenancePlan.CommitVersion.Major;
                            ps[PackageReadWriter.DtsMinor].Value = maintenancePlan.CommitVersion.Minor;
                            ps[PackageReadWriter.DtsBuild].Value = maintenancePlan.CommitVersion.Build;
                            ps[PackageReadWriter.DtsComment].Value = String.Empty;
                            ps[PackageReadWriter.DtsVerId].Value = versionId;
                            command.ExecuteNonQuery();
                        }
                        finally
                        {
                            // Detaching the parameters lets the next Write add the same objects to
                            // a new command, since an ADO.NET parameter may belong to only one
                            // collection at a time.
                            ps.Clear();
                        }

                    }
                }
                // Runs after the insert, so the owner is set on the row just written.
                connection.ExecuteNonQuery(SConsts.Format(changeOwner, mng.SysPackgesData,
                    SConsts.SingleQuotedStr(maintenancePlan.Owner), SConsts.SingleQuotedStr(maintenancePlan.Name)));
                // Each allowed subplan is reread after the write so its job and schedule ids
                // reflect the server state; init mode is ended even if a read throws.
                foreach (CoreMaintenanceSubplan subplan in maintenancePlan.AllowedItems)
                {
                    subplan.BeginInit();
                    try
                    {
                        ReadSubplanDetail(subplan);
                    }
                    finally
                    {
                        subplan.EndInit();
                    }
                }
            }
            finally
            {
                connection.Disconnect();
            }
        }
    }
}

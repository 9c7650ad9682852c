/*
 * Runs SQL Server queries and stored procedures over one shared CoreConnection and turns the rows
 * into backup media, maintenance plan, TSM, file-system, registry and mail objects. Nearly every
 * method follows the same pattern: Connect, run one command or reader, copy the rows into a
 * result, then Disconnect in a finally block. The generic Execute and ExecuteList methods fill
 * objects through reflection from properties marked with DataFieldAttribute, and take their SQL
 * from the type itself via GetQuery when none is passed in. Execute(JobDescription) and
 * BreakExecute instead work on their own SqlConnection built from the shared connection string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.Interfaces.TSM;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using System.Collections.Generic;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Quest.MaintenancePlan.PL.Queries;
using Quest.MaintenancePlan.Interfaces.Utils;
using Quest.MaintenancePlan.PL.DynamicCode;
using Quest.MaintenancePlan.Interfaces.Loggining;
using Quest.MaintenancePlan.PL.Interfaces;
using Quest.MaintenancePlan.Interfaces;
using System.Collections;
using Quest.MaintenancePlan.PL.Data;
using Quest.MaintenancePlan.PL.ClientSide;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Utils.DBMail;
using Quest.MaintenancePlan.PL.Core;

namespace Quest.MaintenancePlan.PL.Utils
{
	public class QueryHelper
	{
		#region Fields
		/// <summary>
		/// Shared by every method; each call wraps its own query in a Connect/Disconnect pair on
		/// it. It is excluded from serialization and carries the NotPersistent marker.
		/// </summary>
		[NonSerialized]
		[NotPersistent]
		private readonly CoreConnection connection;
		#endregion

		#region String constants
		/// <summary>
		/// Registry key prefix under HKEY_LOCAL_MACHINE. BackupField and BackupFieldHelper append
		/// the server name, with backslashes turned into $, to reach the BackupDirectories value.
		/// </summary>
		private const string BackupFieldRegKey = @"SOFTWARE\Velrotia\SQLLiteSpeed\Server\";
		#endregion
        
		internal QueryHelper(CoreConnection connection)
		{
			this.connection = connection;
		}

		#region Public Method's
		/// <summary>
		/// Returns the database server's clock rather than the local one, or DateTime.MinValue if
		/// the query yields no row.
		/// </summary>
		public DateTime GetServerDate()
		{
			DateTime result = DateTime.MinValue;
			connection.Connect();
			try
			{
				using (var dr = connection.ExecuteReader("SELECT getdate()"))
				{
					if (dr.Read())
					{
						result = dr.GetDateTime(0);
					}
				}
			}
			finally
			{
				connection.Disconnect();
			}
			return result;
		}

		/// <summary>
		/// Each row's first column is trimmed and used as both the device name and its physical
		/// location, and every device is typed as Tape.
		/// </summary>
		internal List<Objects.ReadWriteBackupDevice> GetBackupTapes()
		{
			var result = new List<Objects.ReadWriteBackupDevice>();
			connection.Connect();
			try
			{
				using (var dr = connection.ExecuteReader(Queries.Queries.BackupTapesList))
				{
					while (dr.Read())
					{
						var name = dr.GetString(0).Trim();
						result.Add(new Objects.ReadWriteBackupDevice(name, name, LiteSpeedBackupDeviceType.Tape));
					}
				}
			}
			finally
			{
				connection.Disconnect();
			}
			return result;
		}

		/// <summary>
		/// Tries getLiteSpeedBackupContent first. A failure there is logged and swallowed, and the
		/// native header query is tried next. Only a failure of that second attempt reaches the
		/// caller, after it is logged.
		/// </summary>
		public IBackupMediaSet GetMediaSet(IBackupMedia media)
		{
			try
			{
				return getLiteSpeedBackupContent(media);
			}
			catch(Exception e)
			{
                Settings.WriteLog(e, EnumSeverity.Error);
			}
			try
			{
				return GetNativeBackupContent(media);
			}
			catch (Exception e)
			{
                Settings.WriteLog(e, EnumSeverity.Error);
				throw;
			}
		}

		/// <summary>
		/// Builds the device clause for the native query. A Disk device is referenced by its quoted
		/// logical name, while File and Tape use DISK = N'path' or TAPE = N'path'. Any other type
		/// leaves the clause empty. The first result set supplies the media header, and the second,
		/// when present, lists the backup sets.
		/// </summary>
		private BackupMediaSet GetNativeBackupContent(IBackupMedia media)
		{
			connection.Connect();
			string mediaLocation = string.Empty;
			if (media.Type == LiteSpeedBackupDeviceType.Disk)
			{
				mediaLocation = ScriptConsts.QuoteName(media.Name);
			}
			else if(media.Type == LiteSpeedBackupDeviceType.File)
			{
				mediaLocation = "DISK = N" + ScriptConsts.SingleQuotedStr(media.PhysicalLocation);
			}
			else if (media.Type == LiteSpeedBackupDeviceType.Tape)
			{
				mediaLocation = "TAPE = N" + ScriptConsts.SingleQuotedStr(media.PhysicalLocation);
			}

			var q = string.Format(Queries.Queries.BackupContent2k, mediaLocation);
			
			try
			{
				using (CoreSafeReader drs = connection.ExecuteReader(q))
				{
					// The result of Read is not checked, so the header reads below expect the
					// first result set to contain a row.
					drs.Read();
					string name = drs.GetString("MediaName");
					string description = drs.GetString("MediaDescription");
					int familyCount = drs.GetInt32("FamilyCount");
					int familySequenceNumber = drs.GetInt32("FamilySequenceNumber");
					int mediaSequenceNumber = drs.GetInt32("MediaSequenceNumber");
					DateTime mediaDate = drs.GetDateTime("MediaDate");
					var mediaSet = new BackupMediaSet(name, description, familyCount, familySequenceNumber, mediaSequenceNumber, mediaDate);
					// NextResult moves to the second result set, and getBackupContent then
					// consumes every row of it.
					if (drs.NextResult())
					{
						mediaSet.BackupContentSet = getBackupContent(drs, media);
					}
					return mediaSet;
				}
			}
			finally
			{
				connection.Disconnect();
			}
		}

		/// <summary>
		/// Converts a column value to DateTime. Null and the string "null" in any letter case
		/// become DateTime.MinValue, and other strings are parsed. Anything else must already be a
		/// DateTime, or the cast throws.
		/// </summary>
		private static DateTime readUniqDateTime(object o)
		{
			if (o == null)
			{
				o = DateTime.MinValue;
			}
			else if(o.GetType() == typeof(string))
			{
				var s = o.ToString();
				o = string.Compare(s, "null", true) == 0 ? DateTime.MinValue : DateTime.Parse(o.ToString());
			}
			return (DateTime)o;
		}

		/// <summary>
		/// Reads all remaining rows of the reader's current result set into BackupSet objects tied
		/// to the given media. The loop is wrapped in its own Connect/Disconnect pair on the shared
		/// connection.
		/// </summary>
		private IList<IBackupSet> getBackupContent(CoreSafeReader dr, IBackupMedia media)
		{
			IList<IBackupSet> list = new List<IBackupSet>();
			connection.Connect();
			try
			{
				while (dr.Read())
				{
					var bs = new BackupSet
					{
						BackupMedia = media,
						DatabaseName = dr.GetString("DatabaseName"),
						Date = readUniqDateTime(dr.GetValue("BackupStartDate")),
						FinishDate = readUniqDateTime(dr.GetValue("BackupFinishDate")),
						Description = dr.GetString("BackupDescription"),
						Expiration = readUniqDateTime(dr.GetValue("ExpirationDate")),
						Name = dr.GetString("BackupName"),
						Position = (int)dr.GetIntValue("Position"),
						ServerName = dr.GetString("ServerName"),
						UserName = dr.GetString("UserName"),
						NativeSize = dr.GetIntValue("BackupSize"),
						FileAndFilegroups = false
					};
					// Maps the numeric backup type. 1 and 4 are Complete, with 4 also setting
					// FileAndFilegroups; 2 is Logs; 5 is Differential. Any other value leaves Type
					// unassigned by this switch.
					switch (dr.GetIntValue("BackupType"))
					{
						case 1:
							bs.Type = PlanBackupType.Complete;
							break;
						case 2:
							bs.Type = PlanBackupType.Logs;
							break;
						case 4:
							bs.Type = PlanBackupType.Complete;
							bs.FileAndFilegroups = true;
							break;
						case 5:
							bs.Type = PlanBackupType.Differential;
							break;
					}
					list.Add(bs);
				}
			}
			finally
			{
				connection.Disconnect();
			}
			return list;
		}

		/// <summary>
		/// The query is built around the escaped physical location, and its first result set is
		/// read directly as the backup set list. The header is created empty with zero counts and
		/// MinValue because this path reads none. IsLiteSpeedMediaSetSet marks the result as coming
		/// from this path.
		/// </summary>
		private IBackupMediaSet getLiteSpeedBackupContent(IBackupMedia media)
		{
			var mediaLocation = string.Format(Queries.Queries.BackupLiteSpeedContent2k, ScriptConsts.EscapeString(media.PhysicalLocation));
			connection.Connect();

			BackupMediaSet mediaSet;
			try
			{
				using (var dr = connection.ExecuteReader(mediaLocation))
				{
					mediaSet = new BackupMediaSet(string.Empty, string.Empty, 0, 0, 0, DateTime.MinValue);
					mediaSet.BackupContentSet = getBackupContent(dr, media);
					dr.NextResult();
					mediaSet.IsLiteSpeedMediaSetSet = true;
				}
			}
			finally
			{
				connection.Disconnect();
			}
			return mediaSet;
		}

		/// <summary>
		/// Builds the xp_view_tsmmc call from the TSM settings. The client node and owner password
		/// are appended only when UsePasswordAccessGenerate is off. Errors are logged and
		/// swallowed, so a failure returns the names read so far, possibly an empty array.
		/// </summary>
		public string[] GetTSMManagementClasses(TSMCoreClass tsm)
		{
			var q = new StringBuilder();
			q.AppendFormat("exec master.dbo.xp_view_tsmmc @tsmconfigfile = N{0}", ScriptConsts.SingleQuotedStr(tsm.ConfigurationFile));
			if (!tsm.UsePasswordAccessGenerate)
			{
				q.AppendFormat(", @tsmclientnode = N{0}, @tsmclientownerpwd = N{1}", ScriptConsts.SingleQuotedStr(tsm.ClientNode), ScriptConsts.SingleQuotedStr(tsm.ClientOwnerPassword));
			}
			var names = new List<string>();
			connection.Connect();
			try
			{
				using (CoreSafeReader dr = connection.ExecuteReader(q.ToString()))
				{
					while (dr.Read())
						names.Add(dr.GetString("Name"));
				}
			}
			catch (Exception e)
			{
                Settings.WriteLog(e, EnumSeverity.Error);
			}
			finally
			{
				connection.Disconnect();
			}
			return names.ToArray();
		}

		/// <summary>
		/// Builds its parameters the same way as GetTSMManagementClasses. Here errors are logged
		/// and rethrown, and each name comes from the first column.
		/// </summary>
		public string[] GetTSMFileSpaces(TSMCoreClass tsm)
		{
			var lsitFilespaces = new List<string>();
			var q = new StringBuilder();
			q.AppendFormat("exec master.dbo.xp_view_tsmfilespaces @tsmconfigfile = N{0}", ScriptConsts.SingleQuotedStr(tsm.ConfigurationFile));
			if (!tsm.UsePasswordAccessGenerate)
			{
				q.AppendFormat(", @tsmclientnode = N{0}, @tsmclientownerpwd = N{1}", ScriptConsts.SingleQuotedStr(tsm.ClientNode), ScriptConsts.SingleQuotedStr(tsm.ClientOwnerPassword));
			}
			try
			{
			    connection.Connect();
			    try
			    {
			        using (CoreSafeReader dr = connection.ExecuteReader(q.ToString()))
			        {
			            while (dr.Read())
			                lsitFilespaces.Add(dr.GetString(0));
			        }
			    }
			    finally
			    {
			        connection.Disconnect();
			    }
			}
			catch (Exception e)
			{
                Settings.WriteLog(e, EnumSeverity.Error);
				throw;
			}
			return lsitFilespaces.ToArray();
		}

		public ITSMBackup[] GetTSMContent(TSMCoreClass tsm, string filespace)
		{
			var list = new List<ITSMBackup>();

			try
			{
			    var q = new StringBuilder();
			    q.AppendFormat("exec master.dbo.xp_view_tsmcontents @tsmconfigfile = N{0}", ScriptConsts.SingleQuotedStr(tsm.ConfigurationFile));
			    if (!tsm.UsePasswordAccessGenerate)
			    {
			        q.AppendFormat(", @tsmclientnode = N{0}, @tsmclientownerpwd = N{1}", ScriptConsts.SingleQuotedStr(tsm.ClientNode), ScriptConsts.SingleQuotedStr(tsm.ClientOwnerPassword));
			    }
			    q.AppendFormat(", @tsmfilespace = {0}", ScriptConsts.SingleQuotedStr(filespace));
			    if (tsm.IsArchive)
			    {
			        q.Append(", @tsmarchive = 1");
			    }
		    	

			    // Connect sits inside the outer try, so the finally still calls Disconnect if
			    // building the query or connecting throws.
			    connection.Connect();
			    using (var dr = connection.ExecuteReader(q.ToString()))
			    {
			        while (dr.Read())
			        {
			            int bt;
			            var tsmb = new TSMBackup
			            {
			                HighLevel = dr.GetString(1),
			                LowLevel = dr.GetString(2),
			                ManagementClass = dr.GetString(3),
			                PointInTime = dr.GetString(4),
			                Server = dr.GetString(6),
			                Database = dr.GetString(7)
			            };
			        	// A non-numeric type becomes 0. The switch treats 0, like every value
			        	// other than 1 and 2, as Differential. Example: "1" gives Complete, "2"
			        	// gives Logs, "x" gives Differential.
			        	if (!Int32.TryParse(dr.GetString(5), out bt))
							bt = 0;
			            switch (bt)
			            {
			                case 1:
			                    tsmb.BackupType = PlanBackupType.Complete;
			                    break;
			                case 2:
			                    tsmb.BackupType = PlanBackupType.Logs;
			                    break;
			                default:
			                    tsmb.BackupType = PlanBackupType.Differential;
			                    break;
			            }
			            list.Add(tsmb);
			        }
			    }
			}
			catch (Exception ex)
			{
                string msg = ex.Message;
                // A message containing "does not exist" after its first character is only logged
                // as a warning, and the rows read so far are returned. Every other error is logged
                // and rethrown. IndexOf > 0 means a match at position 0 takes the rethrow branch.
                if (msg.IndexOf("does not exist") > 0)
                {
                    LogManager.Log.Warn(msg);
                }else
                {
                    LogManager.Log.Error("GetTSMContent", ex);
                    throw;
                }
			}
			finally
			{
				connection.Disconnect();
			}
			return list.ToArray();
		}

		/// <summary>
		/// The query returns one row per file, with its filegroup columns repeated. fgcomp is a
		/// reusable search key whose FindName is set from each row and passed to List.IndexOf, so
		/// the match depends on DatabaseFilegroup's Equals. A group is created only the first time
		/// its name is seen.
		/// </summary>
		public List<DatabaseFilegroup> GetFilegroups(string databaseName)
		{
			var result = new List<DatabaseFilegroup>();
			DatabaseFilegroup fgcomp = new DatabaseFilegroup("", databaseName);
			DatabaseFilegroup c = null;
			connection.Connect();
			try
			{
				using (var dr = connection.ExecuteReader(string.Format(Queries.Queries.DatabaseFilesAndFilegroups2k, ScriptConsts.QuoteName(databaseName))))
				{
					while (dr.Read())
					{
						fgcomp.FindName = dr.GetString("groupname");

						int i = result.IndexOf(fgcomp);
						if (i < 0)
						{
							c = new DatabaseFilegroup(
								dr.GetString("groupname"),
								databaseName,
								dr.GetInt16("groupid"),
								dr.GetInt32("gr_status")
								);
							result.Add(c);
						}

                        // Files are attached to c, the group added most recently, so rows for one
                        // group must arrive together. The first row always creates a group, so c
                        // is set from then on.
                        if (c != null)
                        {
                            c.Files.Add(new DatabaseFile(
                                dr.GetString("name"),
                                c,
                                dr.GetInt16("fileid"),
                                dr.GetInt32("maxsize"),
                                dr.GetInt32("size"),
                                dr.GetInt32("growth"),
                                dr.GetInt32("status"),
                                dr.GetString("filename")
                                ));
                        }
					}
				}
			}
			finally
			{
				connection.Disconnect();
			}
			return result;
		}

	    /// <summary>
	    /// Only MaintenanceDescription plans are handled; any other IPlan is ignored. The ID is
	    /// upper-cased and quoted. When MakeOld is false, the plan's msdb log rows, the plan itself
	    /// via sp_maintplan_delete_plan, and its sysmaintplan_plans row are deleted first. The
	    /// RemovePlan query then runs with the ID and a 1 or 0 MakeOld flag. Everything goes in one
	    /// batch, and any error is logged rather than thrown.
	    /// </summary>
	    public virtual void RemovePlan(IPlan plan)
		{
			// cleanup -> remove logs for plan
			var p = plan as MaintenanceDescription;
			if (p == null) return;

			var cmd = new StringBuilder();
			var sID = ScriptConsts.SingleQuotedStr(p.ID.ToString().ToUpper());
			if (!p.MakeOld)
			{
				cmd.AppendFormat("delete from msdb.dbo.sysmaintplan_log where plan_id = N{0}\n", sID);
				cmd.AppendFormat("exec msdb.dbo.sp_maintplan_delete_plan @plan_id = N{0}\n", sID);
				cmd.AppendFormat("delete from msdb.dbo.sysmaintplan_plans where id = N{0}\n", sID);
			}
			cmd.AppendFormat(Queries.Queries.RemovePlan, sID, p.MakeOld? 1 : 0);

			try
			{
				connection.Connect();
				try
				{
					connection.ExecuteNonQuery(cmd.ToString());
				}
				finally
				{
					connection.Disconnect();
				}
			}
			catch (Exception e)
			{
                Settings.WriteLog(e, EnumSeverity.Error);
			}
		}

		/// <summary>
		/// Runs the given batch as a non-query; errors propagate to the caller.
		/// </summary>
		public void ExecuteCommand(string cmd)
		{
			connection.Connect();
			try
			{
				connection.ExecuteNonQuery(cmd);
			}
			finally
			{
				connection.Disconnect();
			}
		}

		/// <summary>
		/// Unboxes the scalar straight to int, so a null, DBNull or non-int first value makes the
		/// cast throw.
		/// </summary>
		public int ExecuteScalar(string cmd)
		{
			connection.Connect();
			try
			{
				return (int)connection.ExecuteScalar(cmd);
			}
			finally
			{
				connection.Disconnect();
			}
		}

		/// <summary>
		/// The ID is upper-cased as in RemovePlan. The database names are sorted with the default
		/// string comparer before they are returned.
		/// </summary>
		public virtual List<string> GetMPDatabases(String id)
		{
			var result = new List<string>();
			
				connection.Connect();
			try
			{
				using (CoreSafeReader dr = connection.ExecuteReader(string.Format(Queries.Queries.GetMPDatabases, ScriptConsts.SingleQuotedStr(id.ToUpper()))))
				{
					while (dr.Read())
					result.Add(dr.GetString("database_name"));
				}
			}
			finally
			{
				connection.Disconnect();
			}
			result.Sort();
			return result;
		}

		/// <summary>
		/// Passing a null plan selects every plan that matches the exclusion filter in the overload
		/// below.
		/// </summary>
		public virtual IPlan[] GetMaintenanceDescription(CoreServer parent)
		{
			return GetMaintenanceDescription(parent, null);
		}

		public virtual IPlan[] GetMaintenanceDescription(CoreServer parent, IPlan plan)
		{
			// Fragment spliced into the GetMaintenancePlan text, with its doubled single quotes
			// kept as written. With a plan, the filter matches only that plan's ID; otherwise the
			// fixed exclusion fragment is used.
			string sql = "<> ''00000000-0000-0000-0000-000000000000''";
			if (plan != null)
			{
				sql = string.Format("= ''{0}''", plan.ID);
			}
			var result = new List<MaintenanceDescription>();
			connection.Connect();

			try
			{

				using (CoreSafeReader dr = connection.ExecuteReader(string.Format(Queries.Queries.GetMaintenancePlan, sql)))
				{
					while (dr.Read())
					{
						var runDate = DateTime.MinValue;
						var rdStr = dr.GetString("run_date");
						var rtStr = dr.GetString("run_time");
						// run_date and run_time are digit strings in yyyyMMdd and HHmmss form, and
						// "00000000" leaves runDate at MinValue. run_time needs six characters or
						// Substring throws. Example: run_time "143005" gives 14:30:05.
						if (string.Compare(rdStr, "00000000") != 0)
						{
							runDate =
								new DateTime(
									int.Parse(rdStr.Substring(0, 4)),
									int.Parse(rdStr.Substring(4, 2)),
									int.Parse(rdStr.Substring(6, 2)),
									int.Parse(rtStr.Substring(0, 2)),
									int.Parse(rtStr.Substring(2, 2)),
									int.Parse(rtStr.Substring(4, 2))
									);
						}

						// old equal to 1 becomes the boolean flag, and run_status is cast directly
						// to RunResult.
						result.Add(
							new MaintenanceDescription(
								dr.GetGuid("plan_id"),
								dr.GetString("plan_name"),
								dr.GetString("owner"),
								dr.GetDateTime("date_created"),
								dr.GetInt32("sqlver"),
								dr.GetInt32("old") == 1,
								runDate,
								(RunResult)dr.GetInt32("run_status"),
								parent
							)
						);
					}
				}
			}
			finally
			{
				connection.Disconnect();
			}
			return result.ToArray();
		}

		/// <summary>
		/// Starts with IsAccessible = true and fills the result by reflection from GetServerInfo.
		/// The engine-info query may fail on its own: its error only sets Supported to false and
		/// records the message. Defaults are read only when Supported is true, one key/value pair
		/// per row. Any other failure, including failing to connect, marks the server inaccessible
		/// and stores the inner exception's message when there is one, so the method does not
		/// throw.
		/// </summary>
		public ConnectionServerInfo GetServerDescription()
		{
			var result = new ConnectionServerInfo {IsAccessible = true};
			var llInfo = result.LiteSpeedDescription;
			try
			{
				connection.Connect();
				try
				{
					Execute<ConnectionServerInfo>(result, Queries.Queries.GetServerInfo);

					try
					{
						// Reset so Exception stays empty when the engine query succeeds.
						llInfo.Exception = string.Empty;
						Execute<LiteSpeedDescription>(llInfo, Queries.Queries.LiteSpeedEngineInfo);
					}
					catch (Exception e)
					{
						llInfo.Supported = false;
						llInfo.Exception = e.Message;
					}

					if (llInfo.Supported)
					{
						var def = result.LiteSpeedDefaults;
						using(var dr = connection.ExecuteReader(def.Query()))
						{
							while(dr.Read())
							{
								def[dr.GetString("key")] = dr.GetString("value");
							}
						}
					}
				}
				finally
				{
					connection.Disconnect();
				}
			}
			catch (Exception e)
			{
				result.IsAccessible = false;
				result.ExceptionMsg = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			return result;
		}


		/// <summary>
		/// Starts a SQL Server Agent job and blocks until it finishes. It reads the server's
		/// current date and time as integers, then starts the job with sp_start_job. Every five
		/// seconds it checks sysjobhistory for an outcome row at or after that moment. Once the
		/// outcome row appears, the message of a failed step is thrown as an Exception. A null job
		/// returns at once.
		/// </summary>
		public void Execute(JobDescription job)
		{
			if (job == null) return;
			var jobID = job.Id.ToString().ToUpper();

			using (var conn = new SqlConnection(connection.ConnectionString))
			{
				int curDate;
				int curTime;
				// Style 120 gives yyyy-mm-dd hh:mi:ss. Removing the dashes and colons leaves
				// yyyymmdd hhmiss, and the left 8 and right 6 characters become the integers
				// compared with run_date and run_time. Example: the time 09:05:07 becomes
				// "090507", then 90507.
				using (var dr = CoreConnection.ExecuteReader(@"
declare @s nvarchar(1024)
set @s = replace(replace(convert(varchar(1024), getdate(),120), '-', ''), ':', '')
select cast(left(@s,8) as int) as cur_date, cast(right(@s, 6) as int) cur_time
",
					conn))
				{
					curDate = 0;
					curTime = 0;
					if (dr.Read())
					{
						curDate = dr.GetInt32("cur_date");
						curTime = dr.GetInt32("cur_time");
					}
				}

				int jobStatus;
				using (IDbCommand cmd = CoreConnection.GetSqlCommand(string.Format(@"
declare @retval int
execute @retval = msdb.dbo.sp_start_job @job_id = '{0}'
select @retval", jobID), conn))
					jobStatus = (int)cmd.ExecuteScalar();

				// A return value of 0 is sp_start_job's success code. Any other value skips the
				// wait and returns without error.
				if (jobStatus == 0)
				{
					// step_id 0 rows are the job outcome entries that sysjobhistory records when a
					// run completes.
					var onDone = string.Format(@"
select case when count(*) > 0  then 1 else 0 end as finished
from msdb.dbo.sysjobhistory
where job_id = '{0}'
  and step_id = 0
  and run_date >= {1}
  and run_time >= {2}
", jobID, curDate, curTime);
					using (var cmd = CoreConnection.GetSqlCommand(onDone, conn))
						do
						{
							// Sleeps before each check, so the wait lasts at least five seconds
							// and repeats until the outcome row appears.
							System.Threading.Thread.Sleep(5000);
						} while ((int)cmd.ExecuteScalar() == 0);

					// Looks for one failed step (run_status 0) in the same time window; the
					// run_status check on the read row repeats that filter.
					using (var dr = CoreConnection.ExecuteReader(string.Format(@"
select top 1
  message,
  run_status
from msdb.dbo.sysjobhistory
where 
  job_id = '{0}'
  and step_id <> 0
  and run_status = 0
  and run_date >= {1}
  and run_time >= {2}
", jobID, curDate, curTime), conn))
					{
						if (dr.Read() && dr.GetInt32("run_status") == 0)
							throw new Exception(dr.GetString("message").Trim());
					}
				}
			}
		}

		/// <summary>
		/// Stops the job with sp_stop_job on a separate connection. Any failure, including failing
		/// to open the connection, is logged as fatal and not thrown.
		/// </summary>
		public void BreakExecute(JobDescription job)
		{
			if (job == null) return;
			using (var conn = new SqlConnection(connection.ConnectionString))
			{
				using (IDbCommand cmd = CoreConnection.GetSqlCommand(ScriptConsts.Format("exec msdb..sp_stop_job @job_id=N{0}", ScriptConsts.SingleQuotedStr(job.Id.ToString().ToUpper())), conn))
				{
					try
					{
						conn.Open();
						cmd.ExecuteNonQuery();
					}
					catch (Exception e)
					{
						LogManager.Log.Fatal("BreakExecute", e);
					}
				}
			}
		}

		/// <summary>
		/// Only Disk and Tape create a device; any other type returns false without contacting the
		/// server. The query receives "disk" or "tape" plus the quoted name and location.
		/// </summary>
		public bool CreateBackupDevice(string name, string physicalLocation, EnumBackupDeviceType type)
		{
			var result = type == EnumBackupDeviceType.Disk || 
						 type == EnumBackupDeviceType.Tape;
			if (result)
			{
				connection.Connect();
				try
				{
					connection.ExecuteNonQuery(
						string.Format(Queries.Queries.CreateBackupDevice,
							type == EnumBackupDeviceType.Disk ? "disk" : "tape",
							ScriptConsts.SingleQuotedStr(name), ScriptConsts.SingleQuotedStr(physicalLocation)));
				}
				finally
				{
					connection.Disconnect();
				}
			}
			return result;
		}

		/// <summary>
		/// Filters by cntrltype unless Any is asked for, then maps each row's control type to a
		/// device kind. Disk, Floppy, Optical and File become File; Tape and Pipe keep their own
		/// kind; anything else becomes None. Both names are trimmed.
		/// </summary>
		internal List<Objects.ReadWriteBackupDevice> GetBackupDeviceList(MapDeviceType cntrlType)
		{
			connection.Connect();
			var list = new List<Objects.ReadWriteBackupDevice>();
			try
			{
				var where = string.Empty;
				if (cntrlType != MapDeviceType.Any)
				{
					where = string.Format("where cntrltype = {0}", (int)cntrlType);
				}
				using (var dr = connection.ExecuteReader(string.Format(Queries.Queries.GetBackupDeviceList, where)))
				{
					while (dr.Read())
					{
						var deviceType = dr.GetInt16("cntrltype");
						var type = (deviceType == (int)MapDeviceType.Disk || 
									deviceType == (int)MapDeviceType.Floppy || 
									deviceType == (int)MapDeviceType.Optical ||
									deviceType == (int)MapDeviceType.File)
							? LiteSpeedBackupDeviceType.File
							: (deviceType == (int) MapDeviceType.Tape
								? LiteSpeedBackupDeviceType.Tape
								: (deviceType == (int) MapDeviceType.Pipe
									? LiteSpeedBackupDeviceType.Pipe
									: LiteSpeedBackupDeviceType.None));
						list.Add(new Objects.ReadWriteBackupDevice(
							dr.GetString("name").Trim(), 
							dr.GetString("phyname").Trim(), 
							type
							)
						);
					}
				}
			}
			finally
			{
				connection.Disconnect();
			}
			return list;
		}

		/// <summary>
		/// Returns the physical name from the first matching row. A null or empty name drops the
		/// filter, so the first device of any name is returned. No row gives an empty string.
		/// </summary>
		internal string GetBackupDevicePhysicalLocation(string name)
		{
			string temp = string.Empty;
			connection.Connect();
			try
			{
				var where = string.Empty;
				if(!string.IsNullOrEmpty(name))
				{
					where = string.Format("where name = {0}", ScriptConsts.SingleQuotedStr(name));
				}
				using(var dr = connection.ExecuteReader(string.Format(Queries.Queries.GetBackupDeviceList, where)))
				{
					if(dr.Read())
					{
						temp = dr.GetString("phyname");
					}
				}
			}
			finally
			{
				connection.Disconnect();
			}
			return temp;
		}

		/// <summary>
		/// Reads the first column of each row as text. It calls neither Connect nor Disconnect, so
		/// it runs on whatever connection state the caller has set up.
		/// </summary>
		public ArrayList GetLogShipping()
		{
			ArrayList plans = new ArrayList();

			using (CoreSafeReader dr = connection.ExecuteReader(Queries.Queries.GetLogShipping))
			{
				while (dr.Read())
				{
					plans.Add(dr[0].ToString());
				}
			}
			return plans;
		}

		/// <summary>
		/// Returns true once Connect succeeds; a connection failure surfaces as the exception from
		/// Connect.
		/// </summary>
		public virtual bool CheckServer()
		{
			connection.Connect();
			connection.Disconnect();
			return true;
		}

		/// <summary>
		/// Reads value_in_use for the Agent XPs option. Any error is logged and yields false, as
		/// does a missing row.
		/// </summary>
		public bool IsAgentXPsAvailable()
		{
			var result = false;

			try
			{
				connection.Connect();
				using (CoreSafeReader dr = connection.ExecuteReader("select value_in_use AS [run_value] from sys.configurations where name = 'Agent XPs'"))
				{
					if (dr.Read())
					{
						result = dr.GetInt32("run_value") != 0;
					}
				}
			}
			catch (Exception e)
			{
                Settings.WriteLog(e, EnumSeverity.Error);
			}
			finally
			{
				connection.Disconnect();
			}
			return result;
		}

		/// <summary>
		/// Lowercases all existing plan names and counts up from 1 until "prefix N" is not taken,
		/// comparing case-insensitively. Example: with "Plan 1" and "plan 2" present and prefix
		/// "Plan", the result is "Plan 3". The lowercased names are also returned through list.
		/// </summary>
		public string GetUniqPlanName(string prefix, out string[] list)
		{
			string retVal;
			var names = new List<string>();

			connection.Connect();
			try
			{
				using (CoreSafeReader dr = connection.ExecuteReader(Queries.Queries.EnumPlanName))
				{
					while (dr.Read())
						names.Add(dr.GetString(0).ToLower());
				}

				int newNumber = 0;
				do
				{
					newNumber++;
					retVal = string.Format("{0} {1}", prefix, newNumber);
				} while (names.Contains(retVal.ToLower()));

			}
			finally
			{
				connection.Disconnect();
			}
			list = names.ToArray();

			return retVal;
		}

		/// <summary>
		/// Names from xp_availablemedia are trimmed at the end and sorted before they are returned.
		/// </summary>
		public string[] FileSystemMedia()
		{
			var list = new List<string>();
			connection.Connect();
			try
			{
				using(CoreSafeReader dr = connection.ExecuteReader("exec xp_availablemedia 2"))
				{
					while (dr.Read())
						list.Add(dr.GetString("name").TrimEnd());
				}
			}
			finally
			{
				connection.Disconnect();
			}
			list.Sort();
			return list.ToArray();
		}

		/// <summary>
		/// xp_dirtree is called with depth 1 and with files included. A row with file = 0 is a
		/// directory, and the list is sorted by FileSystem's own ordering.
		/// </summary>
		public FileSystem[] FileSystemField(string fullPath)
		{
			var list = new List<FileSystem>();
			connection.Connect();
			try
			{
				using (CoreSafeReader dr = connection.ExecuteReader(string.Format("EXECUTE master.dbo.xp_dirtree N{0}, 1, 1", ScriptConsts.SingleQuotedStr(fullPath))))
				{
					while (dr.Read())
						list.Add(new FileSystem(dr.GetString("subdirectory").TrimEnd(), dr.GetInt32("file") == 0 ? FileType.Dir : FileType.File));
				}
			}
			finally
			{
				connection.Disconnect();
			}
			list.Sort();
			return list.ToArray();
		}

		public bool FileSystemHelper(string fullPath, FileOperation mode)
		{
			return FileSystemHelper(fullPath, string.Empty, mode);
		}

		/// <summary>
		/// Strips double quotes and doubles single quotes so the paths sit inside the quoted
		/// xp_cmdshell string and its double-quoted shell arguments. Any non-empty output line is
		/// thrown as an error message; no output means success. A mode other than MkDir, RmDir or
		/// Rename runs nothing and returns false.
		/// </summary>
		public bool FileSystemHelper(string fullPath, string newName, FileOperation mode)
		{
			bool retVal = false;

			fullPath = fullPath.Replace("\"", string.Empty).Replace("'", "''");
			newName = newName.Replace("\"", string.Empty).Replace("'", "''");
			var q = string.Empty;

			switch (mode)
			{
				case FileOperation.MkDir:
					q = string.Format("exec xp_cmdshell 'mkdir \"{0}\"'", fullPath);
					break;

				case FileOperation.RmDir:
					q = string.Format("exec xp_cmdshell 'rmdir \"{0}\"'", fullPath);
					break;

				case FileOperation.Rename:
					q = string.Format("exec xp_cmdshell 'rename \"{0}\" \"{1}\"'", fullPath, newName);
					break;
			}

			if (!string.IsNullOrEmpty(q))
			{
				connection.Connect();
				try
				{
					using (CoreSafeReader dr = connection.ExecuteReader(q))
					{
						while (dr.Read())
						{
							var resultQuery = dr.GetString(0).Trim();
							if (!string.IsNullOrEmpty(resultQuery))
							{
								throw new Exception(resultQuery);
							}
						}
						retVal = true;
					}
				}
				finally
				{
					connection.Disconnect();
				}
			}

			return retVal;
		}

		public IList BackupField(string server)
		{
			var q = string.Format(@"
declare @proc nvarchar(1024)
set @proc = 'master.dbo.xp_regread'
if @@microsoftversion / 0x1000000 > 7
set @proc = 'master.dbo.xp_instance_regread'

create table #dirs(item nvarchar(1024), value varchar(1024), data nvarchar(1024))
insert into #dirs
exec @proc
    @rootkey='HKEY_LOCAL_MACHINE', 
    @key='{0}{1}', 
    @value_name='BackupDirectories'

select * from #dirs
drop table #dirs
", BackupFieldRegKey, server.Replace(@"\", "$").Replace("'", "''"));

			connection.Connect();
			using (var dr = connection.ExecuteReader(Queries.Queries.BackupDirectory2k))
			{
				if (dr.Read())
				{
					connection.ServerInfo.DefaultBackupPath = dr.GetString(0);
				}
			}

			// The default path is always listed first. If the first query returned no row, the
			// DefaultBackupPath already held by ServerInfo is used.
			var r = new List<string> { connection.ServerInfo.DefaultBackupPath };
			try
			{
				using (CoreSafeReader dr = connection.ExecuteReader(q))
				{
					while (dr.Read())
						r.Add(dr.GetString("value").TrimEnd());
				}
			}
			finally
			{
				connection.Disconnect();
			}

			return r.ToArray();
		}

		public bool BackupFieldHelper(string server, string fullPath, FileOperation mode)
		{
			return BackupFieldHelper(server, fullPath, string.Empty, mode);
		}

		/// <summary>
		/// MkDir appends the quoted path to the BackupDirectories multi-string. RmDir and Rename
		/// run the larger batch instead. It reads all values into #dirs and deletes the registry
		/// value. It then drops the entry equal to the old path ignoring case, adds the new name
		/// when non-empty, and re-adds the remaining non-empty values one by one in sorted order.
		/// RmDir passes an empty new name, so it only removes. The method returns true for every
		/// mode, and execution failures propagate as exceptions.
		/// </summary>
		public bool BackupFieldHelper(string server, string fullPath, string newName, FileOperation mode)
		{
			var addQ = @"
declare @procAdd nvarchar(1024)
set @procAdd = 'master.dbo.xp_regaddmultistring'
if @@microsoftversion / 0x1000000 > 7
set @procAdd = 'master.dbo.xp_instance_regaddmultistring'
exec @procAdd
    @rootkey='HKEY_LOCAL_MACHINE', 
    @key='{0}{1}', 
    @value_name='BackupDirectories', 
    @value_data = N{2}
";

			var q = @"
declare 
  @rmValue nvarchar(1024), 
  @addValue nvarchar(1024),
  @procAdd nvarchar(1024), 
  @procDel nvarchar(1024), 
  @procRead nvarchar(1024),
  @i int, @x int
set @rmValue = {0}
set @addValue = {1}
set @procAdd = 'master.dbo.xp_regaddmultistring'
set @procDel = 'master.dbo.xp_regdeletevalue'
set @procRead = 'master.dbo.xp_regread'
if @@microsoftversion / 0x1000000 > 7
begin
  set @procAdd = 'master.dbo.xp_instance_regaddmultistring'
  set @procDel = 'master.dbo.xp_instance_regdeletevalue'
  set @procRead = 'master.dbo.xp_instance_regread'
end
create table #dirs(item nvarchar(1024), value varchar(1024), data nvarchar(1024))

insert into #dirs
exec @procRead
    @rootkey='HKEY_LOCAL_MACHINE', 
    @key='{2}{3}', 
    @value_name='BackupDirectories'

exec @procDel
    @rootkey='HKEY_LOCAL_MACHINE', 
    @key='{2}{3}', 
    @value_name='BackupDirectories'

delete from #dirs where lower(value) = lower(@rmValue)
if @addValue <> ''
  insert into #dirs (value) values (@addValue)
create table #ins(id int identity, value nvarchar(1024))
insert into #ins (value) select value from #dirs order by value

set @i = 1
select @x = max(id) from #ins
while @i <= @x
begin
  select @addValue = value from #ins where id = @i
  if isnull(@addValue, '') <> ''
    exec @procAdd
      @rootkey='HKEY_LOCAL_MACHINE', 
      @key='{2}{3}', 
      @value_name='BackupDirectories', 
      @value_data = @addValue
  
  set @i = @i + 1
end

drop table #ins
drop table #dirs
";

			// Backslashes become $ and single quotes are doubled, as in BackupField, so the server
			// name builds the registry key inside a quoted literal.
			server = server.Replace('\\', '$').Replace("'", "''");
			fullPath = ScriptConsts.SingleQuotedStr(fullPath);
			newName = ScriptConsts.SingleQuotedStr(newName);

			var query = string.Empty;
			switch (mode)
			{
				case FileOperation.MkDir:
					query = string.Format(addQ, BackupFieldRegKey, server, fullPath);
					break;
				case FileOperation.RmDir:
					query = string.Format(q, fullPath, ScriptConsts.SingleQuotedStr(string.Empty), BackupFieldRegKey, server);
					break;
				case FileOperation.Rename:
					query = string.Format(q, fullPath, newName, BackupFieldRegKey, server);
					break;
			}
			
			if(!string.IsNullOrEmpty(query))
			{
		 		connection.Connect();
				try
				{
					connection.ExecuteNonQuery(query);
				}
				finally
				{
					connection.Disconnect();
				}
			}
			return true;
		}
		#endregion

		#region Fill method's
		/// <summary>
		/// Copies one reader row into o. For each cached property that has a setter and a
		/// DataFieldAttribute, the attribute's column is read and applied through
		/// XmlPropertySetter. A failure to set one property is logged with its column name, and the
		/// remaining properties are still filled.
		/// </summary>
		private static void Fill(CoreSafeReader dr, IEnumerable<DynamicProp> dataFields, object o)
		{
			var propertySetter = XmlPropertySetter.Instance;
			foreach (DynamicProp property in dataFields)
				if (property.Core.Set != null)
				{
					var attrData = property.Attribute as DataFieldAttribute;
					if (attrData != null)
					{
						var v = dr.GetValue(attrData.Field);
						try
						{
							propertySetter.Get(o, property.Core, v);
						}
						catch(Exception e)
						{
							LogManager.Log.Error("Fill error. Key: " + attrData.Field, e);
						}
					}
				}
		}
		#endregion

		#region
		/// <summary>
		/// Chooses the SQL attached to type T according to the connected server's version.
		/// </summary>
		private string GetQuery<T>()
		{
			return ReflectionUtils.ReadQuery(typeof(T), connection.ServerInfo.Version);
		}

		/// <summary>
		/// Fills an existing object from the first row only. An empty query does nothing, and a
		/// query with no rows leaves the object untouched.
		/// </summary>
		public void Execute<T>(T result, string query)
		{
			if (string.IsNullOrEmpty(query))
			{
				return;
			}
			connection.Connect();
			try
			{
				using (CoreSafeReader dr = connection.ExecuteReader(query))
				{
					var fields = ProxyLibrary.GetPropertyCache<DataFieldAttribute>(typeof(T));
					if (dr.Read())
					{
						Fill(dr, fields, result);
					}
				}
			}
			finally
			{
				connection.Disconnect();
			}
		}

		/// <summary>
		/// Creates T with ReflectionUtils.MakeNew before filling it, so a query with no rows
		/// returns that fresh instance.
		/// </summary>
		public T Execute<T>(string query)
		{
			T o = ReflectionUtils.MakeNew<T>();
			Execute(o, query);
			return o;
		}

		public T Execute<T>()
		{
			return Execute<T>(GetQuery<T>());
		}

		public void Execute<T>(T result)
		{
			Execute(result, GetQuery<T>());
		}

		/// <summary>
		/// Appends one new T per row to list without clearing it first.
		/// </summary>
		public void ExecuteList<T>(IList<T> list, string query)
		{
			connection.Connect();
			try
			{
				using (CoreSafeReader dr = connection.ExecuteReader(query))
				{
					var fields = ProxyLibrary.GetPropertyCache<DataFieldAttribute>(typeof(T));
					while (dr.Read())
					{
						T o = ReflectionUtils.MakeNew<T>();
						Fill(dr, fields, o);
						list.Add(o);
					}
				}
			}
			finally
			{
				connection.Disconnect();
			}
		}

		public IList<T> ExecuteList<T>(string query)
		{
			var list = new List<T>();
			ExecuteList(list, query);
			return list;
		}

		/// <summary>
		/// The partam values are formatted into T's query with ScriptConsts.Format before it runs.
		/// </summary>
		public IList<T> ExecuteList<T>(params object[] partam)
		{
			var list = new List<T>();
			var query = ScriptConsts.Format(GetQuery<T>(), partam);
			ExecuteList(list, query);
			return list;
		}

		/// <summary>
		/// Clears result first, so it holds only this query's rows.
		/// </summary>
		public void ExecuteList<T>(IList<T> result, params object[] partam)
		{
			result.Clear();
			var query = ScriptConsts.Format(GetQuery<T>(), partam);
			ExecuteList(result, query);
		}

		/// <summary>
		/// A null or empty database name skips the query and returns an empty bound list. Otherwise
		/// each row's name and value become one entry.
		/// </summary>
		public IList GetUser(string databaseName)
		{
			var result = new NamedKeyValueList();

			if(!string.IsNullOrEmpty(databaseName))
			{
				connection.Connect();
				try
				{
					using(var dr = connection.ExecuteReader(string.Format(Queries.Queries.GetUser, databaseName)))
					{
						while(dr.Read())
						{
                            result.Add(dr.GetString("name"), dr.GetString("value"));   
						}
					}
				}
				finally
				{
					connection.Disconnect();
				}
			}

			return result.ToBindingList();
		}

        /// <summary>
        /// On servers whose major version is above 8, Database Mail accounts and profile links load
        /// through ExecuteList with their type-bound queries; older servers start with empty lists.
        /// Each operator is then added as an account with ID -1 and linked to a profile named
        /// DefaultProfile with IDs of -1. The casts hold because the params ExecuteList overload
        /// returns a List&lt;T&gt;.
        /// </summary>
        public DbMailProfileAccountHelper FillDbMailProfile()
        {
            List<DbMailAccount> accounts;
            List<DbMailProfileAccount> accprof;
            if (connection.ServerMajorVersion > 8)
            {
                accounts = (List<DbMailAccount>)ExecuteList<DbMailAccount>();
                accprof = (List<DbMailProfileAccount>)ExecuteList<DbMailProfileAccount>();
            }
            else
            {
                accounts = new List<DbMailAccount>();
                accprof = new List<DbMailProfileAccount>();
            }

            foreach (Operator op in connection.GetOperators())
            {
                accounts.Add(new DbMailAccount
                    {
                        ID = -1,
                        Name = op.Name,
                        Email = op.EmailAddress
                    });
                accprof.Add(new DbMailProfileAccount
                            {
                                AccountID = -1,
                                AccountName = op.Name,
                                ProfileID = -1,
                                ProfileName = "DefaultProfile"
                            });
            }

            return new DbMailProfileAccountHelper(accprof, accounts);
        }
		#endregion
	}
}

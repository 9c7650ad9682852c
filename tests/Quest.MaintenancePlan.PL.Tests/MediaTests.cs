/*
 * Exercises the plan layer's server queries against the StandIn fixture: reading a backup media
 * set and its contents, listing the devices and tapes a backup task offers for each destination
 * type, creating a dump device, reading filegroups, and listing Agent operators and Database Mail
 * profiles with their accounts. Each test opens a server from the fixture in a using block and
 * reads the fixture's log to see the SQL that was sent.
 */
using System;
using System.Collections;
using System.Linq;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.MaintenancePlan;
using Quest.MaintenancePlan.PL.MaintenanceSubplan;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Xunit;

namespace Quest.MaintenancePlan.PL.Tests
{
    /// <summary>
    /// Classes in the "StandIn" collection run one at a time and never in parallel with each other,
    /// so their reads of the fixture's shared log do not interleave.
    /// </summary>
    [Collection("StandIn")]
    public class MediaTests
    {
        private readonly StandIn standIn;

        public MediaTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Creates a task of type T under a subplan and a plan that come from server, as a task in
        /// a saved plan would sit.
        /// </summary>
        private static T NewTask<T>(MaintenanceHead.CoreServer server) where T : CorePlanTask
        {
            var plan = (CoreMaintenancePlan)server.CreatePlan();
            var subplan = (CoreMaintenanceSubplan)plan.MakeNew();
            return (T)subplan.MakeNew(typeof(T));
        }

        [Fact]
        public void ReadsBackupMediaDevicesAndFilegroupsAndCreatesADevice()
        {
            using (var server = standIn.NewServer())
            {
                var connection = server.LocalServerConnection;
                // Reading a media set opens the connection only for the query; IsOpen is false
                // again afterwards.
                var media = connection.QueryHelper.GetMediaSet(new BackupDevice("sales", @"D:\Backup\sales_full.bak", LiteSpeedBackupDeviceType.File));
                Assert.False(media.IsLiteSpeedMediaSetSet);
                Assert.Equal("SalesMedia", media.Name);
                Assert.Equal(new DateTime(2024, 1, 5, 1, 30, 0), media.MediaDate);
                var full = media.BackupContentSet[0];
                Assert.Equal(new object[] { "Sales full", PlanBackupType.Complete, 1, 52428800L, DateTime.MinValue },
                    new object[] { full.Name, full.Type, full.Position, full.NativeSize, full.Expiration });
                Assert.Equal(PlanBackupType.Differential, media.BackupContentSet[1].Type);
                // A path containing an apostrophe has to reach the server with the quote doubled
                // inside the N'...' literal, which the log check below confirms.
                connection.QueryHelper.GetMediaSet(new BackupDevice("obrien", @"D:\Backup\O'Brien.bak", LiteSpeedBackupDeviceType.File));
                Assert.Contains(@"@filename = N'D:\Backup\O''Brien.bak'", standIn.Log());
                Assert.False(connection.IsOpen);

                var task = NewTask<BackupTask>(server);
                // The device list follows BackupPhisycalDestinationType: disk gives the two disk
                // devices, and tape gives the single tape, which BackupTapeList also holds.
                task.BackupPhisycalDestinationType = EnumBackupDeviceType.Disk;
                Assert.Equal(new[] { "MasterDisk", "SalesDisk" }, task.BackupDeviceList.Select(d => d.Name));
                Assert.Equal(LiteSpeedBackupDeviceType.File, task.BackupDeviceList[0].Type);
                task.BackupPhisycalDestinationType = EnumBackupDeviceType.Tape;
                Assert.Equal(@"\\.\Tape0", task.BackupDeviceList.Single().PhysicalLocation);
                Assert.Equal(@"\\.\Tape0", task.BackupTapeList.Single().Name);
                // The manual entry is set between BeginInit and EndInit, and after EndInit
                // DestinationBackupList holds a BackupDevice for SalesDisk with its physical
                // location from the server.
                task.BeginInit();
                task.DestinationManualList = new ArrayList { "0,SalesDisk" };
                task.EndInit();
                Assert.Equal(@"D:\Backup\SalesDisk.bak", ((BackupDevice)task.DestinationBackupList[0]).PhysicalLocation);

                var device = new ReadWriteBackupDevice(EnumBackupDeviceType.Disk) { ReadWriteName = "WeeklyDisk", ReadWritePhysicalLocation = @"D:\Backup\Weekly.bak" };
                // Without a Connection, CreateBackupDevice returns false rather than throwing;
                // once a connection is set it runs sp_addumpdevice and returns true.
                Assert.False(device.CreateBackupDevice());
                device.Connection = connection;
                Assert.True(device.CreateBackupDevice());
                Assert.Contains(@"exec master.dbo.sp_addumpdevice N'disk', N'WeeklyDisk', N'D:\Backup\Weekly.bak'", standIn.Log());

                var groups = connection.QueryHelper.GetFilegroups("Sales");
                Assert.Equal(new[] { "PRIMARY", "Archive" }, groups.Select(g => g.Name));
                Assert.Equal(new[] { "Sales_Archive1", "Sales_Archive2" }, groups[1].Files.Select(f => f.Name));
                Assert.False(connection.IsOpen);
            }
        }

        [Fact]
        public void ListsDbMailProfilesWithTheirAccountsAndTheOperators()
        {
            using (var server = standIn.NewServer())
            {
                var operators = server.LocalServerConnection.GetOperators();
                Assert.Equal(new[] { "DBA Team", "Night Shift" }, operators.Select(o => o.Name));
                Assert.Equal(new object[] { "1", "dba@standin.local", true }, new object[] { operators[0].ID, operators[0].EmailAddress, operators[0].Enabled });
                Assert.False(operators[1].Enabled);
                Assert.Equal(new[] { TimeSpan.FromHours(9), TimeSpan.FromHours(18) }, new[] { operators[0].WeekdayPagerStartTime, operators[0].SundayPagerEndTime });

                var task = NewTask<NotifyOperatorTask>(server);
                // With a profile chosen, OperatorList lists that profile's mail accounts; with the
                // profile set to empty, it lists the Agent operators' addresses, and the second
                // operator has none.
                Assert.Equal(new[] { "Maintenance", "Alerts", "DefaultProfile" }, task.ProfileList.Select(p => p.Name));
                task.Profile = "Maintenance";
                var accounts = task.OperatorList;
                Assert.Equal(new[] { "Maintenance mail", "Backup relay" }, accounts.Select(a => a.Name));
                Assert.Equal(new object[] { "maintenance@standin.local", "Plan reports", true, false },
                    new object[] { accounts[0].Email, accounts[0].Description, accounts[0].Enabled, accounts[1].Enabled });
                task.Profile = string.Empty;
                Assert.Equal(new[] { "dba@standin.local", string.Empty }, task.OperatorList.Select(a => a.Email));
            }
        }
    }
}

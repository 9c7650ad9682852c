/*
 * Checks what CoreServer reports about the server it connects to through the shared StandIn
 * fixture: version, user, case handling, and backup engine settings. It also checks the list of
 * maintenance plans, refreshing single plans, and building a plan name that is not yet taken. Each
 * test opens its own server and disposes it.
 */
using System.Linq;
using Quest.MaintenancePlan.Interfaces;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.MaintenancePlan.PL.Utils.Objects;
using Xunit;

namespace Quest.MaintenancePlan.PL.Tests
{
    [Collection("StandIn")]
    public class ServerTests
    {
        private readonly StandIn standIn;

        public ServerTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void DescribesTheServerAndItsBackupEngine()
        {
            using (var server = standIn.NewServer())
            {
                Assert.Equal("10.50.1600.1", server.ServerVersion);
                Assert.Equal(10, server.ServerMajorVersion);
                Assert.Equal("planner", server.UserName);
                Assert.True(server.IgnoreCase);

                var info = server.LocalServerConnection.ServerInfo;
                Assert.True(info.SissInstalled);
                Assert.True(info.LiteSpeedDescription.Supported);
                Assert.Equal(new System.Version(7, 5, 0, 0), info.LiteSpeedDescription.EngineVersion);
                Assert.Equal(LiteSpeedLicense.None, info.LiteSpeedDescription.License);
                Assert.Equal(2, info.LiteSpeedDefaults.BackupThreads);
                Assert.Equal(@"D:\Backup\", info.LiteSpeedDefaults.FileName);
            }
        }

        [Fact]
        public void ListsThePlansAndFindsAFreePlanName()
        {
            using (var server = standIn.NewServer())
            {
                var plans = server.MaintenancePlans;
                // Only the first two plans are checked because the shared fixture keeps plans
                // saved by other tests.
                Assert.Equal(new[] { "Maintenance Plan 1", "Nightly Backups" }, plans.Take(2).Select(p => p.Name)); // then the plans saved by other tests
                var legacy = plans[0];
                Assert.True(legacy.Legacy);
                Assert.Equal(RunResult.Unknown, legacy.LastRunResult);
                var nightly = plans[1];
                Assert.False(nightly.Legacy);
                Assert.Equal("sa", nightly.Owner);
                Assert.Equal(new System.DateTime(2024, 1, 5, 1, 30, 0), nightly.LastRunDate);
                Assert.Equal(RunResult.Succeeded, nightly.LastRunResult);

                // Refresh returns a plan with the same ID for the non-legacy plan and null for the
                // legacy one.
                var refreshed = ((IMPServer)server).Refresh(nightly);
                Assert.Equal(nightly.ID, refreshed.ID);
                Assert.Null(((IMPServer)server).Refresh(legacy));

                string[] names;
                // With no base name, the default numbering skips "Maintenance Plan 1", which is
                // taken. The names returned are lowercased, in line with IgnoreCase.
                Assert.Equal("Maintenance Plan 2", server.GetUniqPlanName(null, out names));
                Assert.Contains("nightly backups", names);
                // A taken base name gets the suffix " 1".
                Assert.Equal("Nightly Backups 1", server.GetUniqPlanName("Nightly Backups", out names));
            }
        }
    }
}

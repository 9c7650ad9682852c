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
    }
}

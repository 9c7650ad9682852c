using System;
using System.IO;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Xunit;

namespace Quest.MaintenancePlan.PL.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) in this process on a free port with its
    /// shipped data file, and points the registry stand-in at a file of its own.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly Stubs.SqlServerStandIn Server;
        public readonly string LogPath = Path.Combine(Path.GetTempPath(), "sqlserver-standin-tests.log");

        public StandIn()
        {
            Environment.SetEnvironmentVariable("MAINTENANCEPLAN_REGISTRY", Path.Combine(Path.GetTempPath(), "maintenanceplan-tests-registry"));
            File.Delete(LogPath);
            Server = new Stubs.SqlServerStandIn(Path.Combine(Root, "stubs", "SqlServer", "server.xml"), LogPath);
            Server.Start(0);
        }

        public string DataSource { get { return "127.0.0.1," + Server.Port; } }

        public CoreServer NewServer()
        {
            return new CoreServer(DataSource, false, "planner", "secret");
        }

        /// <summary>What the library has sent to the stand-in so far.</summary>
        public string Log()
        {
            using (var stream = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        public void Dispose()
        {
            Server.Dispose();
        }

        private static string FindRoot()
        {
            var dir = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "MaintenancePlan.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}

/*
 * Exercises the three browser helpers and the server and domain lookups. SQLBrowserHelper walks a
 * server's drives and backup directories over a connection from the shared StandIn fixture.
 * FileSystemBrowserHelper works on a temporary folder tree. NetBrowserHelper and ServerInfo are
 * run after the second test points two environment variables at a share file and a domain. Each
 * test checks node texts, paths and types, then creates, renames and deletes folders; for the
 * server side it also checks the SQL text the fixture logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Quest.MaintenancePlan.PL.MaintenanceHead;
using Quest.MaintenancePlan.PL.Utils.Browser;
using Xunit;

namespace Quest.MaintenancePlan.PL.Tests
{
    /// <summary>
    /// The xUnit collection makes these tests share one injected StandIn instance and keeps them
    /// from running in parallel with other tests of that collection.
    /// </summary>
    [Collection("StandIn")]
    public class BrowserTests
    {
        private readonly StandIn standIn;

        /// <summary>
        /// xUnit passes the collection's shared fixture here, so every test in the collection sees
        /// the same instance and its log.
        /// </summary>
        public BrowserTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void BrowsesTheServersFoldersAndBackupDirectoriesAndMakesRenamesAndRemovesAFolder()
        {
            // Each test takes its own server from the fixture; the using block disposes it even
            // when an assertion fails.
            using (var server = standIn.NewServer())
            {
                // With this mask, the listing checked below holds folders and .bak files only.
                var browser = new SQLBrowserHelper(server.LocalServerConnection) { Mask = "*.bak| |" };
                // Root texts put the server's data source in brackets before each drive share, for
                // example "[" + DataSource + "]C$".
                var prefix = "[" + standIn.DataSource + "]";
                Assert.Equal(new[] { prefix + "C$", prefix + "D$" }, browser.GetRoots().Select(n => n.Text));

                // Child paths are relative to the folder asked for, and a trailing backslash marks
                // a folder; the expected order puts folders before files, each group alphabetical.
                var children = browser.GetChildNodes(@"D:\Backup\");
                Assert.Equal(new[] { @"Daily\", @"Logs\", "master_full.bak", "sales_full.bak" }, children.Select(n => n.Path));
                Assert.Equal(BrowserNodeType.Folder, children[0].Type);
                Assert.Equal(BrowserNodeType.File, children[3].Type);

                // The backup helper lists the server's backup directories under a single root,
                // whose children are asked for with an empty path.
                var backup = browser.BackupHelper;
                Assert.Equal("Backup directories", backup.GetRoots().Single().Text);
                Assert.Equal(new[] { @"C:\Program Files\Microsoft SQL Server\MSSQL10_50.MSSQLSERVER\MSSQL\Backup", @"D:\Backup", @"D:\Backup\Logs" },
                    backup.GetChildNodes(string.Empty).Select(n => n.Text));
                // A directory created under that root is sent to the server as the @value_data
                // parameter, as the logged SQL shows.
                Assert.Equal("Archive", backup.Create(string.Empty, "Archive").Text);
                Assert.Contains("@value_data = N'Archive'", standIn.Log());

                // Create returns a node whose Path is the new folder's name relative to its
                // parent, with a trailing backslash.
                Assert.Equal(@"Weekly\", browser.Create(@"D:\Backup\Weekly", "Weekly").Path);
                Assert.Equal("Monthly", browser.Rename(@"D:\Backup\Weekly", "Monthly").Text);
                // Delete returns true for the empty folder just renamed, but a non-empty folder
                // raises a plain Exception carrying the server's message.
                Assert.True(browser.Delete(@"D:\Backup\Monthly"));
                Assert.Equal("The directory is not empty.", Assert.Throws<Exception>(() => browser.Delete(@"D:\Backup\Daily")).Message);
                // The rename runs through xp_cmdshell; the C# literal escapes its backslashes, so
                // the logged text has single ones.
                Assert.Contains("exec xp_cmdshell 'rename \"D:\\Backup\\Weekly\" \"Monthly\"'", standIn.Log());
            }
        }

        [Fact]
        public void BrowsesTheLocalFileSystemAndTheNetworksComputersAndShares()
        {
            // A unique folder under the temp path keeps runs apart, and the finally block deletes
            // it with everything in it.
            var root = Path.Combine(Path.GetTempPath(), "browser-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Old"));
            File.WriteAllText(Path.Combine(root, "sales.bak"), string.Empty);
            File.WriteAllText(Path.Combine(root, "notes.txt"), string.Empty);
            // Both variables are saved so the finally block can restore them, including null when
            // they were unset.
            var shares = Environment.GetEnvironmentVariable("MAINTENANCEPLAN_SHARES");
            var domain = Environment.GetEnvironmentVariable("MAINTENANCEPLAN_DOMAIN");
            try
            {
                // This mask lists two patterns, so both .bak and .txt files appear in the listing
                // checked below.
                var files = new FileSystemBrowserHelper { Mask = "*.bak|*.txt" };
                Assert.Equal("Computer", files.GetRoots().Single().Text);
                // Which drives exist depends on the machine, so only the presence of a Media node
                // is checked.
                Assert.Contains(files.GetChildNodes(string.Empty), n => n.Type == BrowserNodeType.Media);
                Assert.Equal(@"New\", files.Create(Path.Combine(root, "New"), "New").Path);
                Assert.Equal("Backups", files.Rename(Path.Combine(root, "Old") + Path.DirectorySeparatorChar, "Backups").Text);
                Assert.True(files.Delete(Path.Combine(root, "New")));
                // The file system gives no fixed order, so paths are sorted ordinally before
                // comparing.
                Assert.Equal(new[] { @"Backups\", "notes.txt", "sales.bak" }, files.GetChildNodes(root).Select(n => n.Path).OrderBy(p => p, StringComparer.Ordinal));

                // One share per line, as a name with an optional tab and description; the expected
                // children show that names ending in $ and lines starting with # are left out.
                File.WriteAllText(Path.Combine(root, "shares"), "Backups\tNightly backups\nIPC$\tRemote IPC\nADMIN$\n# a comment\nReports\n");
                Environment.SetEnvironmentVariable("MAINTENANCEPLAN_SHARES", Path.Combine(root, "shares"));
                Environment.SetEnvironmentVariable("MAINTENANCEPLAN_DOMAIN", "corp.example.com");
                // The expected computer name is the host name up to its first dot.
                var host = Dns.GetHostName().Split('.')[0];
                var net = new NetBrowserHelper();
                Assert.True(net.IsNetwork);
                var computer = net.GetRoots().Single();
                Assert.Equal(host, computer.Text);
                Assert.Equal(new[] { @"Backups\", @"Reports\" }, net.GetChildNodes(computer.Path).Select(n => n.Path));
                // Network nodes cannot be created, so Create throws NotSupportedException.
                Assert.Throws<NotSupportedException>(() => net.Create(computer.Path, "New"));

                // The default search finds only this host, and a search in the domain "OTHER"
                // finds none.
                Assert.Equal(host, ServerInfo.FindServers().Cast<ServerInfo>().Single().Name);
                Assert.Empty(ServerInfo.FindServers(ServerInfo.ServerType.ALL, "OTHER"));
                // The expected domain list is the first label of the configured domain, in upper
                // case.
                Assert.Equal(new[] { "CORP" }, ServerInfo.FindDomains(ServerInfo.DomainType.DS_DOMAIN_ALL));
            }
            finally
            {
                // Restoring here keeps the share file and domain from leaking into other tests of
                // the process.
                Environment.SetEnvironmentVariable("MAINTENANCEPLAN_SHARES", shares);
                Environment.SetEnvironmentVariable("MAINTENANCEPLAN_DOMAIN", domain);
                Directory.Delete(root, true);
            }
        }
    }
}

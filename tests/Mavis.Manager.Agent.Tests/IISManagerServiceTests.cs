/*
 * Tests IISManagerService.Update on temporary directories. A valid zip is extracted over the site,
 * replacing existing files and creating subfolders, and no app_offline.htm is left afterwards. An
 * unreadable package raises an exception and leaves that marker in place.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Mavis.Manager.Agent.Services;
using Xunit;

namespace Mavis.Manager.Agent.Tests
{
    public class IISManagerServiceTests
    {
        [Fact]
        public async Task UpdateExtractsThePackageOverTheSiteAndBringsItBackOnline()
        {
            var site = Directory.CreateTempSubdirectory().FullName;
            // An existing web.config with different content checks that extraction overwrites
            // files rather than skipping them.
            File.WriteAllText(Path.Combine(site, "web.config"), "old");
            var package = Path.Combine(Directory.CreateTempSubdirectory().FullName, "package.zip");
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("web.config").Open()))
                {
                    writer.Write("new");
                }
                using (var writer = new StreamWriter(zip.CreateEntry("wwwroot/index.html").Open()))
                {
                    writer.Write("page");
                }
            }

            Assert.True(await new IISManagerService().Update(site, package));

            Assert.Equal("new", File.ReadAllText(Path.Combine(site, "web.config")));
            Assert.Equal("page", File.ReadAllText(Path.Combine(site, "wwwroot", "index.html")));
            // The app_offline.htm file takes an IIS site offline, so its absence means the site is
            // back online.
            Assert.False(File.Exists(Path.Combine(site, "app_offline.htm")));
            await Assert.ThrowsAsync<ArgumentException>(() => new IISManagerService().Update(null, package));
        }

        [Fact]
        public async Task ABrokenPackageFailsAndLeavesTheSiteOffline()
        {
            var site = Directory.CreateTempSubdirectory().FullName;
            var package = Path.Combine(site, "broken.zip");
            File.WriteAllText(package, "not a zip");

            // Assert.ThrowsAsync matches the exact type, so Update must throw a plain Exception
            // here and not a derived one.
            await Assert.ThrowsAsync<Exception>(() => new IISManagerService().Update(site, package));

            Assert.True(File.Exists(Path.Combine(site, "app_offline.htm")));
        }
    }
}

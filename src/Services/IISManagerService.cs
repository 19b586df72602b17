/*
 * Updates a site folder in place from a zip archive. It first writes an app_offline.htm page into
 * the folder and waits five seconds. It then extracts the archive over the existing files and
 * finally deletes the offline page. Extraction is retried up to five times, five seconds apart,
 * when it fails with an I/O or access error, and any other exception ends the retries at once.
 * Update returns false only when the offline page cannot be removed. An install failure comes out
 * as an exception, and in that case the offline page stays in the folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace Mavis.Manager.Agent.Services
{
    public class IISManagerService
        : IIISManagerService
    {
        public async Task<bool> Update(string sitePath, string updateFile)
        {
            if (sitePath == null)
            {
                throw new ArgumentException(nameof(sitePath));
            }

            if(updateFile == null)
            {
                throw new ArgumentException(nameof(updateFile));
            }

            // SiteOffline returns true or throws, so an error while writing the offline page
            // reaches the caller as an exception rather than as false.
            if(!await SiteOffline(sitePath))
            {
                return false;
            }

            if(!await InstallWithRetry(sitePath, updateFile))
            {
                return false;
            }

            return SiteOnline(sitePath);
        }

        private async Task<bool> SiteOffline(string sitePath)
        {
            WriteAppOfflineFile(sitePath);
            // While app_offline.htm is present, the ASP.NET Core Module under IIS stops the app.
            // The pause gives the app time to stop and release its files before extraction starts.
            await Task.Delay(5000);
            return true;
        }

        private void WriteAppOfflineFile(string sitePath)
        {
            using (FileStream fs = new FileStream(Path.Combine(sitePath, "app_offline.htm"),
                                                        FileMode.OpenOrCreate,
                                                        FileAccess.Write))
            using (StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8))
            {
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>Service offline</title>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");
                sw.WriteLine("<p>This service is temporary offline for maintainability</p>");
                sw.WriteLine("<body>");
                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                sw.Close();
            }
        }

        /// <summary>
        /// Each caught I/O or access failure is followed by a five-second delay. Five such failures
        /// in a row mean five attempts and about 25 seconds of delay, and then the method throws
        /// with the last error as the inner exception.
        /// </summary>
        private async Task<bool> InstallWithRetry(string sitePath, string zipFile)
        {
            Exception ex = null;
            bool result = false;
            int count = 0;

            while (count < 5 && result == false)
            {
                try
                {
                    result = Install(sitePath, zipFile);
                }
                catch (Exception e)
                {
                    ex = e;

                    // Locked or access-denied files are treated as transient, for example while
                    // the stopping process still holds them open.
                    if(e is IOException || e is UnauthorizedAccessException)
                    {
                        await Task.Delay(5000);
                        count += 1;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            if(result)
            {
                return true;
            }

            // Reached only after a caught exception, so ex is never null here.
            throw new Exception($"Fout tijdens bijwerken '{sitePath}' niet alle bestanden konden worden bijgewerkt.", ex);
        }

        private bool Install(string sitePath, string zipFile)
        {
            using (FileStream fs = new FileStream(zipFile, FileMode.Open, FileAccess.Read))
            using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Read))
            {
                // Passing true overwrites existing files, so a retry after a partial extraction
                // simply writes them again. Files that are not in the archive are left untouched.
                archive.ExtractToDirectory(sitePath, true);
            }

            return true;
        }

        private bool SiteOnline(string sitePath)
        {
            return RemoveAppOfflineFile(sitePath);
        }

        /// <summary>
        /// Returns true when the page is already gone, and false only when the delete throws.
        /// </summary>
        private bool RemoveAppOfflineFile(string sitePath)
        {
            var path = Path.Combine(sitePath, "app_offline.htm");
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }
    }
}

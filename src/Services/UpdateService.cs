/*
 * Downloads a component's update archive over HTTP into a uniquely named zip file under
 * DataPath/downloads and returns that file's path. The URL is built from the channel, the version
 * and a platform-specific file name, and that name can only be built on Windows. Every failure is
 * logged and reported as a null return instead of an exception. This covers a non-success status,
 * an unsupported component or platform, and a network or file error.
 */
using System;
using System.IO;
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Mavis.Manager.Agent.Models;

namespace Mavis.Manager.Agent.Services
{
    public class UpdateService : IUpdateService
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<UpdateService> _logger;

        public UpdateService(IConfiguration configuration, ILogger<UpdateService> logger)
        {
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// URL building and target-file creation happen inside the try, so their exceptions also
        /// end up as a logged error and null.
        /// </summary>
        public async Task<string> Download(ComponentType type, string channel, string version)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(GetDownloadUrl(type, channel, version));
                    using (response)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var target = GetTargetFile();
                            using (FileStream stream = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await response.Content.CopyToAsync(stream);
                                stream.Close();
                                return target;
                            }
                        }
                        else
                        {
                            // No file is created for a failed status, because GetTargetFile is
                            // only called on success.
                            _logger.LogError($"Download failed: {response.StatusCode}");
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Can't download file.");
            }

            return null;
        }

        private string GetDownloadUrl(ComponentType type, string channel, string version)
        {
            var file = GetComponentFileName(type);
            // Example: channel "Beta", version "1.2" and ComponentType.API on Windows give a URL
            // ending in MavisBeta/1.2/API-win.zip.
            return $"https://updates.vendor.example/AutoUpdate/Mavis{channel}/{version}/{file}.zip";
        }

        private string GetComponentFileName(ComponentType type)
        {
            var name = GetComponentName(type);

            // On any other platform the exception below is caught in Download, which then returns
            // null.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return $"{name}-win";
            }  

            throw new Exception("Invalid target platoform.");
        }

        private string GetComponentName(ComponentType type)
        {
            switch (type)
            {
                case ComponentType.API:
                    return "API";
                case ComponentType.WmsApi:
                    return "WmsApi";
                case ComponentType.WmsApp:
                    return "WmsApp";
                case ComponentType.EdiAPI:
                    return "EdiAPI";
                default:
                    throw new Exception("Invalid component type");
            }
        }

        private string GetTargetFile()
        {
            var dataPath = _configuration["DataPath"];
            var path = Path.Combine(dataPath, "downloads");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // Format "N" gives 32 hex digits without dashes, so each download gets its own file
            // and never overwrites an earlier one.
            return Path.Combine(path, Guid.NewGuid().ToString("N") + ".zip");
        }
    }
}

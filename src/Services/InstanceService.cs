/*
 * Answers questions about named instances by reading instances.json from the configured DataPath
 * on every call, deserializing it with Newtonsoft.Json and matching names case-insensitively.
 * Exists and GetIISComponents both go through GetInstance, which turns any read or parse failure
 * into a logged error and a null result. GetIISComponents flattens one instance into
 * type/directory pairs in a fixed order: API, WmsApi, WmsApp, then EdiAPI. Within each section,
 * the single Directory comes before the entries of its Directories list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Mavis.Manager.Agent.Models;

namespace Mavis.Manager.Agent.Services
{
    public class InstanceService : IInstanceService
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<InstanceService> _logger;

        public InstanceService(IConfiguration configuration, ILogger<InstanceService> logger)
        {
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// A missing file, malformed JSON and an unknown name all give false rather than an
        /// exception, because GetInstance returns null in each of those cases.
        /// </summary>
        public bool Exists(string instance)
        {
            if(instance == null)
            {
                throw new ArgumentException(nameof(instance));
            }

            return GetInstance(instance) != null;
        }

        public IEnumerable<IISComponent> GetIISComponents(string instance)
        {
            if (instance == null)
            {
                throw new ArgumentException(nameof(instance));
            }

            var instanceConfig = GetInstance(instance);
            // Null here also covers an unreadable or malformed instances.json, so callers get the
            // same ArgumentException for a bad file as for an unknown name.
            if(instanceConfig == null)
            {
                throw new ArgumentException(nameof(instance));
            }

            // Example: API with Directory "a" and Directories ["b"], plus EdiAPI with Directory
            // "c", gives (API, a), (API, b), (EdiAPI, c). Null sections or properties are skipped,
            // so the list can be empty.
            var result = new List<IISComponent>();
            if(instanceConfig.API != null)
            {
                if(instanceConfig.API.Directory != null)
                {
                    result.Add(new IISComponent
                    {
                        Type = ComponentType.API,
                        Directory = instanceConfig.API.Directory
                    });
                }

                if (instanceConfig.API.Directories != null)
                {
                    // Entries are copied as they stand, so duplicates, null entries or a repeat of
                    // Directory all appear in the result.
                    foreach (var directory in instanceConfig.API.Directories)
                    {
                        result.Add(new IISComponent
                        {
                            Type = ComponentType.API,
                            Directory = directory
                        });
                    }
                }
            }

            if (instanceConfig.WmsApi != null)
            {
                if (instanceConfig.WmsApi.Directory != null)
                {
                    result.Add(new IISComponent
                    {
                        Type = ComponentType.WmsApi,
                        Directory = instanceConfig.WmsApi.Directory
                    });
                }

                if (instanceConfig.WmsApi.Directories != null)
                {
                    foreach (var directory in instanceConfig.WmsApi.Directories)
                    {
                        result.Add(new IISComponent
                        {
                            Type = ComponentType.WmsApi,
                            Directory = directory
                        });
                    }
                }
            }

            if (instanceConfig.WmsApp != null)
            {
                if (instanceConfig.WmsApp.Directory != null)
                {
                    result.Add(new IISComponent
                    {
                        Type = ComponentType.WmsApp,
                        Directory = instanceConfig.WmsApp.Directory
                    });
                }

                if (instanceConfig.WmsApp.Directories != null)
                {
                    foreach (var directory in instanceConfig.WmsApp.Directories)
                    {
                        result.Add(new IISComponent
                        {
                            Type = ComponentType.WmsApp,
                            Directory = directory
                        });
                    }
                }
            }

            if(instanceConfig.EdiAPI != null)
            {
                if (instanceConfig.EdiAPI.Directory != null)
                {
                    result.Add(new IISComponent
                    {
                        Type = ComponentType.EdiAPI,
                        Directory = instanceConfig.EdiAPI.Directory
                    });
                }

                if (instanceConfig.EdiAPI.Directories != null)
                {
                    foreach (var directory in instanceConfig.EdiAPI.Directories)
                    {
                        result.Add(new IISComponent
                        {
                            Type = ComponentType.EdiAPI,
                            Directory = directory
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The file is read again on every call, so edits to instances.json take effect without a
        /// restart.
        /// </summary>
        private Instance GetInstance(string name)
        {
            try
            {
                // If DataPath is not configured, Path.Combine throws on the null path, and the
                // catch below turns that into a logged error and null.
                var dataPath = _configuration["DataPath"];
                var json = File.ReadAllText(Path.Combine(dataPath, "instances.json"));
                // JSON consisting of just null deserializes to a null list, and the resulting
                // exception in the loop is caught below.
                var instances = JsonConvert.DeserializeObject<List<Instance>>(json);

                foreach (var instance in instances)
                {
                    // The first entry whose name matches ignoring case is returned, and later
                    // entries with the same name are never reached.
                    if (string.Equals(instance.Name, name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return instance;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during parsing of \"instances.json\"");
                return null;
            }
        }
    }
}

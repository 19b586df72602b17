/*
 * End-to-end tests that start the real web host on a free local port and point it at a temporary
 * instances file through the DataPath environment variable. They then check the status codes and
 * bodies of the documentation, components and update endpoints. Each request builds, starts and
 * stops its own host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Mavis.Manager.Agent.Models;
using Xunit;

namespace Mavis.Manager.Agent.Tests
{
    // The tests of this class start the program and share the DataPath environment variable: xunit runs them one at a time.
    public class AgentTests
    {
        /// <summary>
        /// Sends one request to a freshly started host, asserts the status and returns the body.
        /// The variable is set before the host is built so that the started program sees it.
        /// </summary>
        private static async Task<string> Request(string dataPath, Func<HttpClient, Task<HttpResponseMessage>> call, HttpStatusCode expected)
        {
            Environment.SetEnvironmentVariable("DataPath", dataPath);
            // Port 0 lets the operating system pick a free port, and the real address is read back
            // from IServerAddressesFeature after start.
            using (var host = Program.BuildWebHost(new[] { "--urls", "http://127.0.0.1:0" }))
            {
                await host.StartAsync();
                var address = host.ServerFeatures.Get<IServerAddressesFeature>().Addresses.First();
                using (var client = new HttpClient { BaseAddress = new Uri(address) })
                using (var response = await call(client))
                {
                    Assert.Equal(expected, response.StatusCode);
                    var body = await response.Content.ReadAsStringAsync();
                    await host.StopAsync();
                    return body;
                }
            }
        }

        /// <summary>
        /// Writes the given text as instances.json in a new temporary directory and returns that
        /// directory for DataPath; the text need not be valid JSON.
        /// </summary>
        private static string DataPath(string instancesJson)
        {
            var path = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(path, "instances.json"), instancesJson);
            return path;
        }

        /// <summary>
        /// Prod lists WmsApp with two Directories, which the endpoint expands into two entries,
        /// giving four components: API, WmsApp, WmsApp, EdiAPI. Other has a single API component.
        /// </summary>
        private const string Instances = @"[
            { ""Name"": ""Other"", ""API"": { ""Directory"": ""/sites/other"" } },
            { ""Name"": ""Prod"",
              ""API"": { ""Directory"": ""/sites/api"" },
              ""WmsApp"": { ""Directories"": [ ""/sites/app1"", ""/sites/app2"" ] },
              ""EdiAPI"": { ""Directory"": ""/sites/edi"" } }
        ]";

        [Fact]
        public async Task ServesTheApiDocumentation()
        {
            // A null value removes the variable, so the documentation is expected to be served
            // without any instances file.
            var json = await Request(null, c => c.GetAsync("/swagger/v1.0/swagger.json"), HttpStatusCode.OK);
            var document = JsonDocument.Parse(json).RootElement;
            Assert.Equal("2.0", document.GetProperty("swagger").GetString());
            Assert.Equal("Mavis Manager Agent API", document.GetProperty("info").GetProperty("title").GetString());
            Assert.Contains("http", document.GetProperty("schemes").EnumerateArray().Select(s => s.GetString()));
            Assert.True(document.GetProperty("paths").TryGetProperty("/api/Instances/{instance}/components", out _));

            await Request(null, c => c.GetAsync("/Documentation/index.html"), HttpStatusCode.OK);
        }

        [Fact]
        public async Task ListsTheComponentsOfAnInstance()
        {
            // The request uses pROD, so the test expects instance names to match regardless of
            // case.
            var json = await Request(DataPath(Instances), c => c.GetAsync("/api/instances/pROD/components"), HttpStatusCode.OK);
            // Web defaults read camelCase property names case-insensitively.
            var components = JsonSerializer.Deserialize<List<IISComponent>>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web));

            Assert.Equal(new[] { ComponentType.API, ComponentType.WmsApp, ComponentType.WmsApp, ComponentType.EdiAPI }, components.Select(c => c.Type));
            Assert.Equal(new[] { "/sites/api", "/sites/app1", "/sites/app2", "/sites/edi" }, components.Select(c => c.Directory));
        }

        [Fact]
        public async Task AnUnknownInstanceOrABrokenInstancesFileIsNotFound()
        {
            await Request(DataPath(Instances), c => c.GetAsync("/api/instances/Test/components"), HttpStatusCode.NotFound);
            // The truncated JSON cannot be parsed, and the test expects that to look like an
            // unknown instance rather than a server error.
            await Request(DataPath("[ { \"Name\": \"Prod\" "), c => c.GetAsync("/api/instances/Prod/components"), HttpStatusCode.NotFound);
        }

        [Fact]
        public async Task UpdateAnswersNotFoundForAnUnknownInstanceAndFailsWhenTheDownloadFails()
        {
            var dataPath = DataPath(Instances);
            // The channel and version travel in the query string, and the request has no body.
            await Request(dataPath, c => c.PostAsync("/api/instances/Test/update?channel=Stable&version=1.0", null), HttpStatusCode.NotFound);

            // Off Windows UpdateService refuses to download the -win package.
            await Request(dataPath, c => c.PostAsync("/api/instances/Other/update?channel=Stable&version=1.0", null), HttpStatusCode.InternalServerError);
        }
    }
}

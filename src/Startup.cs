/*
 * Configures the web host. It builds configuration from appsettings files and environment
 * variables, and registers the instance, IIS and update services along with MVC and Swagger. It
 * then sets up the request pipeline with daily file logging, MVC routes and Swagger documentation.
 * Later configuration sources override earlier ones: environment variables win over
 * appsettings.local.json, which wins over the environment-specific file and the base file.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.OpenApi.Models;

namespace Mavis.Manager.Agent
{
    public class Startup
    {
        public Startup(IHostingEnvironment env)
        {
            var builder = new ConfigurationBuilder()
                .SetBasePath(env.ContentRootPath)
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile($"appsettings.{env.EnvironmentName}.json", optional: true)
                .AddJsonFile("appsettings.local.json", optional: true)
                .AddEnvironmentVariables();
 
            Configuration = builder.Build();
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Registers the built configuration as IConfiguration, which is where InstanceService
            // and UpdateService read DataPath from.
            services.AddSingleton(Configuration);

            // Transient registration gives every resolution a new object. These services keep no
            // state beyond their injected configuration and logger.
            services.AddTransient<Services.IInstanceService, Services.InstanceService>();
            services.AddTransient<Services.IIISManagerService, Services.IISManagerService>();
            services.AddTransient<Services.IUpdateService, Services.UpdateService>();

            // Add framework services.
            services.AddMvc(options => options.EnableEndpointRouting = false);

            services.AddSwaggerGen(c => 
            { 
                c.SwaggerDoc("v1.0", new OpenApiInfo 
                { 
                    Title = "Mavis Manager Agent API", 
                    Version = "v1.0", 
                    Description = "Internal API to manage the installed Mavis components..", 
                }); 
 
                // Set path information 
                var xmlFile = Path.Combine(AppContext.BaseDirectory, "Mavis.Manager.Agent.xml"); 
                c.IncludeXmlComments(xmlFile); 
 
                // Enum types are string, not int 
                c.DescribeAllEnumsAsStrings(); 
            }); 
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env, ILoggerFactory loggerFactory)
        {
            // The doubled braces produce a literal {Date} placeholder in the path, so the file
            // logger writes one log file per day under Logs.
            loggerFactory.AddFile($"{env.ContentRootPath}/Logs/{{Date}}.log", minimumLevel: LogLevel.Information);

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseMvc(); 
            // Add Swagger 
            app.UseSwagger(c => 
            { 
                // Emits the document as Swagger 2.0 instead of OpenAPI 3.
                c.SerializeAsV2 = true;
                c.PreSerializeFilters.Add((swaggerDoc, httpReq) => 
                {  
                    // Set HTTP/S schemes 
                    swaggerDoc.Servers = (env.IsDevelopment() ? new[] { "http" } : new[] { "http", "https" })
                        .Select(scheme => new OpenApiServer { Url = $"{scheme}://{httpReq.Host}" }).ToList();
                }); 
            }); 
 
            // Add Swagger UI 
            app.UseSwaggerUI(c => 
            { 
                // The UI is served under /Documentation. The endpoint path's "v1.0" must match the
                // document name registered in SwaggerDoc, otherwise the UI finds no document.
                c.RoutePrefix = "Documentation"; 
                c.SwaggerEndpoint("/swagger/v1.0/swagger.json", "v1.0"); 
            }); 
        }
    }
}

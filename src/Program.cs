/*
 * Builds the configuration from JSON files, sets up the static Serilog logger from it, then builds
 * and runs the web host with Startup. LOG_PATH defaults to the shared documents folder when unset
 * and is cleared for this process on exit. Main stores the configuration in a static field that
 * CreateHostBuilder merges into the host, so Main must run first.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace EvmeTo
{
    public class Program
    {
        private static readonly string _logPathKey = "LOG_PATH";
        private static IConfiguration _configuration;

        public static void Main(string[] args)
        {
            var commonDoc = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

            var logPath = Environment.GetEnvironmentVariable(_logPathKey);
            // Only the current process's environment changes, and an existing value is left as it
            // is.
            if (logPath == null)
                Environment.SetEnvironmentVariable(_logPathKey, commonDoc);

            var env = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");

            // appsettings.json is required, and so is the per-environment file when
            // ASPNETCORE_ENVIRONMENT names one. The optional file is added last, so its values
            // override the others.
            _configuration = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: false)
                .AddJsonFile($"appsettings.{env}.json", optional: string.IsNullOrEmpty(env), reloadOnChange: false)
                .AddJsonFile(@"/etc/payments/configs/application-config.json", optional: true, reloadOnChange: true)
                .Build();

            // The logger is built before the host so that start-up failures can still be logged.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(_configuration)
                .CreateLogger();
            try
            {
                Log.Information("Starting up, Env: " + env);
                CreateHostBuilder(args).Build().Run();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so Main returns normally after a
                // failed start.
                Log.Fatal(ex, "Application start-up failed");
            }
            finally
            {
                Log.CloseAndFlush();

                // The variable is cleared whether it was defaulted above or supplied from outside.
                if (Environment.GetEnvironmentVariable(_logPathKey) != null)
                {
                    Environment.SetEnvironmentVariable(_logPathKey, null);
                }
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration(
                    (hosting, config) =>
                    {
                        // These sources are added after the default builder's own, so their values
                        // take precedence. _configuration must already be set by Main.
                        config.AddConfiguration(_configuration);
                    })
                .ConfigureWebHostDefaults(webBuilder => { webBuilder.UseStartup<Startup>(); });
    }
}

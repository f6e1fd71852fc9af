/*
 * Launches the Node server under stubs/mongo and the built service as child processes, waits for
 * each to accept connections, and gives tests an HttpClient bound to the service. Dispose ends
 * both process trees. The "Service" collection makes xUnit share a single instance across every
 * test class in it. StartService also lets a test start an extra instance with its own
 * environment.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace EvmeTo.Tests
{
    /// <summary>
    /// Starts the MongoDB stand-in and then the built service, as the README does, and ends both
    /// by their process ids when the tests are done.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        private readonly Process _mongo;
        private readonly Process _service;
        private readonly string _output;

        public HttpClient Client { get; }
        /// <summary>
        /// A new temp folder name per fixture keeps each run's log files apart.
        /// </summary>
        public string LogPath { get; } = Path.Combine(Path.GetTempPath(), "evmeto-tests-" + Guid.NewGuid());

        public ServiceFixture()
        {
            var root = AppContext.BaseDirectory;
            // Walks up from the test binaries' folder until one holds stubs/mongo, and takes that
            // folder as the root.
            while (!Directory.Exists(Path.Combine(root, "stubs", "mongo")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));

            _mongo = Start("node", "stubs/mongo/server.js", root);
            // Ready once a TCP connect to port 27017 succeeds; a refused connect throws and
            // WaitFor retries it.
            WaitFor(() => { using var client = new TcpClient("127.0.0.1", 27017); return true; });

            // The test assembly's build configuration, such as Debug or Release, picks the
            // matching service output folder.
            var configuration = typeof(ServiceFixture).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration;
            _output = Path.Combine(root, "src", "bin", configuration, "net10.0");
            (_service, Client) = StartService(("ASPNETCORE_ENVIRONMENT", "Development"), ("LOG_PATH", LogPath));
        }

        /// <summary>
        /// Starts the built service on a free port with the given environment variables, and waits
        /// until its health check answers.
        /// </summary>
        public (Process, HttpClient) StartService(params (string, string)[] environment)
        {
            // Binding port 0 lets the OS choose a free port, which is read and released before the
            // service is told to use it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var service = Start("dotnet", $"EvmeTo.dll --urls http://127.0.0.1:{port}", _output, environment);
            var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            // Polls the health endpoint until it answers with a success status.
            WaitFor(() => client.GetAsync("api/health").Result.IsSuccessStatusCode);
            return (service, client);
        }

        private static Process Start(string fileName, string arguments, string folder, params (string, string)[] environment)
        {
            var info = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Removing the inherited value means a service gets ASPNETCORE_ENVIRONMENT only if the
            // caller passes it.
            info.Environment.Remove("ASPNETCORE_ENVIRONMENT");
            foreach (var (name, value) in environment)
                info.Environment[name] = value;
            var process = Process.Start(info);
            // Reading both redirected streams keeps their pipes drained, so a child that writes a
            // lot does not block on its output.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static void WaitFor(Func<bool> ready)
        {
            // At most 100 tries 300 ms apart, about 30 seconds, with any exception counted as not
            // ready.
            for (var tries = 0; tries < 100; tries++)
            {
                try
                {
                    if (ready()) return;
                }
                catch (Exception)
                {
                }
                Thread.Sleep(300);
            }
            throw new TimeoutException("The MongoDB stand-in or the service did not start");
        }

        public static async Task<JsonElement> Json(HttpResponseMessage response) =>
            await response.Content.ReadFromJsonAsync<JsonElement>();

        public void Dispose()
        {
            Client.Dispose();
            _service.Kill(true);
            _mongo.Kill(true);
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}

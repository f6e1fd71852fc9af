/*
 * Checks that the shared service's health endpoint answers, that a second instance starts when no
 * environment name is set, and that requests reach the log file under LOG_PATH.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace EvmeTo.Tests
{
    [Collection("Service")]
    public class HealthTests
    {
        private readonly ServiceFixture _service;

        public HealthTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task Health_answers_healthy()
        {
            var response = await _service.Client.GetAsync("api/health");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("Healthy", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Service_starts_without_an_environment_name()
        {
            // Only LOG_PATH is passed, and Start drops any inherited ASPNETCORE_ENVIRONMENT, so
            // this instance runs with no environment name; its own log folder keeps it apart from
            // the shared instance.
            var (service, client) = _service.StartService(("LOG_PATH", Path.Combine(_service.LogPath, "unnamed")));
            try
            {
                Assert.Equal("Healthy", await client.GetStringAsync("api/health"));
            }
            finally
            {
                client.Dispose();
                // Kill(true) ends the whole process tree, and the finally block runs it even when
                // the assertion fails.
                service.Kill(true);
            }
        }

        [Fact]
        public async Task Requests_are_logged_to_the_file_under_LOG_PATH()
        {
            await _service.Client.GetAsync("api/health?logged=file");

            // FileShare.ReadWrite lets the file open while the running service still holds it for
            // writing.
            using var reader = new StreamReader(new FileStream(Path.Combine(_service.LogPath, "payments.log"),
                FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            Assert.Contains("Request - http 127.0.0.1", await reader.ReadToEndAsync());
        }
    }
}

/*
 * Sends requests the service must refuse and checks that each answer is an error object whose
 * StatusCode, ShortDesc and ErrorMessage match the case, using the service shared through the
 * "Service" collection.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace EvmeTo.Tests
{
    [Collection("Service")]
    public class ErrorTests
    {
        /// <summary>
        /// Expected ErrorMessage for the 500 case, where the answer carries no ShortDesc.
        /// </summary>
        private const string GenericMessage =
            "Some kind of error occurred in the API.  Please use the id and contact our SYVAREX Support team if the problem persists.";

        private readonly ServiceFixture _service;

        public ErrorTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// Each row gives method, path, JSON body or null, status, ShortDesc and ErrorMessage. The
        /// first row sends a GET with neither date and expects an empty ShortDesc. The last row
        /// posts the status Paid and expects the generic 500 message.
        /// </summary>
        [Theory]
        [InlineData("GET", "api/Payments", null, 400, "", "Start and End dates are missing")]
        [InlineData("POST", "api/Payments", "{\"bagId\":0,\"orderId\":\"ORD-E\",\"paymentStatus\":\"Initiated\"}", 400, "BAG_ID_REQUIRED", "Bag Id is required to insert a payment")]
        [InlineData("POST", "api/Payments", "{\"id\":\"6b1eecd5ba65f7e422a89856\",\"bagId\":1,\"orderId\":\"ORD-E\",\"paymentStatus\":\"Initiated\"}", 400, "PAYMENT_ID_SHOULD_BE_EMPTY", "Payment Id should be empty")]
        [InlineData("PATCH", "api/Payments", "{\"bagId\":1,\"orderId\":\"ORD-E\",\"paymentStatus\":\"Initiated\"}", 400, "PAYMENT_ID_REQUIRED", "Payment Id is required")]
        [InlineData("PUT", "api/Payments/ORD-E/UpdatePaymentStatus", "{\"orderId\":\"ORD-E\",\"paymentStatus\":\"Success\"}", 400, "PAYMENT_REFERENCE_ID_REQUIRED", "Payment Reference Id is required")]
        [InlineData("POST", "api/Payments", "{\"bagId\":1,\"orderId\":\"ORD-E\",\"paymentReferenceId\":\"REF-PAID\",\"paymentStatus\":\"Paid\"}", 500, "", GenericMessage)]
        public async Task Errors_answer_an_ApiError(string method, string path, string body, int status, string shortDesc, string message)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), path);
            // A null body sends the request with no content at all, as the GET row needs.
            if (body != null)
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");

            var response = await _service.Client.SendAsync(request);

            Assert.Equal(status, (int)response.StatusCode);
            var error = await ServiceFixture.Json(response);
            // The error body repeats the HTTP status in its own StatusCode field, so both must
            // agree.
            Assert.Equal(status, error.GetProperty("StatusCode").GetInt32());
            Assert.Equal(shortDesc, error.GetProperty("ShortDesc").GetString());
            Assert.Equal(message, error.GetProperty("ErrorMessage").GetString());
            // Detail must not carry the "Requested value" wording that .NET's enum parsing uses in
            // its message for an unknown name.
            Assert.DoesNotContain("Requested value", error.GetProperty("Detail").GetString());
        }
    }
}

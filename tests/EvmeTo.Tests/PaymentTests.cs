/*
 * Drives the payment endpoints of the shared service end to end: adding, reading by id, order, bag
 * and time window, merging a repeated reference id, patching, the status callback, and reads that
 * find nothing. Each test writes through the helpers, reads the stored result back over HTTP and
 * compares JSON fields. xUnit creates a new instance per test, so the order, reference and bag ids
 * below are fresh for every test and no test sees another test's payments through them.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace EvmeTo.Tests
{
    [Collection("Service")]
    public class PaymentTests
    {
        private readonly ServiceFixture _service;
        private readonly string _orderId = "ORD-" + Guid.NewGuid();
        private readonly string _referenceId = "REF-" + Guid.NewGuid();
        /// <summary>
        /// Next's upper bound is exclusive, so the bag id is at most int.MaxValue - 1 and the Patch
        /// test's _bagId + 1 stays in range.
        /// </summary>
        private readonly int _bagId = Random.Shared.Next(1, int.MaxValue);

        public PaymentTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// Fails the test unless the post answers 200, then returns the body, which holds the
        /// stored payment.
        /// </summary>
        private async Task<JsonElement> Post(object payment)
        {
            var response = await _service.Client.PostAsJsonAsync("api/Payments", payment);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await ServiceFixture.Json(response);
        }

        /// <summary>
        /// Adds a payment in status Initiated for 12.5 with type "card", the values later tests
        /// compare against.
        /// </summary>
        private Task<JsonElement> PostNew() => Post(new
        {
            bagId = _bagId, orderId = _orderId, paymentReferenceId = _referenceId,
            paymentStatus = "Initiated", paymentType = "card", transactionAmount = 12.5
        });

        private async Task<JsonElement> Get(string path)
        {
            var response = await _service.Client.GetAsync(path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await ServiceFixture.Json(response);
        }

        /// <summary>
        /// Round-trip ("o") UTC timestamp offset from now, escaped so its colons go into the query
        /// string encoded.
        /// </summary>
        private static string Time(TimeSpan fromNow) => Uri.EscapeDataString(DateTime.UtcNow.Add(fromNow).ToString("o"));

        [Fact]
        public async Task Added_payment_is_read_back_by_id_order_bag_and_time_window()
        {
            var added = await PostNew();
            var id = added.GetProperty("id").GetString();
            // The lowercase "card" that was sent comes back as "Card".
            Assert.Equal("Card", added.GetProperty("paymentType").GetString());

            Assert.Equal(_orderId, (await Get($"api/Payments/{id}")).GetProperty("orderId").GetString());
            Assert.Equal(id, (await Get($"api/Payments/Orders/{_orderId}"))[0].GetProperty("id").GetString());
            Assert.Equal(id, (await Get($"api/Payments/Bags/{_bagId}"))[0].GetProperty("id").GetString());
            // Other payments may fall in the same two-hour window, so this only checks that the id
            // appears somewhere in the raw array text.
            Assert.Contains(id, (await Get($"api/Payments?fromDateTime={Time(TimeSpan.FromHours(-1))}&toDateTime={Time(TimeSpan.FromHours(1))}")).GetRawText());
            // With only fromDateTime given, the window has no end and still finds the new payment.
            Assert.Contains(id, (await Get($"api/Payments?fromDateTime={Time(TimeSpan.FromMinutes(-1))}")).GetRawText());
        }

        [Fact]
        public async Task Repeat_of_a_reference_id_fills_only_empty_fields()
        {
            var added = await PostNew();

            // Same reference id as PostNew, with a new status, details and amount.
            var repeated = await Post(new
            {
                bagId = _bagId, orderId = _orderId, paymentReferenceId = _referenceId,
                paymentStatus = "Success", paymentDetails = "card ending 4242", transactionAmount = 99
            });

            // The repeat returns the first payment's id. The empty paymentDetails is filled, while
            // status stays Initiated and amount stays 12.5 instead of becoming Success and 99.
            Assert.Equal(added.GetProperty("id").GetString(), repeated.GetProperty("id").GetString());
            Assert.Equal("card ending 4242", repeated.GetProperty("paymentDetails").GetString());
            Assert.Equal("Initiated", repeated.GetProperty("paymentStatus").GetString());
            Assert.Equal(12.5, repeated.GetProperty("transactionAmount").GetDouble());
        }

        [Fact]
        public async Task Patch_replaces_the_stored_fields()
        {
            var id = (await PostNew()).GetProperty("id").GetString();

            // PATCH carries the id and replaces every field, including bagId, which moves to
            // _bagId + 1. The "upi" value reads back as "Upi".
            var response = await _service.Client.PatchAsJsonAsync("api/Payments", new
            {
                id, bagId = _bagId + 1, orderId = _orderId, paymentStatus = "Failed", paymentType = "upi", transactionAmount = 3
            });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var stored = await Get($"api/Payments/{id}");
            Assert.Equal(_bagId + 1, stored.GetProperty("bagId").GetInt32());
            Assert.Equal("Failed", stored.GetProperty("paymentStatus").GetString());
            Assert.Equal("Upi", stored.GetProperty("paymentType").GetString());
            Assert.Equal(3, stored.GetProperty("transactionAmount").GetDouble());
        }

        [Fact]
        public async Task Status_callback_updates_the_payment_of_the_order()
        {
            var id = (await PostNew()).GetProperty("id").GetString();

            // The callback body has a different reference id, REF-9, which replaces the stored one
            // along with the status.
            var response = await _service.Client.PutAsJsonAsync($"api/Payments/{_orderId}/UpdatePaymentStatus",
                new { orderId = _orderId, paymentReferenceId = "REF-9", paymentStatus = "Success" });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var stored = await Get($"api/Payments/{id}");
            Assert.Equal("Success", stored.GetProperty("paymentStatus").GetString());
            Assert.Equal("REF-9", stored.GetProperty("paymentReferenceId").GetString());
        }

        [Fact]
        public async Task Status_callback_inserts_a_payment_under_the_route_order_when_it_has_none()
        {
            // The body names ORD-OTHER, but the payment is read back under the route's order id,
            // which had no payment before.
            var response = await _service.Client.PutAsJsonAsync($"api/Payments/{_orderId}/UpdatePaymentStatus",
                new { orderId = "ORD-OTHER", bagId = _bagId, paymentReferenceId = _referenceId, paymentStatus = "Failed" });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var stored = await Get($"api/Payments/Orders/{_orderId}");
            Assert.Equal(_referenceId, stored[0].GetProperty("paymentReferenceId").GetString());
            Assert.Equal("Failed", stored[0].GetProperty("paymentStatus").GetString());
        }

        [Fact]
        public async Task Reads_that_match_nothing_answer_no_content()
        {
            // A fresh ObjectId, this test's unused order and bag ids, and a toDateTime 3650 days
            // (about ten years) back each match nothing, so every read must answer 204 No Content.
            foreach (var path in new[]
            {
                "api/Payments/" + MongoDB.Bson.ObjectId.GenerateNewId(), $"api/Payments/Orders/{_orderId}",
                $"api/Payments/Bags/{_bagId}", $"api/Payments?toDateTime={Time(TimeSpan.FromDays(-3650))}"
            })
            {
                Assert.Equal(HttpStatusCode.NoContent, (await _service.Client.GetAsync(path)).StatusCode);
            }
        }
    }
}

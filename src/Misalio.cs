/*
 * Holds the app-wide service container and settings, a console logger with one shared instance, an
 * event tracker that writes through it, and a static web API client. MisalioApi resolves every
 * path against Config.ApiAddress and sends bodies as JSON. A failed status becomes an exception
 * carrying the server's message. GetApiEdition and GetApiCondition spell enum values in snake
 * case.
 */
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using CalroVio;
using Misalio.CheckoutPageData3;
using Misalio.Core.Services;
using Misalio.Model;
using Services;

namespace Misalio
{
    /// <summary>
    /// Init-only, so each service is fixed when the container is built, and every holder of the
    /// container shares the same instances.
    /// </summary>
    public class MisalioServicesContainer
    {
        public ImageRepository ImageRepository { get; init; }
        public IPlatformInfo PlatformInfo { get; init; }
        public ICart Cart { get; init; }
        public IBookInfoService BookInfo { get; init; }
        public Config Config { get; init; }
        public NotificationsService Notifications { get; init; }
    }

    /// <summary>
    /// ApiAddress is static and shared by every Config. The other settings belong to each instance.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Base address of the app's web API; the phone and the tests point it at their server.
        /// </summary>
        public static string ApiAddress { get; set; }

        public bool Checkout_IsPaypalMethod { get; set; }
        public string SharedBonusCode { get; set; }
        public string MarketRef { get; set; } = "app";
    }

    public class CalroVioLogger
    {
        public void Info(string message) => Console.Error.WriteLine("[info] " + message);

        /// <summary>
        /// Only the message is written; the stack trace and any inner exception are dropped.
        /// </summary>
        public void Error(Exception exc) => Console.Error.WriteLine("[error] " + exc.Message);
    }

    public static class CalroVioLoggerBuilder
    {
        public static readonly CalroVioLogger Shared = new();
    }

    public class TrackerComponent
    {
        /// <summary>
        /// A null key ignores value: TrackEvent("open") logs "event open", and TrackEvent("open",
        /// "page", 3) logs "event open page=3".
        /// </summary>
        public void TrackEvent(string name, string key = null, object value = null) =>
            CalroVioLoggerBuilder.Shared.Info(key == null ? $"event {name}" : $"event {name} {key}={value}");
    }

    /// <summary>
    /// JSON over HTTP to Config.ApiAddress; an error answer throws with the server's message.
    /// </summary>
    public static class MisalioApi
    {
        private static readonly HttpClient Http = new();

        private record ErrorResponse(string message);

        private static async Task<T> CallAsync<T>(HttpMethod method, string path, object body = null)
        {
            // Relative resolution: with a base ending in "/api/", "books/1" becomes
            // ".../api/books/1". Without the trailing slash, the base's last segment is replaced.
            using var request = new HttpRequestMessage(method, new Uri(new Uri(Config.ApiAddress), path))
            {
                // A null body sends no content, which is the case for both GET calls.
                Content = body == null ? null : JsonContent.Create(body)
            };
            using var response = await Http.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                // The error body must be JSON with a message field; any other format makes this
                // read throw instead.
                var error = await response.Content.ReadFromJsonAsync<ErrorResponse>();
                throw new Exception(error.message);
            }
            return await response.Content.ReadFromJsonAsync<T>();
        }

        public static Task<double> MinTotal(string country) =>
            CallAsync<double>(HttpMethod.Get, "min-total/" + Uri.EscapeDataString(country));

        public static Task<BookDescription> GetBook(string isbn13) =>
            CallAsync<BookDescription>(HttpMethod.Get, "books/" + Uri.EscapeDataString(isbn13));

        public static async Task<CheckPromoResponse.Result.Payload> CheckPromo(string code, string userId, double orderTotal, int itemsCount) =>
            (await CallAsync<CheckPromoResponse>(HttpMethod.Post, "promo", new { code, userId, orderTotal, itemsCount })).result.payload;

        /// <summary>
        /// A null marketRef is sent as an empty query value.
        /// </summary>
        public static Task<SubmitResponse> Submit(SubmitRequest request, string marketRef) =>
            CallAsync<SubmitResponse>(HttpMethod.Post, "orders?marketRef=" + Uri.EscapeDataString(marketRef ?? ""), request);

        /// <summary>
        /// ApiName inserts "_" before each capital except the first, then lower-cases, so LikeNew
        /// becomes "like_new" and Regular becomes "regular".
        /// </summary>
        public static string GetApiEdition(BookEdition edition) => ApiName(edition);

        public static string GetApiCondition(BookCondition condition) => ApiName(condition);

        /// <summary>LikeNew becomes "like_new".</summary>
        private static string ApiName(Enum value) => Regex.Replace(value.ToString(), "(?<!^)([A-Z])", "_$1").ToLowerInvariant();
    }
}

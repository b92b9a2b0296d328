// Stand-in for the app's web API server: a minimal API on a loopback address that answers the
// app's calls from books.json (books and their price levels, bonus codes, minimum totals).
using System.Reflection;
using System.Text.Json;

namespace Api;

public record PriceLevel(int MaxQuantity, double Price);
public record Book(string Isbn13, string Isbn10, string Title, List<PriceLevel> Levels);
public record BonusCode(string BonusId, string Code, double Percent, int MinItems);
public record Data(List<Book> Books, List<BonusCode> BonusCodes, Dictionary<string, double> MinTotals);
public record PromoRequest(string Code, string UserId, double OrderTotal, int ItemsCount);
public record Product(string Edition, string Condition, int Level, string Isbn13, int Qty);
public record SubmitRequest(string BonusId, string PaypalEmail, string PayType, string Token, string UserId, List<Product> Products);

public static class ApiServer
{
    /// <summary>A blank 1x1 PNG, the cover of every book.</summary>
    private static readonly byte[] BlankCover = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNgYGBgAAAABQABpfZFQAAAAABJRU5ErkJggg==");

    /// <summary>Starts the server on the given address (port 0 takes a free one) and returns it with its address.</summary>
    public static async Task<(WebApplication, string)> StartAsync(string url = "http://127.0.0.1:0")
    {
        using var file = Assembly.GetExecutingAssembly().GetManifestResourceStream("books.json");
        var data = JsonSerializer.Deserialize<Data>(file, JsonSerializerOptions.Web);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        var orderCount = 1000;

        IResult Error(string message) => Results.BadRequest(new { message });
        Book Find(string isbn) => data.Books.FirstOrDefault(b => b.Isbn13 == isbn);

        app.MapGet("/min-total/{country}", (string country) =>
            data.MinTotals.GetValueOrDefault(country, data.MinTotals["default"]));

        app.MapGet("/books/{isbn}", (string isbn, HttpRequest request) =>
            Find(isbn) is { } book
                ? Results.Ok(new { book.Title, book.Isbn13, book.Isbn10, book.Levels, ImageUrl = $"{request.Scheme}://{request.Host}/covers/{isbn}.png" })
                : Results.NotFound(new { message = $"We don't buy the book {isbn}" }));

        app.MapGet("/covers/{name}", (string name) => Results.File(BlankCover, "image/png"));

        app.MapPost("/promo", (PromoRequest promo) =>
        {
            var bonus = data.BonusCodes.FirstOrDefault(b => b.Code.Equals(promo.Code, StringComparison.OrdinalIgnoreCase));
            if (bonus == null) return Error($"Bonus code {promo.Code} is not valid");
            if (promo.ItemsCount < bonus.MinItems) return Error($"Bonus code {bonus.Code} needs at least {bonus.MinItems} books");
            var amount = Math.Round(promo.OrderTotal * bonus.Percent / 100, 2);
            return Results.Ok(new { result = new { payload = new { bonus.BonusId, bonusAmount = amount } } });
        });

        app.MapPost("/orders", (SubmitRequest order) =>
        {
            if (order.Products is not { Count: > 0 }) return Error("The order has no books");
            foreach (var p in order.Products)
            {
                var book = Find(p.Isbn13);
                if (book == null) return Error($"We don't buy the book {p.Isbn13}");
                if (p.Qty <= 0 || p.Level < 0 || p.Level >= book.Levels.Count) return Error($"Wrong quantity or level for {p.Isbn13}");
            }
            if (order.PayType is not ("paypal" or "check")) return Error("Choose a payment method");
            if (order.PayType == "paypal" && string.IsNullOrEmpty(order.PaypalEmail)) return Error("A PayPal email is needed");
            if (order.BonusId != null && data.BonusCodes.All(b => b.BonusId != order.BonusId)) return Error("Bonus code is not valid");
            return Results.Ok(new { orderId = "ORD-" + Interlocked.Increment(ref orderCount) });
        });

        await app.StartAsync();
        return (app, app.Urls.First());
    }
}

/*
 * Drives the real App end to end against the local test API. Each test fills the cart from
 * ISBN:quantity strings, starts the checkout flow without awaiting it, then polls the current
 * storyboard controller and its visible text while tapping widgets by label or image name. The
 * pending flow task is kept so a test can later await its exit and parameter.
 */
using CalroVio;
using CalroVio.NewPages;
using Misalio;
using Misalio.CheckoutPageData;
using Misalio.Core.Models;
using Misalio.Model;
using Utils;
using Widgets.Core;
using Widgets.Ext;

namespace Tests;

/// <summary>The pages as the app runs them: the start, the storyboard and the real controllers.</summary>
public class PageTests
{
    private readonly TestPlatform _platform = new();
    private App _app;
    private Task<(CheckoutExit Exit, object Param)> _flow;

    /// <summary>
    /// Each string is split at the colon, so "9781234567804:3" adds three copies of that ISBN; the
    /// server is awaited before the App is built.
    /// </summary>
    private async Task StartAsync(string country, string paypalEmail, params string[] isbnQuantities)
    {
        await TestApi.StartAsync();
        _app = new App(_platform, _platform);
        foreach (var item in isbnQuantities.Select(it => it.Split(':')))
        {
            _app.Services.Cart.Items.Add(new CartItem2 { ISBN13 = ISBN.Parse(item[0]), Quantity = int.Parse(item[1]) });
        }
        // The nested initializers set fields on the User and Session objects that CheckoutParams
        // already holds rather than replacing them.
        var checkoutParams = new CheckoutParams { User = { country = country }, Session = { userId = "u1", token = "t1" } };
        checkoutParams.Payload.data.paypalEmail = paypalEmail;
        // The email counts as confirmed only when one is given, so a null email leaves PayPal
        // unconfirmed.
        checkoutParams.Payload.data.paypalEmailConfirmed = paypalEmail != null;
        _flow = _app.RunAsync(checkoutParams);
    }

    private static async Task Until(Func<bool> condition)
    {
        // Polls at most 400 times 25 ms apart, about ten seconds, then asserts once more so a
        // timeout fails the test instead of returning silently.
        for (var i = 0; i < 400 && !condition(); i++) await Task.Delay(25);
        Assert.True(condition());
    }

    private AWidget Page => _app.Storyboard.Current?.Page;

    /// <summary>
    /// Visible texts are joined with newlines so a test can match several consecutive labels at
    /// once, as the bonus check does.
    /// </summary>
    private string Texts => string.Join("\n", DefaultPageWidgetBase.All(Page).OfType<TextWidget>().Where(t => t.Visible).Select(t => t.Text));

    /// <summary>
    /// Waits for the checkout page to show a USD price, or for the flow to end, so an early exit
    /// surfaces at the next assertion instead of a timeout.
    /// </summary>
    private Task CheckoutLoaded() => Until(() => _flow.IsCompleted || _app.Storyboard.Current is Checkout3PageController && Texts.Contains(" USD"));

    private void Tap(string text) => Screen.Tap(Page, text);

    [Fact]
    public async Task FlowOpensDebugPageThenCheckoutAndOrderDetails()
    {
        await StartAsync("US", "me@example.com", "9787777777779:1", "9781234567804:3");
        // A cart holding this ISBN opens the debug page before checkout.
        await Until(() => _app.Storyboard.Current is DebugPageController);
        Tap("arrow_back.png");
        await CheckoutLoaded();
        Tap("Show more");
        await Until(() => _app.Storyboard.Current is OrderDetailsPageController && Texts.Contains("Total offer"));
        Tap("arrow_back.png");
        await CheckoutLoaded();
        Assert.True(_app.Storyboard.Current.HardwareClose());
        Assert.Equal(CheckoutExit.Back, (await _flow).Exit);
    }

    [Fact]
    public async Task SellBooksSubmitsAndEndsAtThankYou()
    {
        await StartAsync("US", "me@example.com", "9781234567804:3", "9781234567811:1");
        await CheckoutLoaded();
        Assert.Contains("Principles of Economics", Texts);
        Tap("I agree");
        Tap("Sell books");
        var (exit, param) = await _flow;
        Assert.Equal(CheckoutExit.ThankYou, exit);
        // 36.25 is the 29.00 shown for the three copies in the order details test plus 7.25 for
        // the single second book.
        Assert.Equal(36.25, ((ThankYouParams)param).Offer);
        Assert.StartsWith("ORD-", ((ThankYouParams)param).OrderId);
        Assert.Empty(_app.Services.Cart.Items);
    }

    [Fact]
    public async Task SellBooksNeedsAgreementAndTheMinimumTotal()
    {
        await StartAsync("US", "me@example.com", "9781234567828:1");
        await CheckoutLoaded();
        // This tap comes before agreeing and raises no alert, since only the minimum-total message
        // is recorded afterwards.
        Tap("Sell books");
        Tap("I agree");
        Tap("Sell books");
        await Until(() => _platform.Alerts.Count > 0);
        Assert.Equal(["Order minimum total is $10.00"], _platform.Alerts);
        Assert.False(_flow.IsCompleted);
    }

    [Fact]
    public async Task CanadianUserWithoutConfirmedPaypalIsAskedToConnectIt()
    {
        // Accept makes the connect-PayPal prompt answer yes, which ends the flow with ChangePaypal
        // without any page being tapped.
        _platform.Accept = true;
        await StartAsync("CA", null, "9781234567804:1");
        Assert.Equal(CheckoutExit.ChangePaypal, (await _flow).Exit);
        Assert.Equal(["Please link your PayPal account to receive payments from MisaLio."], _platform.Alerts);
    }

    [Fact]
    public async Task BonusCodeRaisesTheOfferUntilRemoved()
    {
        await StartAsync("US", "me@example.com", "9781234567804:2");
        await CheckoutLoaded();
        TextInputWidget BonusInput() => DefaultPageWidgetBase.All(Page).OfType<TextInputWidget>().Single();
        BonusInput().Text = "NOPE";
        Tap("Apply");
        await Until(() => _platform.Alerts.Count > 0);
        Assert.Equal("Bonus code NOPE is not valid", _platform.Alerts[0]);
        BonusInput().Text = "WELCOME10";
        Tap("Apply");
        await Until(() => Texts.Contains("Remove"));
        // Two copies give a 25.00 offer; WELCOME10 adds 10%, 2.50, for 27.50.
        Assert.Contains("$27.50 USD\n10% bonus included\n($2.50 USD)", Texts);
        Tap("Remove");
        await Until(() => !Texts.Contains("Remove"));
        Assert.Contains("$25.00 USD", Texts);
        Assert.DoesNotContain("bonus included", Texts);
    }

    [Fact]
    public async Task OrderDetailsShowARowPerItemUnderTheTotals()
    {
        await StartAsync("US", "me@example.com", "9781234567804:3", "9781234567811:1");
        await CheckoutLoaded();
        Tap("Show more");
        await Until(() => Texts.Contains("Condition"));
        Assert.Contains("Total offer: $36.25\n4 books", Texts);
        var rows = DefaultPageWidgetBase.All(Page).OfType<OrderDetailsItemWidget>().ToList();
        Assert.Equal(2, rows.Count);
        var row = string.Join("|", DefaultPageWidgetBase.All(rows[0]).OfType<TextWidget>().Select(t => t.Text));
        // The row's 29.00 covers all three copies, and the ISBN10 is shown beside the ISBN13 it
        // was parsed from.
        Assert.Equal("Principles of Economics|$29.00|ISBN13: |9781234567804|ISBN10: |1234567806|Quantity: |3|Condition: |Good", row);
    }

    [Fact]
    public async Task DebugPageOpensForTheDebugBookAndSchedulesTheReminder()
    {
        // Debug mode is refused for a cart holding only an ordinary ISBN.
        Assert.False(DebugPageController.IsDebugModeAllowed(new Cart { Items = { new CartItem2 { ISBN13 = ISBN.Parse("9781234567804") } } }));
        await StartAsync("US", "me@example.com", "9787777777779:1");
        await Until(() => _app.Storyboard.Current is DebugPageController);
        LocalNotificationRequest request = null;
        _app.Services.Notifications.Scheduled += it => request = it;
        Tap("SEND TEST REMINDER");
        Assert.Equal(("reminder_action", "cart_abandoned"), request.ActionData);
        // The range allows for the time between scheduling and this check.
        Assert.InRange(request.NotifyTime - DateTimeOffset.Now, TimeSpan.FromSeconds(25), TimeSpan.FromSeconds(30));
        // Opening the notification removes it from the scheduled list and records it as a
        // reaction.
        _app.Services.Notifications.Opened(request);
        Assert.Empty(_app.Services.Notifications.ScheduledLocalNotifications);
        Assert.Equal([request], _app.Services.Notifications.NotificationReactions);
        var annotation = DebugConfig.ShowScannerAnnotation;
        Tap("Show Scanner Annotation");
        Assert.Equal(!annotation, DebugConfig.ShowScannerAnnotation);
        // Tapping toggles the static DebugConfig flag and the page's checkbox follows it.
        Assert.Equal(!annotation, DefaultPageWidgetBase.All(Page).OfType<CheckboxImageWidget>().Single().Checked.Value);
        Tap("arrow_back.png");
        await CheckoutLoaded();
    }

    [Fact]
    public void TappingAnArrowDownFieldRunsItsAction()
    {
        var opened = false;
        var field = new UniversalInputBuilder(new ImageRepository()).WithArrowDown(() => opened = true).Build();
        Screen.Tap(field, "arrow_down.png");
        Assert.True(opened);
    }

    [Fact]
    public void NestedLoadingStaysShownUntilTheLastEnds()
    {
        var controller = new DebugPageController(new MisalioServicesContainer { ImageRepository = new(), PlatformInfo = _platform, Notifications = new() });
        // Loading visibility follows nested scopes: disposing the inner one leaves the spinner
        // shown until the outer one ends.
        var outer = controller.LoadingUsing();
        controller.LoadingUsing().Dispose();
        Assert.True(controller.Page._loading.Visible);
        outer.Dispose();
        Assert.False(controller.Page._loading.Visible);
    }
}

// Stand-in for the phone: hosts the app with stubs/Api started in-process, prints the current
// screen as text after each typed command, shows alerts and local notifications on the console.
//   dotnet run --project stubs/Phone -- [--user ID] [--country CC] [--paypal EMAIL] [--confirmed] ISBN:QTY[:CONDITION]...
//   dotnet run --project stubs/Phone -- --scanner [--annotate]
using System.Text;
using CalroVio;
using CalroVio.NewPages;
using Misalio;
using Misalio.CheckoutPageData;
using Misalio.Model;
using Services;
using Utils;
using Widgets.Camera;
using Widgets.Core;
using Widgets.Ext;

var (_, url) = await Api.ApiServer.StartAsync();
Config.ApiAddress = url;
var phone = new Phone();
var app = new App(phone, phone);
var notifications = app.Services.Notifications;
// Each scheduled notification is printed at its time and taken as opened straight away, whereas on
// a phone it opens only when the user taps it.
notifications.Scheduled += async request =>
{
    var wait = request.NotifyTime - DateTimeOffset.Now;
    await Task.Delay(wait > TimeSpan.Zero ? wait : TimeSpan.Zero);
    Console.WriteLine($"\n[notification] {request.Title}: {request.Message} (opened)");
    notifications.Opened(request);
};
string Option(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;

Task<(CheckoutExit Exit, object Param)> flow = null;
Func<AWidget> screen;
CameraVisorWidget visor = null;
BookQuantityIncreasedPopupWidget popup = null;
if (args.Contains("--scanner"))
{
    DebugConfig.ShowScannerAnnotation = args.Contains("--annotate");
    var images = app.Services.ImageRepository;
    visor = new CameraVisorWidget(images, phone);
    var sheet = new EnterManuallyWidget(images, text => Console.WriteLine("entered: " + text));
    popup = new BookQuantityIncreasedPopupWidget(images);
    var showSheet = new ButtonWidget { Text = "Enter ISBN", Constraints = { Top = 40, Size = (120, 40) }, ClickAction = () => sheet.Visible = true };
    var scanner = new OverflowWidget { Widgets = (visor, showSheet, sheet, popup), Size = ((float)phone.ScreenWidth, (float)phone.ScreenHeight) };
    scanner.Layout();
    visor.Layout();
    screen = () => scanner;
}
else
{
    var checkoutParams = new CheckoutParams();
    checkoutParams.User.country = Option("--country") ?? "US";
    checkoutParams.Session.userId = Option("--user") ?? "u1";
    checkoutParams.Session.token = "token-" + checkoutParams.Session.userId;
    checkoutParams.Payload.data.paypalEmail = Option("--paypal");
    checkoutParams.Payload.data.paypalEmailConfirmed = args.Contains("--confirmed");
    foreach (var item in args.Where(a => a.Contains(':') && !a.StartsWith("--")).Select(a => a.Split(':')))
    {
        app.Services.Cart.Items.Add(new CartItem2
        {
            ISBN13 = ISBN.Parse(item[0]),
            Quantity = int.Parse(item[1]),
            Condition = item.Length > 2 ? Enum.Parse<BookCondition>(item[2], true) : BookCondition.Good
        });
    }
    flow = app.RunAsync(checkoutParams);
    screen = () => app.Storyboard.Current?.Page;
}

while (true)
{
    await phone.SettleAsync(screen, flow);
    Console.WriteLine("=".PadRight(40, '=') + "\n" + Screen.Render(screen()) + phone.AlertText);
    if (flow?.IsCompleted == true)
    {
        Console.WriteLine(flow.IsFaulted ? "Flow failed: " + flow.Exception.InnerException.Message
            : "Flow ended: " + (flow.Result.Param is ThankYouParams t ? $"thank you, order {t.OrderId}, offer {AKUtils2.ToUsdString(t.Offer)}" : flow.Result.Exit));
        return;
    }
    Console.Write("> ");
    var line = Console.ReadLine()?.Trim();
    if (line == null || line == "quit") return;
    if (phone.Answer(line)) continue;
    var words = line.Split(' ');
    var rest = line.Contains(' ') ? line[(line.IndexOf(' ') + 1)..] : "";
    try
    {
        switch (words[0])
        {
            case "tap":
                Screen.Tap(screen(), rest);
                break;
            case "type":
                var inputs = DefaultPageWidgetBase.All(screen()).OfType<TextInputWidget>().Where(Screen.Shown).ToList();
                var input = inputs.FirstOrDefault(i => i.Focused) ?? inputs.First();
                input.Focused = true;
                input.Text = rest;
                break;
            case "drag":
                Screen.Drag(screen(), string.Join(' ', words[1..^2]), float.Parse(words[^2]), float.Parse(words[^1]));
                break;
            case "back":
                if (app.Storyboard.Current?.HardwareClose() != true) Console.WriteLine("(back is not handled here)");
                break;
            case "torch" when visor != null:
                visor.Torch = !visor.Torch;
                break;
            case "frame" when visor != null:
                DefaultPageWidgetBase.All(visor).OfType<CameraScannerWidget>().First().FrameValue.Value = Screen.ParseFrame(words[1..]);
                break;
            case "popup" when popup != null:
                var isbn = ISBN.Parse(words[1]);
                popup.Info = (await app.Services.BookInfo.GetBookDescriptionAsync(isbn, false), new CartItem2 { ISBN13 = isbn, Quantity = int.Parse(words[2]) });
                popup.Visible = true;
                break;
            case "book":
                var bookIsbn = ISBN.Parse(words[1]);
                var desc = await app.Services.BookInfo.GetBookDescriptionAsync(bookIsbn, false);
                var price = await CartUtils.GetPriceAsync(new CartItem2 { ISBN13 = bookIsbn, Quantity = 1 }, app.Services.BookInfo);
                var book = new BookViewModel(desc.ImageUrl, desc.Title, desc.ISBN13, desc.ISBN10, price);
                Console.WriteLine($"{book.Title}\nISBN13 {book.ISBN13}, ISBN10 {book.ISBN10}\n{book.Price}\n{book.YouEarnText}");
                break;
            default:
                Console.WriteLine("commands: tap TEXT, type TEXT, drag TEXT DX DY, back, quit" + (visor != null ? ", frame W H [barcode|text VALUE X1 Y1 .. X4 Y4]..., torch, popup ISBN QTY, book ISBN" : ""));
                break;
        }
    }
    catch (Exception exc)
    {
        Console.WriteLine("error: " + exc.Message);
    }
}

/// <summary>The phone's screen and its alerts; an alert waits for the next typed line.</summary>
internal class Phone : IPlatformInfo, IAlertService
{
    private (string Text, string[] Buttons, TaskCompletionSource<string> Answer)? _alert;

    /// <summary>
    /// These sizes are fixed, whereas a real phone reports its own screen and safe-area sizes,
    /// which differ from device to device.
    /// </summary>
    public double ScreenWidth => 360;
    public double ScreenHeight => 760;
    public double SafeAreaInsetsTop => 24;
    public double SafeAreaInsetsBottom => 16;
    public string AlertText => _alert is { } a ? $"\nALERT {a.Text} {string.Join(' ', a.Buttons.Select(b => $"[{b}]"))}" : "";

    public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
    {
        var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        _alert = (title == null ? message : $"{title}: {message}", cancel == null ? [accept] : [accept, cancel], answer);
        return await answer.Task == accept;
    }

    public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, cancel, null);

    /// <summary>Takes the line as the answer to the alert, if one waits and the line names a button.</summary>
    public bool Answer(string line)
    {
        if (_alert is not { } a) return false;
        var button = a.Buttons.FirstOrDefault(b => b.Equals(line, StringComparison.OrdinalIgnoreCase));
        if (button == null)
        {
            Console.WriteLine("answer with a button: " + string.Join(", ", a.Buttons));
            return true;
        }
        _alert = null;
        a.Answer.SetResult(button);
        return true;
    }

    /// <summary>Waits until an alert waits, the flow has ended, or the screen shows no loading and stays the same.</summary>
    public async Task SettleAsync(Func<AWidget> screen, Task flow)
    {
        string last = null;
        for (int i = 0, same = 0; i < 200 && _alert == null && flow?.IsCompleted != true; i++)
        {
            var text = Screen.Render(screen());
            same = text == last && !text.Contains("Loading...") ? same + 1 : 0;
            if (same >= 4) return;
            last = text;
            await Task.Delay(50);
        }
    }
}

/// <summary>Prints the widget tree as indented text and finds widgets by their text.</summary>
internal static class Screen
{
    public static bool Shown(AWidget widget) => widget.Visible && (widget.Parent == null || Shown(widget.Parent));

    private static string Describe(AWidget widget) => widget switch
    {
        EnterManuallyWidget sheet => $"~ sheet, bottom {sheet.Constraints.Bottom} ~",
        ButtonWidget b => (b.Text ?? b.Icon?.Name) is { } label ? $"[{label}]" : null,
        TextInputWidget t => $"<{(t.Text == "" ? t.Hint : t.Text)}{(t.Focused ? "|" : "")}>",
        TextWidget t => string.IsNullOrEmpty(t.Text) ? null : t.Text,
        ImageWidget i => $"({i.Image?.Name ?? "blank"})",
        CheckboxImageWidget c => c.Checked.Value ? "[x]" : "[ ]",
        CameraScannerWidget c => $"camera {c.Width:0}x{c.Height:0}, torch {(c.Torch ? "on" : "off")}",
        CanvasWidget c => c.Drawn.Count == 0 ? null : string.Join("\n", c.Drawn.Select(u => u is ShapeUnit s
            ? $"shape {s.Color}: {string.Join(' ', s.Lines.SelectMany(l => l.Points))}" : u.ToString())),
        _ => null
    };

    private static string Inline(AWidget widget) =>
        string.Join(' ', DefaultPageWidgetBase.All(widget).Where(Shown).Select(Describe).Where(d => d != null));

    public static string Render(AWidget widget)
    {
        var text = new StringBuilder();
        void Walk(AWidget w, int depth)
        {
            if (w == null || !w.Visible) return;
            var line = w switch
            {
                HorizontalScrollWidget row => string.Join("  ", row.Widgets.Select(c => $"x={c.X:0}: {Inline(c)}")),
                HorizontalGridWidget or HorizontalStackWidget => Inline(w),
                _ => Describe(w)
            };
            if (!string.IsNullOrEmpty(line)) text.AppendLine(new string(' ', 2 * depth) + line.Replace("\n", "\n" + new string(' ', 2 * depth + 2)));
            if (w is HorizontalScrollWidget or HorizontalGridWidget or HorizontalStackWidget) return;
            var children = w.Children.Where(c => c?.Visible == true).ToList();
            children.ForEach(c => Walk(c, children.Count > 1 ? depth + 1 : depth));
        }
        Walk(widget, 0);
        return text.ToString();
    }

    private static AWidget Find(AWidget screen, string text) =>
        DefaultPageWidgetBase.All(screen).Where(Shown).FirstOrDefault(w => w switch
        {
            TextWidget t when t.Text == text => true,
            ButtonWidget b => b.Icon?.Name == text,
            ImageWidget i => i.Image?.Name == text,
            _ => false
        }) ?? throw new Exception($"\"{text}\" is not on the screen");

    /// <summary>Clicks the button with the text, or its nearest ancestor that is a button or has a button gesture.</summary>
    public static void Tap(AWidget screen, string text)
    {
        for (var w = Find(screen, text); w != null; w = w.Parent)
        {
            if (w is ButtonWidget b && (b.ClickAction != null || b.Command.Count > 0))
            {
                b.ClickAction?.Invoke();
                b.Command.ForEach(action => action());
                return;
            }
            if (w.Gestures.OfType<DefaultButtonGesture>().Any())
            {
                Send(w, new FingerDownEvent(0, 0), new FingerUpEvent(0, 0));
                return;
            }
        }
        throw new Exception($"\"{text}\" does nothing when tapped");
    }

    public static void Drag(AWidget screen, string text, float dx, float dy)
    {
        var w = Find(screen, text);
        while (w.Gestures.Count == 0) w = w.Parent ?? throw new Exception($"\"{text}\" can't be dragged");
        Send(w, new FingerDownEvent(0, 0), new FingerMoveEvent(dx, dy), new FingerUpEvent(dx, dy));
    }

    private static void Send(AWidget widget, params AGestureEvent[] events)
    {
        foreach (var e in events) widget.Gestures.ToList().ForEach(g => g.OnEvent(e));
    }

    /// <summary>"W H" then groups "barcode|text VALUE X1 Y1 X2 Y2 X3 Y3 X4 Y4" in camera coordinates.</summary>
    public static FrameResult ParseFrame(string[] words)
    {
        var (barcodes, texts) = (new List<Barcode>(), new List<TextBlock>());
        for (var i = 2; i + 9 < words.Length; i += 10)
        {
            var p = Enumerable.Range(0, 4).Select(k => new Vector2(float.Parse(words[i + 2 + 2 * k]), float.Parse(words[i + 3 + 2 * k]))).ToArray();
            if (words[i] == "text") texts.Add(new TextBlock(words[i + 1], p[0], p[1], p[2], p[3]));
            else barcodes.Add(new Barcode(words[i + 1], p[0], p[1], p[2], p[3]));
        }
        var (width, height) = (int.Parse(words[0]), int.Parse(words[1]));
        return new FrameResult(width, height, new DetectorResult(width, barcodes, texts));
    }
}

using Services;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio
{
    /// <summary>
    /// Fonts, colours and the app's images: GetImage reads the pictures embedded from Resources/,
    /// LoadImageAsync a picture from the web.
    /// </summary>
    public class ImageRepository
    {
        public static readonly RgbaColor ColorGreen = (52, 168, 83);
        public static readonly RgbaColor ColorGreen15 = (52, 168, 83, 38);
        public static readonly RgbaColor ColorRed = (219, 68, 55);
        public static readonly RgbaColor ColorBlueMain = (0, 122, 255);
        public static readonly RgbaColor ColorBlueSecondary = 0xeef4fbu;
        public static readonly RgbaColor ColorBlue_f2f5fa = 0xf2f5fau;
        public static readonly RgbaColor ColorBlue_d4e8fe = 0xd4e8feu;
        public static readonly RgbaColor Color7d8d97 = 0x7d8d97u;
        public static readonly RgbaColor ColorBlackText80 = (0, 0, 0, 204);
        public static readonly RgbaColor ColorBlackText40 = (0, 0, 0, 102);
        private static readonly HttpClient Http = new();

        public Font Normal { get; } = new("Normal");
        public Font OpenSans400 { get; } = new("OpenSans-400");
        public Font OpenSans600 { get; } = new("OpenSans-600");

        public Image GetImage(string name)
        {
            using var stream = typeof(ImageRepository).Assembly.GetManifestResourceStream(name) ?? throw new FileNotFoundException(name);
            using var data = new MemoryStream();
            stream.CopyTo(data);
            return new Image(name, data.ToArray());
        }

        public async Task<Image> LoadImageAsync(string url) =>
            new Image(Path.GetFileName(new Uri(url).AbsolutePath), await Http.GetByteArrayAsync(url));
    }
}

namespace CalroVio.NewPages
{
    public interface IAnimation
    {
    }

    public abstract class DefaultPageControllerBase
    {
        private int _loadingCount;

        public abstract DefaultPageWidgetBase Page { get; }

        /// <summary>
        /// The hardware back button; false leaves it unhandled.
        /// </summary>
        public virtual bool HardwareClose() => false;

        /// <summary>
        /// Shows the page's loading indicator until the last of the nested uses is disposed.
        /// </summary>
        public IDisposable LoadingUsing()
        {
            Page._loading.Visible = Interlocked.Increment(ref _loadingCount) > 0;
            return new LoadingScope(() => Page._loading.Visible = Interlocked.Decrement(ref _loadingCount) > 0);
        }

        private sealed class LoadingScope(Action end) : IDisposable
        {
            public void Dispose() => end();
        }
    }

    /// <summary>
    /// A page fills the screen, when the platform info is known, and holds the loading and
    /// no-internet overlays that its Widgets list.
    /// </summary>
    public class DefaultPageWidgetBase : OverflowWidget
    {
        protected internal readonly TextWidget _loading = new() { Text = "Loading...", Visible = false };
        protected readonly TextWidget _noInternet = new() { Text = "No internet connection", Visible = false };

        public DefaultPageWidgetBase(ImageRepository imageRepository, IPlatformInfo platformInfo)
        {
            if (platformInfo != null)
            {
                Size = ((float)platformInfo.ScreenWidth, (float)platformInfo.ScreenHeight);
            }
        }

        public void UnfocusAll()
        {
            foreach (var input in All(this).OfType<TextInputWidget>())
            {
                input.Focused = false;
            }
        }

        internal static IEnumerable<AWidget> All(AWidget widget) =>
            widget.Children.Where(it => it != null).SelectMany(All).Prepend(widget);
    }

    /// <summary>
    /// White header below the top inset: a back arrow that calls BackArrowAction, and the title.
    /// </summary>
    internal class DefaultWhiteTopMenuWidget : OverflowWidget
    {
        private readonly TextWidget _title = new() { FontSize = 18, StyleId = "600", Constraints = { Height = 56 } };

        public string Title { get => _title.Text; set => _title.Text = value; }
        public Action BackArrowAction { get; set; }

        public DefaultWhiteTopMenuWidget(ImageRepository imageRepository, float topInset)
        {
            var back = new ButtonWidget
            {
                Icon = imageRepository.GetImage("arrow_back.png"),
                IconSize = (24, 24),
                Constraints = { Left = 0, Size = (56, 56) },
                ClickAction = () => BackArrowAction?.Invoke()
            };
            back.Constraints.Top = _title.Constraints.Top = topInset;
            Widgets = (new BorderWidget { FillColor = (255, 255, 255) }, back, _title);
            Constraints.Height = topInset + 56;
        }
    }

    /// <summary>
    /// The header above the content, and the footer, if any, under it above the bottom inset.
    /// </summary>
    internal class DefaultContentPageLayoutWidget : VerticalGridWidget
    {
        public DefaultContentPageLayoutWidget(IPlatformInfo platformInfo, AWidget header, AWidget content, AWidget footer)
        {
            Widgets = footer == null ? (header, content) : (header, content, footer);
            Padding = (0, 0, 0, (float)platformInfo.SafeAreaInsetsBottom);
        }
    }
}

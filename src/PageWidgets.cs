/*
 * Small widgets for the pages: a grey divider, a cart summary, a popup that hides itself after
 * each showing, and an image that fetches its own picture. The popup and the image both start
 * asynchronous work from a change of state. When that work finishes, each checks whether something
 * newer has replaced it and drops stale results.
 */
using Misalio;
using Utils;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    /// <summary>
    /// Plain separator line.
    /// </summary>
    internal class GradientWidget : BorderWidget
    {
        public GradientWidget()
        {
            // Black at alpha 25 of 255 gives a faint grey band 4 high.
            FillColor = (0, 0, 0, 25);
            Constraints.Height = 4;
        }
    }

    /// <summary>
    /// The cart's total offer and its number of books.
    /// </summary>
    internal class CartDetailsWidget : VerticalGridWidget
    {
        private readonly TextWidget _total = new() { FontSize = 24, StyleId = "600" };
        private readonly TextWidget _count = new() { FontSize = 14 };

        public CartDetailsWidget()
        {
            Padding = 15;
            Widgets = (_total, _count);
            Constraints.Height = 90;
        }

        public void SetInfo(double totalOffer, int booksCount)
        {
            // For example, SetInfo(19, 3) shows "Total offer: $19.00" and "3 books".
            _total.Text = "Total offer: " + AKUtils2.ToUsdString(totalOffer);
            // Only exactly 1 is singular; 0 reads "0 books".
            _count.Text = booksCount == 1 ? "1 book" : $"{booksCount} books";
        }
    }

    /// <summary>
    /// Starts hidden; once shown it hides itself three seconds later.
    /// </summary>
    internal class AutoHidePopupWidget : OverflowWidget
    {
        /// <summary>
        /// Numbers each showing, so only the wait started by the latest showing may hide the popup.
        /// </summary>
        private int _shownCount;

        public AutoHidePopupWidget()
        {
            Visible = false;
            VisibleValue.Add(async visible =>
            {
                if (!visible)
                {
                    return;
                }
                // For example, with visible reports at 0 s and 2 s, the first wait ends at 3 s
                // holding a stale number and does nothing. The second wait hides the popup at 5 s.
                var shown = ++_shownCount;
                await Task.Delay(3000);
                if (shown == _shownCount)
                {
                    Visible = false;
                }
            });
        }
    }

    /// <summary>
    /// Shows the picture at ImageUrl once it has loaded; a failed load leaves it blank.
    /// </summary>
    internal class ImageWithAutoLoadWidget(ImageRepository imageRepository) : ImageWidget
    {
        private string _imageUrl;

        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                _imageUrl = value;
                // The old picture is cleared at once, so the previous image never shows under a
                // new URL. A null or empty URL stays blank.
                Image = null;
                if (!string.IsNullOrEmpty(value))
                {
                    // Not awaited; LoadAsync catches its own errors.
                    _ = LoadAsync(value);
                }
            }
        }

        private async Task LoadAsync(string url)
        {
            try
            {
                var image = await imageRepository.LoadImageAsync(url);
                // The URL may have changed during the download; a late result for an older URL is
                // dropped.
                if (url == _imageUrl)
                {
                    Image = image;
                }
            }
            catch (Exception exc)
            {
                // A failure logs only the message and leaves Image null.
                CalroVioLoggerBuilder.Shared.Error(exc);
            }
        }
    }
}

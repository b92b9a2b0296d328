/*
 * Builds a white popup card that reports a book already in the cart whose quantity went up. The
 * constructor lays out the card once: a 54-wide cover image on the left, title and ISBN on the
 * right, and a green message strip below it. Callers then assign Info, which writes the book's
 * title, ISBN, image URL and the new quantity into the widgets kept in the fields. The widgets are
 * created once and reused for each later assignment of Info.
 */
using Misalio.Core.Services;
using Misalio.Model;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    internal class BookQuantityIncreasedPopupWidget : AutoHidePopupWidget
    {
        /// <summary>
        /// The {0} slot takes the cart quantity; until Info is set, the message widget shows this
        /// text with the raw placeholder.
        /// </summary>
        private const string MessageFormat = "Already in your cart.\nQuantity increased to {0}.";
        private readonly ImageWithAutoLoadWidget _image;
        private readonly TextWidget _title;
        private readonly TextWidget _isbn;
        private readonly TextWidget _messageText;

        public BookQuantityIncreasedPopupWidget(ImageRepository imageRepository)
        {
            var popupBackground = new BorderWidget() { Radius = 6, FillColor = (255, 255, 255) };
            var imageBackground = new BorderWidget() { FillColor = ImageRepository.ColorBlue_f2f5fa, Radius = 3 };
            _image = new ImageWithAutoLoadWidget(imageRepository)
            {
                ImageAlignment = ImageAlignment.AspectFit
            };
            // The overflow container stacks the light-blue rounded back under the cover, so the
            // picture is drawn on top of it.
            var image = new OverflowWidget { Widgets = (imageBackground, _image), Constraints = { Width = 54 } };

            const string longTextSample = "fjhasgdkfjh asjhdfgkaj\najsdf hsagduyy hsdgajhs";
            // The title's height is fixed to the measured height of this sample, which has a line
            // break. Longer titles are then ellipsized within that height rather than pushing the
            // ISBN row down.
            var textHeight = imageRepository.Normal.MeasureText(longTextSample, FontSize: 16).Item2;

            _title = new TextWidget {
                Text = longTextSample,
                TextColor = (40, 40, 40),
                Font = imageRepository.Normal,
                FontSize = 16,
                Multiline = true,
                Ellipsize = true,
                HorizontalTextAlignment = TextAlignment.Leading,
                VerticalTextAlignment = TextAlignment.Leading,
                Constraints = { Height = textHeight }
            };

            var labelISBN = new TextWidget
            {
                Text = "ISBN13: ",
                TextColor = ImageRepository.ColorBlackText40,
                FontSize = 14,
                Font = imageRepository.Normal,
                HorizontalTextAlignment = TextAlignment.Leading,
                Constraints = { UseActualWidth = true }
            };
            // AutoHug together with UseActualWidth sizes the label to its own text, which leaves
            // the remaining row width to the ISBN value.
            labelISBN.AutoHug();

            _isbn = new TextWidget
            {
                Text = "9780123456789",
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 14,
                Font = imageRepository.Normal,
                HorizontalTextAlignment = TextAlignment.Leading
            };

            var isbnLayout = new HorizontalGridWidget
            {
                Widgets = (labelISBN, _isbn),
                Constraints = { Height = 20 }
            };

            var textContainer = new VerticalGridWidget
            {
                Widgets = (_title, new TextWidget(), isbnLayout)
            };

            var bookDescription = new HorizontalGridWidget
            {
                Widgets = (image, textContainer),
                Spacing = 8
            };

            var messageBack = new BorderWidget { FillColor = ImageRepository.ColorGreen15, Radius = 3 };
            var okImg = new ImageWidget { Image = imageRepository.GetImage("icon_green_ok.png"), ImageAlignment = ImageAlignment.AspectFit, Constraints = { Size = (24, 24) } };
            _messageText = new TextWidget
            {
                Text = MessageFormat,
                TextColor = ImageRepository.ColorGreen,
                FontSize = 16,
                StyleId = "semi-bold",
                Multiline = true
            };
            // AutoHug sizes the message to its own text so it sits next to the 24×24 check icon
            // inside the 52-high strip.
            _messageText.AutoHug();
            var messageLayout = new HorizontalStackWidget
            {
                Spacing = 10,
                Widgets = (okImg, _messageText)
            };
            var messageContainer = new OverflowWidget
            {
                Widgets = (messageBack, messageLayout),
                Constraints = { Height = 52 }
            };

            var layout = new VerticalGridWidget
            {
                Spacing = 8,
                Padding = 16,
                Widgets = (bookDescription, messageContainer)
            };

            // The card is inset 15 from both sides and 8 from the top, with a fixed height of 166.
            var container = new OverflowWidget
            {
                Widgets = (popupBackground, layout),
                Constraints = { LeftRight = 15, Top = 8, Height = 166 }
            };
            Widgets = container;
        }

        public (BookDescription, CartItem2) Info
        {
            // Info has only a setter, and each assignment overwrites all four displayed values.
            // For example, a CartItem2 with Quantity 3 shows "Already in your cart." and, on the
            // next line, "Quantity increased to 3.".
            set
            {
                (var book, var item) = value;
                _title.Text = book.Title;
                _isbn.Text = book.ISBN13;
                _messageText.Text = string.Format(MessageFormat, item.Quantity);
                _image.ImageUrl = book.ImageUrl;
            }
        }
    }
}

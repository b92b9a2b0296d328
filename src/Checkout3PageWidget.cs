/*
 * Builds the checkout screen once as a fixed widget tree. A header sits above a scrolling stack of
 * covers, offer, bonus code, payment rows, PayPal email and agreement, with the sell button as the
 * footer. The base page's loading and no-internet overlays are added over it. User actions only
 * call methods on Listener, which is assigned after construction. Values flow back in through
 * setters such as IsPaypalMethod, OfferPrice, BonusDescription and SetBonusCode. The bonus field
 * is a new widget after every SetBonusCode call.
 */
using System.Collections.Generic;
using System.Linq;
using Services;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

/// <summary>
/// Checkout page: the cart's covers, the offer with its bonus, the bonus code, the payment method,
/// the agreement and the sell button, each calling its handler on the Listener.
/// </summary>
internal class Checkout3PageWidget : DefaultPageWidgetBase {
    /// <summary>
    /// Kept because SetBooks, SetBonusCode and Checkbox build widgets after the constructor has
    /// returned.
    /// </summary>
    private readonly ImageRepository _imageRepository;
    private readonly HorizontalScrollWidget _books;
    private readonly TextWidget _offerPrice;
    private readonly TextWidget _bonusDescription;
    private readonly VerticalStackWidget _bonusCodeContainer;
    private readonly CheckboxImageWidget _paypalMark;
    private readonly CheckboxImageWidget _checkMark;
    private readonly HorizontalGridWidget _checkRow;
    private readonly UniversalInputWidget _paypalEmail;
    private readonly CheckboxImageWidget _agreedMark;
    /// <summary>
    /// Not readonly: SetBonusCode replaces it with a newly built input on every call.
    /// </summary>
    private UniversalInputWidget _bonusCode;
    /// <summary>
    /// Every handler calls it with ?., so taps made while it is still null do nothing.
    /// </summary>
    public Checkout3PageController Listener;

    public Checkout3PageWidget(ImageRepository imageRepository, IPlatformInfo platformInfo) : base(imageRepository, platformInfo) {
        _imageRepository = imageRepository;

        var border = new BorderWidget {
            FillColor = (255, 255, 255)
        };

        // The header's back arrow and title are placed at the top safe-area inset, and its height
        // grows by that inset.
        var headerWidget = new DefaultWhiteTopMenuWidget(imageRepository, (float)platformInfo.SafeAreaInsetsTop) {
            Title = "Checkout",
            BackArrowAction = () => Listener?.Back()
        };

        // The row is as wide as the screen inside the page padding, so covers past it scroll.
        _books = new HorizontalScrollWidget {
            Spacing = 10,
            Constraints = { Size = ((float)platformInfo.ScreenWidth - 30, 150) }
        };

        // The width is the screen minus 30, which matches the 15 padding on each side of the stack
        // below.
        var showMore = new ButtonWidget {
            Text = "Show more",
            TextColor = ImageRepository.ColorBlueMain,
            Constraints = { Height = 32 },
            ClickAction = () => Listener?.ShowMore()
        };

        _offerPrice = new TextWidget {
            FontSize = 24,
            Font = imageRepository.OpenSans600
        };

        _bonusDescription = new TextWidget {
            TextColor = ImageRepository.ColorGreen,
            FontSize = 14,
            Multiline = true,
            Visible = false
        };

        _bonusCodeContainer = new VerticalStackWidget();
        // Must run after _bonusCodeContainer exists, since it writes into it, and before anything
        // reads EditableBonusCode. Null builds the editable "Apply" form.
        SetBonusCode(null);

        _paypalMark = Checkbox();
        _checkMark = Checkbox();
        // These rows do not change their marks on tap. The marks change only when IsPaypalMethod
        // is set.
        var paypalRow = OptionRow(_paypalMark, "PayPal", () => Listener?.UsePaypalPayment());
        _checkRow = OptionRow(_checkMark, "Check", () => Listener?.UseCheckPayment());

        _paypalEmail = new UniversalInputBuilder(imageRepository)
            .WithLabel("PayPal email")
            .WithHint("No PayPal email")
            .WithReadOnlyInput()
            .WithRightAction("Change", () => Listener?.ChangePaypalEmail())
            .Build();

        _agreedMark = Checkbox();
        // Unlike the payment rows, this one flips its own mark first and then notifies, so
        // IsAgreedChanged already reads the new IsAgreed.
        var agreedRow = OptionRow(_agreedMark, "I agree", () => {
            IsAgreed = !IsAgreed;
            Listener?.IsAgreedChanged();
        });

        var sellingPolicy = new ButtonWidget {
            Text = "Book selling policy",
            TextColor = ImageRepository.ColorBlueMain,
            Constraints = { Height = 32 },
            ClickAction = () => Listener?.OpenSellingPolicy()
        };

        var sellBooks = new ButtonWidget {
            Text = "Sell books",
            StyleId = "Primary",
            Constraints = { Height = 46 },
            ClickAction = () => Listener?.SellBooks()
        };

        // The stack's gesture is given UnfocusAll, which clears focus from every text input found
        // anywhere in the page tree.
        var stack = new VerticalStackWidget {
            Padding = 15,
            Spacing = 15,
            Widgets = new AWidget[] {
                _books, showMore, _offerPrice, _bonusDescription, _bonusCodeContainer,
                paypalRow, _checkRow, _paypalEmail, agreedRow, sellingPolicy
            }.ToImmutableList(),
            Gestures = {
                new UnfocusGesture(UnfocusAll)
            }
        };

        var scroll = new ScrollWidget {
            Content = stack
        };

        // sellBooks is passed as the footer, so it sits under the scroll area rather than inside
        // the scrolling content.
        var layout = new DefaultContentPageLayoutWidget(platformInfo, headerWidget, scroll, sellBooks);

        // The base page's overlays are listed after the layout.
        Widgets = (border, layout, _loading, _noInternet);
    }

    /// <summary>
    /// Write-only. This hides the Check row, but IsPaypalMethod can still set its mark.
    /// </summary>
    public bool IsCheckMethodAvailable {
        set => _checkRow.Visible = value;
    }

    /// <summary>
    /// Marks the chosen method; the PayPal email shows only while PayPal is chosen.
    /// </summary>
    public bool IsPaypalMethod {
        // Only the PayPal mark is read. After any set, the Check mark is its inverse; for example,
        // false checks Check and hides the email field.
        get => _paypalMark.Checked.Value;
        set {
            _paypalMark.Checked.Value = value;
            _checkMark.Checked.Value = !value;
            _paypalEmail.Visible = value;
        }
    }

    public string PayPalEmail {
        set => _paypalEmail.Text = value;
    }

    public bool IsAgreed {
        get => _agreedMark.Checked.Value;
        set => _agreedMark.Checked.Value = value;
    }

    public string OfferPrice {
        set => _offerPrice.Text = value;
    }

    public string BonusDescription {
        set {
            _bonusDescription.Text = value;
            // Null hides the line. An empty string keeps it visible with no text.
            _bonusDescription.Visible = value != null;
        }
    }

    /// <summary>
    /// Reads whichever input SetBonusCode built last. Once a code is applied, this is the read-only
    /// field holding that code.
    /// </summary>
    public string EditableBonusCode => _bonusCode.Text;

    internal void SetBooks(List<(string imageUrl, string title)> books) {
        // Replaces all covers at once. Each book becomes a 100-wide column holding an aspect-fit
        // cover that loads itself and a 32-high, ellipsized title. An empty list leaves the row
        // blank.
        _books.Widgets = books
            .Select(it => new VerticalGridWidget {
                Spacing = 4,
                Widgets = (
                    new ImageWithAutoLoadWidget(_imageRepository) { ImageUrl = it.imageUrl, ImageAlignment = ImageAlignment.AspectFit },
                    new TextWidget { Text = it.title, FontSize = 12, Ellipsize = true, Constraints = { Height = 32 } }
                ),
                Constraints = { Width = 100 }
            })
            .ToImmutableList<AWidget>();
    }

    /// <summary>
    /// Without a code the field is editable with "Apply"; with one it shows the code read-only
    /// with a red "Remove".
    /// </summary>
    internal void SetBonusCode(string code) {
        var builder = new UniversalInputBuilder(_imageRepository).WithLabel("Bonus code");
        // Only null gives the editable form. Any other string, even an empty one, gives the
        // read-only form with "Remove".
        _bonusCode = code == null
            ? builder.WithEditableInput().WithHint("Enter bonus code").WithRightAction("Apply", () => Listener?.ApplyBonus()).Build()
            : builder.WithReadOnlyInput().WithRightAction("Remove", ImageRepository.ColorRed, () => Listener?.RemoveBonus()).Build();
        // Set after Build in both forms. In the editable form it is null.
        _bonusCode.Text = code;
        // Replacing the container's content drops the previous input, so only the newest field is
        // shown.
        _bonusCodeContainer.Widgets = _bonusCode;
    }

    /// <summary>
    /// Each call builds a separate 24×24 checkbox and reads both images from the embedded resources
    /// again.
    /// </summary>
    private CheckboxImageWidget Checkbox() => new() {
        ImageSize = (24, 24),
        TrueImage = _imageRepository.GetImage("checkbox_yes.png"),
        FalseImage = _imageRepository.GetImage("checkbox_no.png"),
        Constraints = { Size = (24, 24) }
    };

    /// <summary>
    /// The whole row, label included, is the tap target, because the button gesture is attached to
    /// the row itself.
    /// </summary>
    private static HorizontalGridWidget OptionRow(CheckboxImageWidget mark, string text, System.Action click) {
        var row = new HorizontalGridWidget {
            Spacing = 8,
            Widgets = (mark, new TextWidget { Text = text, HorizontalTextAlignment = TextAlignment.Start }),
            Constraints = { Height = 32 }
        };
        row.Gestures.Add(new DefaultButtonGesture(row) { Click = click });
        return row;
    }
}

/*
 * Renders the order details page: a white background, a header whose back arrow reports to the
 * controller, and content that stacks a cart summary, a gradient and a scrolling list of item
 * rows. The controller fills the page through SetPrice and SetBooks once the data is loaded.
 */
using System.Collections.Generic;
using System.Linq;
using Misalio.Core.Services;
using Misalio.Model;
using Services;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages; 

internal class OrderDetailsPageWidget : DefaultPageWidgetBase {
    private readonly ImageRepository _imageRepository;
    private readonly VerticalStackWidget _stack;
    private readonly CartDetailsWidget _cartDetails;
    public OrderDetailsPageController Listener;

    public OrderDetailsPageWidget(ImageRepository imageRepository, IPlatformInfo platformInfo) : base(imageRepository, null) {
        _imageRepository = imageRepository;
        // The top safe-area inset is passed on as the header's offset.
        var safeAreaTop = (float)platformInfo.SafeAreaInsetsTop;
        
        var border = new BorderWidget {
            FillColor = (255, 255, 255)
        };
        
        var headerWidget = new DefaultWhiteTopMenuWidget(imageRepository, safeAreaTop) {
            Title = "Order details",
            BackArrowAction = () => Listener?.OnClose()
        };

        var cartGradient = new GradientWidget();
        
        _cartDetails = new CartDetailsWidget();

        _stack = new VerticalStackWidget {
            Padding = (15, 24, 15, -10),
            Spacing = 24
        };

        var scroll = new ScrollWidget {
            Content = _stack
        };

        var content = new VerticalGridWidget {
            Widgets = (_cartDetails, cartGradient, scroll)
        };
        
        var layout = new DefaultContentPageLayoutWidget(platformInfo, headerWidget, content, null);

        // The loading overlay from the base class comes last in the list.
        Widgets = (border, layout, _loading);
    }
    
    /// <summary>
    /// Replaces every row on each call, building one item widget per tuple in list order; an empty
    /// list leaves the stack empty.
    /// </summary>
    internal void SetBooks(List<(BookDescription, CartItem2, double)> books) {
        _stack.Widgets = books
            .Select(it => new OrderDetailsItemWidget(_imageRepository, it.Item1, it.Item2, it.Item3))
            .ToImmutableList<AWidget>();
    }

    internal void SetPrice(double totalPrice, int totalQuantity) {
        // Passes the total price and quantity to the cart summary at the top of the content.
        _cartDetails.SetInfo(totalPrice, totalQuantity);
    }
}

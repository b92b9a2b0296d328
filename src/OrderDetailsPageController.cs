/*
 * Fills the order details page from the cart. RunAsync stores the close callback, computes the
 * total offer, loads each item's description and price, passes the totals and items to the widget,
 * and then awaits the page state's result. The widget's back arrow calls OnClose, which runs the
 * stored callback.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Misalio;
using Misalio.Core.Services;
using Misalio.Model;
using Misalio.Storyboards.MainStoryboardTemplate2;
using Widgets.Core;

namespace CalroVio.NewPages; 

internal class OrderDetailsPageController : DefaultPageControllerBase {
    private readonly MisalioServicesContainer _servicesContainer;
    private readonly OrderDetailsPageWidget _page;
    private Action _onCloseAction;

    public override DefaultPageWidgetBase Page => _page;

    public OrderDetailsPageController(MisalioServicesContainer servicesContainer) {
        _servicesContainer = servicesContainer;
        _page = new OrderDetailsPageWidget(servicesContainer.ImageRepository, servicesContainer.PlatformInfo) {
            Listener = this
        };
    }

    public void OnClose() {
        // Does nothing until RunAsync has stored a callback.
        _onCloseAction?.Invoke();
    }

    internal async Task RunAsync(OrderDetailsState state, Action onCloseAction) {
        _onCloseAction = onCloseAction;
        
        var cart = _servicesContainer.Cart;
        var bookInfo = _servicesContainer.BookInfo;

        var totalPrice = await CartUtils.GetTotalOffer(cart, bookInfo);

        var books = new System.Collections.Generic.List<(
            BookDescription,
            CartItem2,
            double
        )>();

        // Items are awaited one at a time, so the rows keep the cart's order.
        foreach (var item in cart.Items) {
            var desc = await bookInfo.GetBookDescriptionAsync(item.ISBN13, item.FirstInCart);
            var price = await CartUtils.GetPriceAsync(item, bookInfo);
            books.Add((desc, item, price));
        }
        
        // The quantity is summed over all items, so two items with quantities 2 and 3 give 5.
        _page.SetPrice(totalPrice, cart.Items.Sum(it => it.Quantity));
        _page.SetBooks(books);

        await state.GetResult();
    }
}

using CalroVio.NewPages;
using Misalio.CheckoutPageData;
using Misalio.Storyboards.MainStoryboardTemplate2;
using Services;

namespace Misalio.Storyboards.MainStoryboardTemplate2
{
    /// <summary>
    /// A page's way out: its controller awaits GetResult, and a handler completes it once.
    /// </summary>
    public class PageState<T>
    {
        private readonly TaskCompletionSource<T> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<T> GetResult() => _result.Task;

        protected void Complete(T result) => _result.TrySetResult(result);
    }

    public class OrderDetailsState : PageState<bool>
    {
        public void CompleteWithClose() => Complete(true);
    }

    public class DebugPageState : PageState<bool>
    {
        public void CompleteWithClose() => Complete(true);
    }
}

namespace Misalio
{
    public enum CheckoutExit { Back, ChangePaypal, ThankYou, OrderDetails, Terms }

    /// <summary>
    /// Runs the pages: the debug page first when the cart allows it, then the checkout, whose
    /// "show more" opens the order details and comes back; any other way out ends the flow.
    /// Current is the controller of the page on the screen.
    /// </summary>
    public class MainStoryboardTemplate2(MisalioServicesContainer servicesContainer, TrackerComponent eventTracker, IAlertService alertService)
    {
        public class CheckoutState : PageState<(CheckoutExit Exit, object Param)>
        {
            public void CompleteWithBack() => Complete((CheckoutExit.Back, null));
            public void CompleteWithChangePaypal() => Complete((CheckoutExit.ChangePaypal, null));
            public void CompleteWithOpenThankYou(ThankYouParams thankYou) => Complete((CheckoutExit.ThankYou, thankYou));
            public void CompleteWithOpenOrderDetails(Session session) => Complete((CheckoutExit.OrderDetails, session));
            public void CompleteWithOpenTerms(Session session) => Complete((CheckoutExit.Terms, session));
        }

        public DefaultPageControllerBase Current { get; private set; }

        public async Task<(CheckoutExit Exit, object Param)> RunAsync(CheckoutParams checkoutParams)
        {
            if (DebugPageController.IsDebugModeAllowed(servicesContainer.Cart))
            {
                var debug = new DebugPageController(servicesContainer);
                Current = debug;
                await debug.RunAsync(new DebugPageState());
            }
            while (true)
            {
                var state = new CheckoutState();
                var checkout = new Checkout3PageController(servicesContainer, eventTracker, alertService);
                Current = checkout;
                await checkout.RunAsync(state, checkoutParams);
                var result = await state.GetResult();
                if (result.Exit != CheckoutExit.OrderDetails)
                {
                    return result;
                }
                var detailsState = new OrderDetailsState();
                var details = new OrderDetailsPageController(servicesContainer);
                Current = details;
                await details.RunAsync(detailsState, detailsState.CompleteWithClose);
            }
        }
    }
}

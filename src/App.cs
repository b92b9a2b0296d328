/*
 * Builds one service container, with a fresh cart, book-info cache, config and notifications plus
 * the caller's platform info, and gives it to the storyboard with a new tracker and the given
 * alert service. RunAsync hands the checkout parameters to the storyboard and returns its exit.
 */
using Misalio;
using Misalio.CheckoutPageData;
using Misalio.Core.Services;
using Misalio.Model;
using Services;

namespace CalroVio
{
    /// <summary>
    /// The start: the app's services and its storyboard, run for the signed-in user.
    /// </summary>
    public class App
    {
        public MisalioServicesContainer Services { get; }
        public MainStoryboardTemplate2 Storyboard { get; }

        public App(IPlatformInfo platformInfo, IAlertService alertService)
        {
            // Everything here except platform info is created new, so each App starts with an
            // empty cart and an empty book cache.
            Services = new MisalioServicesContainer
            {
                ImageRepository = new ImageRepository(),
                PlatformInfo = platformInfo,
                Cart = new Cart(),
                BookInfo = new BookInfoService(),
                Config = new Config(),
                Notifications = new NotificationsService()
            };
            Storyboard = new MainStoryboardTemplate2(Services, new TrackerComponent(), alertService);
        }

        public Task<(CheckoutExit Exit, object Param)> RunAsync(CheckoutParams checkoutParams) => Storyboard.RunAsync(checkoutParams);
    }
}

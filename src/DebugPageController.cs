/*
 * Runs the debug page: the constructor builds the widget and makes itself its listener, RunAsync
 * keeps the page state and awaits its result, and Back closes that state, so Back needs RunAsync
 * to have run first.
 */
using System.Linq;
using System.Threading.Tasks;
using Misalio;
using Misalio.Model;
using Misalio.Storyboards.MainStoryboardTemplate2;
using Widgets.Core;

namespace CalroVio.NewPages; 

internal class DebugPageController : DefaultPageControllerBase {
    private DebugPageState _state;
    private readonly DebugPageWidget _page;

    /// <summary>
    /// Returns true when any cart item's ISBN13 equals this exact value.
    /// </summary>
    public static bool IsDebugModeAllowed(ICart cart) =>
        cart.Items.Any(it => it.ISBN13.Value == "9787777777779");

    public override DefaultPageWidgetBase Page => _page;

    public DebugPageController(MisalioServicesContainer servicesContainer) {
        _page = new DebugPageWidget(servicesContainer) { Listener = this };
    }

    internal async Task RunAsync(DebugPageState state) {
        _state = state;
        await state.GetResult();
    }

    internal void Back() {
        _state.CompleteWithClose();
    }
}

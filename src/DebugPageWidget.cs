/*
 * Builds the debug screen: a header whose back arrow reaches the controller, a multiline text box
 * listing notification reactions and scheduled local notifications, a button that schedules a test
 * reminder, and a tappable row that toggles the scanner annotation flag. The body is a padded
 * vertical stack inside a scroll view, which sits under the header in a vertical grid.
 */
using System.Linq;
using Misalio;
using Misalio.Core.Models;
using Misalio.Core.Services;
using Services;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages; 

internal class DebugPageWidget : DefaultPageWidgetBase {
    public DebugPageController Listener;
    private readonly MisalioServicesContainer _servicesContainer;

    public DebugPageWidget(MisalioServicesContainer servicesContainer) : base(servicesContainer.ImageRepository, servicesContainer.PlatformInfo) {
        _servicesContainer = servicesContainer;
        var imageRepository = servicesContainer.ImageRepository;
        var safeAreaTop = (float)servicesContainer.PlatformInfo.SafeAreaInsetsTop;
        
        var border = new BorderWidget {
            FillColor = (244, 244, 244)
        };
        
        var headerWidget = new DefaultWhiteTopMenuWidget(imageRepository, safeAreaTop) {
            Title = "Debug",
            BackArrowAction = () => {
                // Listener is assigned after construction, so the null check turns a back tap made
                // before that into a no-op.
                Listener?.Back();
            }
        };

        // The text is filled once, here: each reaction and each scheduled notification becomes one
        // line, and the empty object array starts the chain so both sequences can be concatenated
        // as objects.
        var reminderNotificationTable = new TextMultilineInputWidget {
            Text = string.Join("\n", new object[0]
                .Concat(servicesContainer.Notifications.NotificationReactions)
                .Concat(servicesContainer.Notifications.ScheduledLocalNotifications)),
            Height = 300
        };

        var sendTestReminderButton = SecondaryButton(
            "SEND TEST REMINDER", 
            SendTestReminder
        );

        var showScannerAnnotationCheckbox = new CheckboxImageWidget {
            ImageSize = (24, 24),
            TrueImage = imageRepository.GetImage("checkbox_yes.png"),
            FalseImage = imageRepository.GetImage("checkbox_no.png"),
            Constraints = { Size = (24, 24) }
        };
        // The checkbox starts from the current static flag, so a newly built page shows the value
        // set earlier in the process.
        showScannerAnnotationCheckbox.Checked.Value = DebugConfig.ShowScannerAnnotation;

        var showScannerAnnotationLabel = new TextWidget {
            Text = "Show Scanner Annotation",
            HorizontalTextAlignment = TextAlignment.Start
        };

        var showScannerAnnotationRow = new HorizontalGridWidget {
            Spacing = 8,
            Widgets = (showScannerAnnotationCheckbox, showScannerAnnotationLabel),
            Constraints = { Height = 32 }
        };
        // The whole row is the tap target; the flag is flipped first and the checkbox is then set
        // from it, which keeps the two in step.
        showScannerAnnotationRow.Gestures.Add(new DefaultButtonGesture(showScannerAnnotationRow) {
            Click = () => {
                DebugConfig.ShowScannerAnnotation = !DebugConfig.ShowScannerAnnotation;
                showScannerAnnotationCheckbox.Checked.Value = DebugConfig.ShowScannerAnnotation;
            }
        });

        var footerWidget = new TextWidget {
            Text = "----",
            Constraints = { Height = 38 }
        };
        
        var topStack = new VerticalStackWidget {
            Padding = 15,
            Spacing = 15,
            Widgets = (
                reminderNotificationTable,
                sendTestReminderButton, 
                showScannerAnnotationRow,
                footerWidget
            ),
            Gestures = { 
                new UnfocusGesture(UnfocusAll)
            }
        };

        var scroll = new ScrollWidget {
            Content = topStack
        };

        var content = new VerticalGridWidget {
            Widgets = (headerWidget, scroll)
        };

        // _loading and _noInternet come from the base class and are listed after the page content.
        Widgets = (border, content, _loading, _noInternet);
    }

    /// <summary>
    /// Schedules a local notification due 30 seconds after the call, carrying a reminder_action
    /// pair whose value is cart_abandoned.
    /// </summary>
    internal void SendTestReminder() {
        var request = new LocalNotificationRequest(
            "test_local_notification",
            "Test local notification",
            "Local notification for test 'cart_abandoned'",
            System.DateTimeOffset.Now.AddSeconds(30),
            ("reminder_action", "cart_abandoned")
        );
        _servicesContainer.Notifications.Schedule(request);
    }

    private static ButtonWidget SecondaryButton(string title, System.Action action) {
        return new ButtonWidget {
            StyleId = "Secondary",
            Text = title,
            Constraints = { Height = 46 },
            ClickAction = () => {
                // The wrapped action is called when the button is clicked, not when the button is
                // built.
                action();
            } 
        };
    }
}

/*
 * Builds one row of the order details list from data read once in the constructor. The row has the
 * cover on the left, the title and its price above ISBN13 and ISBN10 lines, and the quantity and
 * condition below, with a faint divider one unit high along the bottom.
 */
using Misalio.Core.Models;
using Misalio.Core.Services;
using Misalio.Model;
using Services;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages; 

internal class OrderDetailsItemWidget : OverflowWidget {
    public OrderDetailsItemWidget(
        ImageRepository imageRepository, 
        BookDescription desc,
        CartItem2 item,
        double price
    ) {
        // Long titles are cut with an ellipsis so they stay on the line beside the price.
        var title = new TextWidget {
            Text = desc.Title,
            Font = imageRepository.OpenSans600,
            FontSize = 16,
            Ellipsize = true,
            HorizontalTextAlignment = TextAlignment.Start
        };
        
        var priceWidget = new TextWidget {
            Text = AKUtils2.ToUsdString(price),
            Font = imageRepository.OpenSans600,
            FontSize = 16,
            Constraints = { UseActualWidth = true }
        };
        priceWidget.AutoHug();
        
        var titleGrid = new HorizontalGridWidget {
            Widgets = (title, priceWidget)
        };
        
        var textGrid = new VerticalGridWidget {
            Spacing = 3,
            Widgets = (titleGrid, new KeyValuePairWidget {
                LabelText = "ISBN13",
                ValueText = item.ISBN13.Value
            }, new KeyValuePairWidget {
                LabelText = "ISBN10",
                ValueText = desc.ISBN10
            })
        };
        
        var cover = new ImageWithAutoLoadWidget(imageRepository) {
            ImageUrl = desc.ImageUrl, 
            Constraints = { Width = 62 }
        };

        var bookGrid = new HorizontalGridWidget {
            Spacing = 10,
            Widgets = (cover, textGrid),
            Constraints = { Height = 78 }
        };

        var detailsGrid = new VerticalGridWidget {
            Spacing = 2,
            Widgets = (new KeyValuePairWidget {
                LabelText = "Quantity",
                ValueText = item.Quantity.ToString()
            }, new KeyValuePairWidget {
                LabelText = "Condition",
                ValueText = item.Condition.ToHumanString()
            })
        };
        
        var mainStack = new VerticalGridWidget {
            Spacing = 10,
            Widgets = (bookGrid, detailsGrid),
            Padding = (0, 0, 0, 24)
        };

        // The divider is pinned to the bottom edge, one unit high, in black at alpha 25 out of
        // 255.
        var border = new BorderWidget {
            Constraints = { Bottom = 0, Height = 1 },
            FillColor = (0, 0, 0, 25)
        };
        
        Widgets = (mainStack, border);
        
        // The row has a fixed height of 149, so everything above must fit inside it; the book grid
        // alone takes a fixed 78.
        Constraints.Height = 149;
    }
}

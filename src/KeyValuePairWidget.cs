/*
 * Shows a label and its value on one line, both left-aligned at size 14, with the label in a
 * lighter text color.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages; 

internal class KeyValuePairWidget : OverflowWidget {
    private readonly TextWidget _label;
    private readonly TextWidget _value;

    public string LabelText {
        // The label is write-only and gets its suffix here, so "ISBN13" is shown as "ISBN13: ";
        // until it is set, the label shows only ": ".
        set => _label.Text = value + ": ";
    }
    
    public string ValueText {
        get => _value.Text;
        set => _value.Text = value;
    }

    public KeyValuePairWidget() {
        _label = new TextWidget {
            Text = ": ",
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 14,
            TextColor = ImageRepository.ColorBlackText40
        };
        _label.AutoHug();

        _value = new TextWidget {
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 14,
            TextColor = ImageRepository.ColorBlackText80
        };
        _value.AutoHug();

        var horizontalStackWidget = new HorizontalStackWidget {
            Widgets = (_label, _value),
            Constraints = { Left = 0 }
        };
        
        Widgets = horizontalStackWidget;
    }
}

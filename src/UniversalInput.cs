/*
 * Assembles a rounded input field with an optional label above it and an optional arrow or text
 * button on the right. It returns a UniversalInputWidget whose Text and Focused members work
 * through delegates on whichever inner widget was built. The With methods only set fields and
 * return the builder for chaining, and Build reads those fields once, so later With calls leave
 * widgets already built unchanged. Editable mode uses a text input; read-only mode uses a text
 * widget, paired with a grey hint when a hint is set.
 */
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages;

internal class UniversalInputBuilder {
    /// <summary>
    /// The input stays read-only unless WithEditableInput is called.
    /// </summary>
    private bool _isReadonlyInput = true;
    private string _labelText;
    private string _hintText;
    /// <summary>
    /// Holds the action, label and color; a null action means no right button is built.
    /// </summary>
    private (System.Action, string, RgbaColor) _rightAction;
    private System.Action _arrowAction;
    private readonly ImageRepository _imageRepository;

    public UniversalInputBuilder(ImageRepository imageRepository) {
        _imageRepository = imageRepository;
    }

    public UniversalInputBuilder WithLabel(string value) {
        _labelText = value;
        return this;
    }

    public UniversalInputBuilder WithHint(string value) {
        _hintText = value;
        return this;
    }    
    
    public UniversalInputBuilder WithEditableInput() {
        _isReadonlyInput = false;
        return this;
    }

    public UniversalInputBuilder WithReadOnlyInput() {
        _isReadonlyInput = true;
        return this;
    }
    
    public UniversalInputBuilder WithRightAction(string label, System.Action action) {
        return WithRightAction(label, ImageRepository.ColorBlueMain, action);
    }

    public UniversalInputBuilder WithRightAction(string label, RgbaColor color, System.Action action) {
        _rightAction = (action, label, color);
        // Setting a right action clears any arrow, but an arrow set later with WithArrowDown wins,
        // because Build checks the arrow first.
        _arrowAction = null;
        return this;
    }
    
    public UniversalInputBuilder WithArrowDown(System.Action action) {
        _arrowAction = action;
        return this;
    }
    
    public UniversalInputWidget Build() {
        AWidget input = null;
        System.Func<string> getInputText;
        System.Action<string> setInputText;
        System.Action<bool> setInputFocused;
        
        // In editable mode, text and focus go straight to the text input, and the hint is passed
        // to that input.
        if (!_isReadonlyInput) {
            var textInput = new TextInputWidget {
                TextColor = ImageRepository.ColorBlackText80,
                Hint = _hintText,
                FontSize = 16,
                Font = _imageRepository.OpenSans400
            };

            getInputText = () => textInput.Text;
            setInputText = it => textInput.Text = it;
            setInputFocused = it => textInput.Focused = it;
            
            input = textInput;
        } else {
            var text = new TextWidget {
                TextColor = ImageRepository.ColorBlackText80,
                FontSize = 16,
                Font = _imageRepository.OpenSans400,
                HorizontalTextAlignment = TextAlignment.Start,
                Ellipsize = true
            };

            if (string.IsNullOrEmpty(_hintText)) {
                getInputText = () => text.Text;
                setInputText = s => text.Text = s;
                // Read-only text cannot take focus, so setting Focused on the result does nothing.
                setInputFocused = null;
                
                input = text;
            } else {
                var hint = new TextWidget {
                    Text = _hintText,
                    TextColor = ImageRepository.ColorBlackText40,
                    FontSize = 16,
                    Font = _imageRepository.OpenSans400,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Ellipsize = true
                };
                
                getInputText = () => text.Text;
                setInputText = s => {
                        text.Text = s;
                        // The hint shows only while the text is null or empty, so setting "" makes
                        // it appear again.
                        hint.Visible = string.IsNullOrEmpty(s);
                    };
                setInputFocused = null;
                
                input = new OverflowWidget {
                    Widgets = (hint, text)
                };
            }
        }

        AWidget rightInput = null;
        
        // Only one right-side control is built: the arrow first, then the right action, otherwise
        // the bare input.
        if (_arrowAction != null) {
            var arrow = new ImageWidget {
                Image = _imageRepository.GetImage("arrow_down.png"),
                Constraints = { Size = (20, 20) }
            };

            var gridWidget = new HorizontalGridWidget {
                Spacing = 10,
                Widgets = (input, arrow)
            };

            // A tap anywhere on the input or the arrow runs the arrow action.
            gridWidget.Gestures.Add(new DefaultButtonGesture(gridWidget) { Click = _arrowAction });
            
            rightInput = gridWidget;
        } else if (_rightAction.Item1 != null) {
            var button = new ButtonWidget {
                HorizontalTextAlignment = TextAlignment.End,
                Text = _rightAction.Item2,
                TextColor = _rightAction.Item3,
                Constraints = { Width = 70 }
            };
            // The right action runs through the button's command.
            button.Command.Add(_rightAction.Item1);

            rightInput = new HorizontalGridWidget {
                Spacing = 10,
                Widgets = (input, button)
            };
        } else {
            rightInput = input;
        }

        // Insets the field contents by 10 on the left and the right.
        rightInput.Constraints.LeftRight = 10;
        
        // Provides the rounded background drawn behind the field; no click action is set on it
        // here.
        var mainButton = new ButtonWidget {
            BorderRadius = 6,
            BorderFillColor = ImageRepository.ColorBlue_f2f5fa
        };

        var mainButtonOverflow = new OverflowWidget {
            Widgets = (mainButton, rightInput)
        };

        var content = new UniversalInputWidget(getInputText, setInputText, setInputFocused);
        
        if (!string.IsNullOrEmpty(_labelText)) {
            var label = new TextWidget {
                Text = _labelText,
                TextColor = ImageRepository.Color7d8d97,
                FontSize = 12,
                Font = _imageRepository.OpenSans600,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                Constraints = { Top = 0, Height = 20 }
            };
            
            // The label is 20 high and followed by a gap of 2, which puts the field at 22, so the
            // total height of 68 is 22 plus the usual 46.
            mainButtonOverflow.Constraints.Top = 22;
            
            content.Constraints.Height = 68;
            content.Widgets = (label, mainButtonOverflow);
        } else {
            content.Constraints.Height = 46;
            content.Widgets = mainButtonOverflow;
        }

        return content;
    }
    
}

internal class UniversalInputWidget : OverflowWidget {
    public string Text {
        // Reads through the delegate chosen in Build, so it always returns the current text of the
        // inner widget.
        get => _getInputText.Invoke();
        set => _setInputText.Invoke(value);
    }

    public bool Focused {
        // Write-only; it does nothing in read-only mode, where Build passes no focus delegate.
        set => _setInputFocused?.Invoke(value);
    }

    private System.Func<string> _getInputText;
    private System.Action<string> _setInputText;
    private readonly System.Action<bool> _setInputFocused;

    public UniversalInputWidget(
        System.Func<string> getInputText, 
        System.Action<string> setInputText, 
        System.Action<bool> setInputFocus
        ) {
        _getInputText = getInputText;
        _setInputText = setInputText;
        _setInputFocused = setInputFocus;
    }
}

/*
 * Lays child widgets side by side at the widget's full height and scrolls them with horizontal
 * drags. Layout reruns whenever the children, size, Shift or spacing change. The nested gesture
 * turns each drag into a clamped change of Shift, and that change triggers Layout again.
 */
using System;
using Widgets.Core;

namespace CalroVio.NewPages; 

internal class HorizontalScrollWidget : ContainerWidget {
    private float _contentWidth;
    public float Spacing { get => SpacingValue.Value; set => SpacingValue.Value = value; }
    public readonly BindableValue<float> SpacingValue = new BindableValue<float>(0f);
    public readonly BindableValue<float> Shift = new BindableValue<float>(0f);

    public HorizontalScrollWidget() {
        WidgetsValue.Subscribe(Layout);
        SizeValue.Subscribe(Layout);
        Shift.Subscribe(Layout);
        SpacingValue.Subscribe(Layout);
        Gestures.Add(new ScrollGesture(this));
    }

    private void Layout() {
        _contentWidth = 0;

        var offset = 0f;

        var shift = Shift.Value;
        var height = Height;
        var spacing = Spacing;
        foreach (var widget in Widgets) {
            widget.Height = height;
            widget.Position = (offset - shift, 0);
            offset += widget.Width;

            // Content width ends at the last child's right edge and leaves out the trailing
            // spacing: widths 100 and 50 with spacing 10 give offsets 0 and 110 and a content
            // width of 160.
            _contentWidth = offset;
            
            offset += spacing;
        }
    }

    private class ScrollGesture : AGesture {
        private readonly HorizontalScrollWidget _widget;
        private bool _down;
        private float _downX;

        public ScrollGesture(HorizontalScrollWidget widget) {
            _widget = widget;
        }

        public override void OnEvent(AGestureEvent gestureEvent) {
            switch (gestureEvent) {
                case FingerDownEvent fe:
                    _down = true;
                    _downX = fe.X;
                    break;
                case FingerMoveEvent me when _down:
                    // Shift stays between 0 and the content width minus the visible width, and
                    // dragging left raises it; for example, Shift 20 and a move from x 300 to 280
                    // give a new Shift of 40.
                    var shiftLimit = _widget._contentWidth - _widget.Width;
                    if (shiftLimit <= 0) {
                        _widget.Shift.Value = 0;
                    } else {
                        var delta = me.X - _downX;
                        _widget.Shift.Value = Math.Max(0, Math.Min(shiftLimit, _widget.Shift.Value - delta));
                    }

                    // Moving the anchor to the current position makes each move event apply only
                    // its own step.
                    _downX = me.X;
                    
                    break;
                case FingerUpEvent:
                case FingerCancelEvent:
                    _down = false;
                    break;
            }
        }
    }
}

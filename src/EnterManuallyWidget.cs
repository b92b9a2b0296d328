/*
 * Implements a bottom sheet for typing an ISBN by hand. Input text is filtered to digits and x/X,
 * cut to 13 characters, and passed to the textChanged callback. A clear button appears while there
 * is text, and the "978" and "X" buttons insert those strings into the input. A nested swipe
 * gesture drags the sheet down by changing Constraints.Bottom and hides it past a threshold; each
 * visibility change resets that offset.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Widgets.Core;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    internal class EnterManuallyWidget : OverflowWidget
    {
        private readonly Action<string> _textChanged;
        private readonly TextInputWidget _input;
        private readonly ButtonWidget _clear;

        public bool Focused
        {
            get { return _input.Focused; }
            set { _input.Focused = value; }
        }

        public EnterManuallyWidget(ImageRepository imageRepository, Action<string> textChanged)
        {
            _textChanged = textChanged;
            // The Bottom of -6 pushes the white back's lower rounded corners below the sheet's
            // bottom edge.
            var popupContainer = new BorderWidget
            {
                FillColor = (255, 255, 255),
                Radius = 6,
                Constraints = { Bottom = -6 }
            };
            var swipeLine = new BorderWidget
            {
                FillColor = 51u,
                Radius = 3,
                Constraints = { Size = (48, 5), Top = 8 }
            };
            var subject = new TextWidget
            {
                Text = "Enter ISBN manually",
                StyleId = "600",
                FontSize = 20,
                Constraints = { Height = 27 }
            };
            var inputBack = new BorderWidget
            {
                FillColor = ImageRepository.ColorBlueSecondary,
                Radius = 6
            };
            _input = new TextInputWidget
            {
                Hint = "Enter ISBN",
                FontSize = 16,
                InputType = TextInputWidget.InputTypes.Number,
                Constraints = { LeftRight = 10 }
            };
            // Every text change, including those made by the clear and shortcut buttons, goes
            // through OnTextChanged.
            _input.TextValue.Add(OnTextChanged);
            _clear = new ButtonWidget
            {
                Visible = false,
                TextColor = (255, 255, 255),
                Icon = imageRepository.GetImage("clear_all_text.png"),
                IconSize = (40, 40),
                BorderRadius = 6,
                Constraints = { Right = 0, Size = (40, 40) }
            };
            _clear.Command.Add(OnClearTextCommand);
            var inputLayout = new OverflowWidget
            {
                Widgets = (inputBack, _input, _clear)
            };
            var bt978 = new ButtonWidget
            {
                Text = "978",
                TextColor = ImageRepository.ColorBlueMain,
                BorderRadius = 6,
                BorderStrokeThickness = 2,
                BorderStrokeColor = ImageRepository.ColorBlue_d4e8fe
            };
            // Inserted text passes through the same filter as typed text, so it can be cut by the
            // 13-character limit.
            bt978.Command.Add(() => _input.InsertText("978"));
            var btX = new ButtonWidget
            {
                Text = "X",
                TextColor = ImageRepository.ColorBlueMain,
                BorderRadius = 6,
                BorderStrokeThickness = 2,
                BorderStrokeColor = ImageRepository.ColorBlue_d4e8fe
            };
            btX.Command.Add(() => _input.InsertText("X"));
            var btBox = new HorizontalGridWidget
            {
                Spacing = 8,
                Widgets = (bt978, btX)
            };
            var colWrap = new VerticalGridWidget
            {
                Padding = (24, 29, 24, 24),
                Spacing = 16,
                Widgets = (subject, inputLayout, btBox)
            };
            Gestures.Add(new SwipeDownGesture(this));

            Widgets = (popupContainer, swipeLine, colWrap);
            // The sheet is pinned to the bottom at a height of 204; the swipe gesture lowers
            // Bottom below 0 while dragging.
            Constraints.Bottom = 0;
            Constraints.Height = 204;

            VisibleValue.Subscribe(OnVisibleChanged);
        }

        /// <summary>
        /// Runs on both showing and hiding, so the sheet always reappears at its resting place.
        /// </summary>
        private void OnVisibleChanged()
        {
            Constraints.Bottom = 0;
        }

        private void OnClearTextCommand()
        {
            // Clearing leads OnTextChanged to hide the button and report "".
            _input.Text = "";
        }

        /// <summary>
        /// The work runs after a 1 ms delay rather than inside the change notification, so
        /// rewriting _input.Text happens outside it.
        /// </summary>
        private async void OnTextChanged(string v)
        {
            await Task.Delay(1);
            if (string.IsNullOrEmpty(v))
            {
                _clear.Visible = false;
                _textChanged("");
                return;
            }
            _clear.Visible = true;
            // Filters the text; for example, "978-0-12" becomes "978012".
            var next = new string(v.Where(c => char.IsDigit(c) || c == 'x' || c == 'X').Take(13).ToArray());
            if (next != v)
            {
                (var f, var t) = _input.Selection;
                _input.Text = next;
                // The selection is clamped to the shorter text; for example, a caret at 8 in
                // "978-0-12" moves to 6.
                _input.Selection = (Math.Min(f, next.Length), Math.Min(t, next.Length));
            }
            // Called with the filtered text even when nothing changed; empty input is passed on as
            // "" above.
            _textChanged(next);
        }

        private class SwipeDownGesture : AGesture
        {
            private readonly EnterManuallyWidget _owner;
            /// <summary>
            /// _down marks a press in progress. Move, up and cancel events are ignored without it.
            /// </summary>
            private bool _down;
            private float _downY;
            private float _bottom;

            public SwipeDownGesture(EnterManuallyWidget owner) : base()
            {
                this._owner = owner;
            }

            public override void OnEvent(AGestureEvent gestureEvent)
            {
                switch (gestureEvent)
                {
                    case FingerDownEvent fe:
                        _down = true;
                        _downY = fe.Y;
                        // Records where the press started and the sheet's offset at that moment,
                        // treating an unset Bottom as 0.
                        _bottom = _owner.Constraints.Bottom ?? 0;
                        break;
                    case FingerMoveEvent me when _down:
                        // Only a downward drag moves the sheet; it never rises above its place.
                        _owner.Constraints.Bottom = _bottom - Math.Max(0, me.Y - _downY);
                        break;
                    case FingerUpEvent fe when _down:
                        _down = false;
                        // A release past a third of the sheet's height hides it, leaving the offset
                        // for OnVisibleChanged to reset; a shorter drag puts it back.
                        if (fe.Y - _downY > _owner.Height / 3)
                        {
                            _owner.Visible = false;
                        }
                        else
                        {
                            _owner.Constraints.Bottom = _bottom;
                        }
                        break;
                    // A cancelled drag always puts the sheet back at its offset from the start of
                    // the press.
                    case FingerCancelEvent when _down:
                        _down = false;
                        _owner.Constraints.Bottom = _bottom;
                        break;
                }
            }
        }
    }
}

// Stand-in for the app's widget framework (Widgets.Core): plain state and the few behaviours the
// app's pages rest on; no rendering, animation or layout engine.
using System.Collections;
using System.Collections.Immutable;

namespace Widgets.Core;

public class BindableValue<T>(T initial) {
    private T _value = initial;
    private event Action<T> Changed;

    public T Value {
        get => _value;
        set {
            if (EqualityComparer<T>.Default.Equals(_value, value)) return;
            _value = value;
            Changed?.Invoke(value);
        }
    }

    public void Add(Action<T> action) => Changed += action;
    public void Subscribe(Action action) => Changed += _ => action();
}

public readonly record struct Vector2(float X, float Y) {
    public static implicit operator Vector2((float x, float y) v) => new(v.x, v.y);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2 operator *(Vector2 a, float k) => new(a.X * k, a.Y * k);
    public Vector2 Rotate90() => new(-Y, X);
    public override string ToString() => $"({X:0.#}, {Y:0.#})";
}

public readonly record struct RgbaColor(byte R, byte G, byte B, byte A = 255) {
    public static implicit operator RgbaColor((int r, int g, int b) c) => new((byte)c.r, (byte)c.g, (byte)c.b);
    public static implicit operator RgbaColor((int r, int g, int b, int a) c) => new((byte)c.r, (byte)c.g, (byte)c.b, (byte)c.a);
    /// <summary>Packed as 0xRRGGBB, opaque.</summary>
    public static implicit operator RgbaColor(uint c) => new((byte)(c >> 16), (byte)(c >> 8), (byte)c);
    public override string ToString() => $"#{R:x2}{G:x2}{B:x2}{A:x2}";
}

public readonly record struct Thickness(float Left, float Top, float Right, float Bottom) {
    public static implicit operator Thickness(float all) => new(all, all, all, all);
    public static implicit operator Thickness((float l, float t, float r, float b) v) => new(v.l, v.t, v.r, v.b);
}

public class Font(string name) {
    public string Name => name;

    /// <summary>Estimates the size from the longest line's length and the number of lines.</summary>
    public (float, float) MeasureText(string text, float FontSize) {
        var lines = (text ?? "").Split('\n');
        // Every character counts as 0.55 of the font size, so "abc" at size 10 measures 16.5 by
        // 13, whereas real text measurement depends on each glyph's own width.
        return (lines.Max(l => l.Length) * FontSize * 0.55f, lines.Length * FontSize * 1.3f);
    }
}

public class Image(string name, byte[] data) {
    public string Name => name;
    public byte[] Data => data;
}

/// <summary>The children of a container: one widget, a tuple of them, or an immutable list.</summary>
public class WidgetList(IEnumerable<AWidget> widgets) : IEnumerable<AWidget> {
    private readonly List<AWidget> _widgets = widgets.ToList();
    public IEnumerator<AWidget> GetEnumerator() => _widgets.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public static implicit operator WidgetList(AWidget a) => new([a]);
    public static implicit operator WidgetList((AWidget, AWidget) t) => new([t.Item1, t.Item2]);
    public static implicit operator WidgetList((AWidget, AWidget, AWidget) t) => new([t.Item1, t.Item2, t.Item3]);
    public static implicit operator WidgetList((AWidget, AWidget, AWidget, AWidget) t) => new([t.Item1, t.Item2, t.Item3, t.Item4]);
    public static implicit operator WidgetList((AWidget, AWidget, AWidget, AWidget, AWidget) t) => new([t.Item1, t.Item2, t.Item3, t.Item4, t.Item5]);
    public static implicit operator WidgetList(ImmutableList<AWidget> list) => new(list);
}

public static class WidgetExtensions {
    public static bool EqualsEpsilon(this float a, float b) => Math.Abs(a - b) < 1e-4f;
    public static ImmutableList<T> ToImmutableList<T>(this IEnumerable<T> items) => ImmutableList.CreateRange(items);
}

public class Constraints(AWidget owner) {
    private float? _width, _height;
    public float? Left { get; set; }
    public float? Right { get; set; }
    public float? Top { get; set; }
    public float? Bottom { get; set; }
    public bool UseActualWidth { get; set; }
    public bool UseActualHeight { get; set; }
    public float LeftRight { set => Left = Right = value; }

    public float? Width {
        get => _width;
        set { _width = value; if (value is float w) owner.Width = w; }
    }

    public float? Height {
        get => _height;
        set { _height = value; if (value is float h) owner.Height = h; }
    }

    public Vector2 Size { set { Width = value.X; Height = value.Y; } }

    public bool TryGetWidth(out float width) { width = _width ?? 0; return _width.HasValue; }
    public bool TryGetHeight(out float height) { height = _height ?? 0; return _height.HasValue; }
}

public abstract class AWidget {
    public readonly BindableValue<bool> VisibleValue = new(true);
    public readonly BindableValue<Vector2> PositionValue = new(default);
    public readonly BindableValue<Vector2> SizeValue = new(default);

    protected AWidget() { Constraints = new Constraints(this); }

    public AWidget Parent { get; internal set; }
    public Constraints Constraints { get; }
    public List<AGesture> Gestures { get; } = [];
    public string StyleId { get; set; }
    public bool Visible { get => VisibleValue.Value; set => VisibleValue.Value = value; }
    public Vector2 Position { get => PositionValue.Value; set => PositionValue.Value = value; }
    public Vector2 Size { get => SizeValue.Value; set => SizeValue.Value = value; }
    public float X { get => Position.X; set => Position = (value, Y); }
    public float Y { get => Position.Y; set => Position = (X, value); }
    public float Width { get => Size.X; set => Size = (value, Height); }
    public float Height { get => Size.Y; set => Size = (Width, value); }
    public virtual IEnumerable<AWidget> Children => [];
}

public class ContainerWidget : AWidget {
    public readonly BindableValue<WidgetList> WidgetsValue = new(new([]));

    public ContainerWidget() {
        WidgetsValue.Add(list => { foreach (var w in list) w.Parent = this; });
    }

    public WidgetList Widgets { get => WidgetsValue.Value; set => WidgetsValue.Value = value; }
    public override IEnumerable<AWidget> Children => Widgets;
}

public abstract class AGestureEvent(float x, float y) {
    public float X => x;
    public float Y => y;
}

public class FingerDownEvent(float x, float y) : AGestureEvent(x, y);
public class FingerMoveEvent(float x, float y) : AGestureEvent(x, y);
public class FingerUpEvent(float x, float y) : AGestureEvent(x, y);
public class FingerCancelEvent(float x, float y) : AGestureEvent(x, y);

public abstract class AGesture {
    public abstract void OnEvent(AGestureEvent gestureEvent);
}

/// <summary>Calls Click when a finger that went down on the widget is lifted.</summary>
public class DefaultButtonGesture(AWidget widget) : AGesture {
    private bool _down;
    public AWidget Widget => widget;
    public Action Click { get; set; }

    public override void OnEvent(AGestureEvent gestureEvent) {
        if (gestureEvent is FingerUpEvent && _down) Click?.Invoke();
        _down = gestureEvent is FingerDownEvent or FingerMoveEvent;
    }
}

public class UnfocusGesture(Action unfocus) : AGesture {
    public override void OnEvent(AGestureEvent gestureEvent) {
        if (gestureEvent is FingerDownEvent) unfocus();
    }
}

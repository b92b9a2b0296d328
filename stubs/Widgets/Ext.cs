// Stand-in for the app's widget framework (Widgets.Ext): the concrete widgets as plain state;
// OverflowWidget.Layout places children from their constraints, nothing is rendered.
using Widgets.Core;

namespace Widgets.Ext;

public enum TextAlignment { Start, Leading, Center, End }
public enum ImageAlignment { AspectFit }

public class OverflowWidget : ContainerWidget {
    /// <summary>Places each child inside this widget's size: between its two set sides, else at
    /// its own size (Width/Height or UseActual...) from the set side, else centred; a child with
    /// neither fills this widget.</summary>
    public void Layout() {
        foreach (var child in Widgets) {
            var c = child.Constraints;
            var (x, w) = Place(c.Left, c.Right, c.UseActualWidth || c.Width.HasValue, child.Width, Width);
            child.Width = w;
            var (y, h) = Place(c.Top, c.Bottom, c.UseActualHeight || c.Height.HasValue, child.Height, Height);
            child.Size = (w, h);
            child.Position = (x, y);
        }
    }

    private static (float, float) Place(float? start, float? end, bool own, float ownLength, float total) {
        var length = start.HasValue && end.HasValue ? total - start.Value - end.Value : own ? ownLength : total;
        return (start ?? (end.HasValue ? total - end.Value - length : (total - length) / 2), length);
    }
}

public class StackWidget : ContainerWidget {
    public float Spacing { get; set; }
    public Thickness Padding { get; set; }
}

public class HorizontalGridWidget : StackWidget;
public class VerticalGridWidget : StackWidget;
public class HorizontalStackWidget : StackWidget;
public class VerticalStackWidget : StackWidget;

public class ScrollWidget : AWidget {
    private AWidget _content;

    public AWidget Content {
        get => _content;
        set { _content = value; value.Parent = this; }
    }

    public override IEnumerable<AWidget> Children => [_content];
}

public class BorderWidget : AWidget {
    public float Radius { get; set; }
    public RgbaColor FillColor { get; set; }
}

public class TextWidget : AWidget {
    public string Text { get; set; }
    public RgbaColor TextColor { get; set; }
    public Font Font { get; set; }
    public float FontSize { get; set; }
    public bool Multiline { get; set; }
    public bool Ellipsize { get; set; }
    public TextAlignment HorizontalTextAlignment { get; set; }
    public TextAlignment VerticalTextAlignment { get; set; }

    /// <summary>Sizes the widget to its text.</summary>
    public void AutoHug() => Constraints.UseActualWidth = true;
}

public class ButtonWidget : TextWidget {
    public readonly List<Action> Command = [];
    public Action ClickAction { get; set; }
    public Image Icon { get; set; }
    public Vector2 IconSize { get; set; }
    public float BorderRadius { get; set; }
    public RgbaColor BorderFillColor { get; set; }
    public float BorderStrokeThickness { get; set; }
    public RgbaColor BorderStrokeColor { get; set; }
}

public class TextInputWidget : TextWidget {
    public enum InputTypes { Text, Number }

    public readonly BindableValue<string> TextValue = new("");
    public string Hint { get; set; }
    public bool Focused { get; set; }
    public InputTypes InputType { get; set; }
    public (int, int) Selection { get; set; }

    public new string Text {
        get => TextValue.Value;
        set { TextValue.Value = value ?? ""; Selection = (TextValue.Value.Length, TextValue.Value.Length); }
    }

    /// <summary>Replaces the selection with the text and puts the caret after it.</summary>
    public void InsertText(string text) {
        var (from, to) = Selection;
        var caret = from + text.Length;
        Text = Text[..from] + text + Text[to..];
        Selection = (caret, caret);
    }
}

public class TextMultilineInputWidget : TextInputWidget;

public class ImageWidget : AWidget {
    public Image Image { get; set; }
    public ImageAlignment ImageAlignment { get; set; }
}

public class CheckboxImageWidget : AWidget {
    public readonly BindableValue<bool> Checked = new(false);
    public Vector2 ImageSize { get; set; }
    public Image TrueImage { get; set; }
    public Image FalseImage { get; set; }
}

public abstract record AVisualUnit;
public record Polyline(params Vector2[] Points);
public record ShapeUnit(Vector2 Origin, RgbaColor Color, Polyline[] Lines) : AVisualUnit;
public record RectUnit(Vector2 At, Vector2 Size, RgbaColor Color) : AVisualUnit;
public record LineUnit(Vector2 From, Vector2 To, float Thickness, RgbaColor Color) : AVisualUnit;
public record TextUnit(Vector2 At, RgbaColor Color, string Text) : AVisualUnit;

/// <summary>Keeps what is drawn on it in Units.</summary>
public class DrawHelper(float width, float height, IList<AVisualUnit> units = null) {
    public float Width => width;
    public float Height => height;
    public IList<AVisualUnit> Units { get; } = units ?? new List<AVisualUnit>();

    protected virtual Vector2 Map(Vector2 point) => point;
    protected virtual Vector2 MapSize(Vector2 size) => size;

    public void FillRect(float x, float y, float w, float h, RgbaColor color) => Units.Add(new RectUnit(Map((x, y)), MapSize((w, h)), color));
    public void DrawLine(float x1, float y1, float x2, float y2, float thickness, RgbaColor color) => Units.Add(new LineUnit(Map((x1, y1)), Map((x2, y2)), thickness, color));
    public void DrawText(float x, float y, RgbaColor color, string text) => Units.Add(new TextUnit(Map((x, y)), color, text));
}

/// <summary>Draws into another helper's units through a point and a size transform.</summary>
public class CustomTransformedDrawHelper(DrawHelper target, float width, float height, Func<Vector2, Vector2> transform, Func<Vector2, Vector2> sizeTransform)
    : DrawHelper(width, height, target.Units) {
    protected override Vector2 Map(Vector2 point) => transform(point);
    protected override Vector2 MapSize(Vector2 size) => sizeTransform(size);
}

public class CanvasWidget : AWidget {
    public Action<DrawHelper> DrawFunc { get; set; }
    public IList<AVisualUnit> Drawn { get; private set; } = [];

    public void InvalidateVisual() {
        var helper = new DrawHelper(Width, Height);
        DrawFunc?.Invoke(helper);
        Drawn = helper.Units;
    }
}

public class CanvasExWidget : CanvasWidget;

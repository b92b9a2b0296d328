// Stand-in for the app's widget framework (Widgets.Camera): the camera preview takes its frames
// from the phone stand-in, there is no camera or detector.
using Widgets.Core;

namespace Widgets.Camera;

public enum CameraScannerWidgetMode { Barcode, Text, Both }

public record Barcode(string Value, Vector2 P1, Vector2 P2, Vector2 P3, Vector2 P4);
public record TextBlock(string Text, Vector2 P1, Vector2 P2, Vector2 P3, Vector2 P4);
public record DetectorResult(int CameraHeight, List<Barcode> Barcodes, List<TextBlock> TextBlocks);

public record FrameResult(int PreviewWidth, int PreviewHeight, DetectorResult DetectorResult) {
    public (int, int) GetPreviewSize() => (PreviewWidth, PreviewHeight);
}

public class CameraScannerWidget : AWidget {
    public readonly BindableValue<FrameResult> FrameValue = new(null);
    public bool Torch { get; set; }
    public CameraScannerWidgetMode ScanMode { get; set; }
}

/*
 * Exercises the scanner widgets directly, without an App: the manual ISBN sheet's input filtering
 * and swipe-to-hide gesture, and how the camera view is sized and dimmed around its scan square on
 * a 360 by 760 screen.
 */
using CalroVio;
using CalroVio.NewPages;
using Widgets.Camera;
using Widgets.Core;
using Widgets.Ext;

namespace Tests;

public class ScannerTests
{
    private readonly ImageRepository _images = new();

    [Fact]
    public async Task TypedIsbnIsFilteredToDigitsAndX()
    {
        var entered = new List<string>();
        var sheet = new EnterManuallyWidget(_images, entered.Add);
        var input = DefaultPageWidgetBase.All(sheet).OfType<TextInputWidget>().Single();
        // Hyphens and the letter a are dropped and x is kept; the remaining 19 characters are cut
        // to 13. The delay lets the filter and callback run.
        input.Text = "978-1-23x4a56789012345";
        await Task.Delay(100);
        Assert.Equal("978123x456789", input.Text);
        Assert.Equal("978123x456789", entered.Last());
        Screen.Tap(sheet, "clear_all_text.png");
        await Task.Delay(100);
        Assert.Equal("", entered.Last());
    }

    [Fact]
    public void CameraCoversTheScreenAroundASquareScanFrame()
    {
        var visor = new CameraVisorWidget(_images, new TestPlatform()) { Size = (360, 760) };
        var camera = DefaultPageWidgetBase.All(visor).OfType<CameraScannerWidget>().Single();
        camera.FrameValue.Value = new FrameResult(480, 640, new DetectorResult(480, [], []));
        // A 480 by 640 frame scaled by 1.1875 to fill the 760 height is 570 wide, so it overflows
        // the width rather than leaving bars.
        Assert.Equal(new Vector2(570, 760), camera.Size);
        var dimmed = DefaultPageWidgetBase.All(visor).OfType<CanvasWidget>().Single().Drawn.OfType<ShapeUnit>().Single().Lines[0].Points;
        // The screen rectangle, then a 320 square from (20, 220) to (340, 540), centered
        // vertically since (760 - 320) / 2 = 220.
        Assert.Equal([new(0, 0), new(360, 0), new(360, 760), new(0, 760), new(0, 0), new(20, 220), new(20, 540), new(340, 540), new(340, 220), new(20, 220)], dimmed);
    }

    [Fact]
    public void SwipingTheSheetFarDownHidesIt()
    {
        var sheet = new EnterManuallyWidget(_images, _ => { });
        void Drag(float dy)
        {
            sheet.Gestures.ForEach(g => g.OnEvent(new FingerDownEvent(0, 0)));
            sheet.Gestures.ForEach(g => g.OnEvent(new FingerMoveEvent(0, dy)));
            Assert.Equal(-dy, sheet.Constraints.Bottom);
            sheet.Gestures.ForEach(g => g.OnEvent(new FingerUpEvent(0, dy)));
        }
        Drag(40);
        Assert.True(sheet.Visible);
        Assert.Equal(0, sheet.Constraints.Bottom);
        // A 40 drag springs back, a 120 drag hides the sheet, and showing it again resets the
        // offset to 0.
        Drag(120);
        Assert.False(sheet.Visible);
        sheet.Visible = true;
        Assert.Equal(0, sheet.Constraints.Bottom);
    }
}

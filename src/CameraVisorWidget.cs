/*
 * Shows a full-screen camera scanner with a dimmed overlay that has a square hole, framed by
 * corner images and a red line. Each frame result from the camera goes to OnBarcodeScanned. That
 * method resizes the camera so its preview covers the screen, then republishes the result through
 * FrameValue. The canvas redraws the overlay whenever the framing rectangle moves, resizes or
 * changes visibility. When DebugConfig.ShowScannerAnnotation is on, it also draws detected
 * barcodes and text blocks in the latest frame.
 */
using System.Collections.Generic;
using Services;
using Widgets.Core;
using Widgets.Camera;
using Widgets.Ext;

namespace CalroVio.NewPages
{
    internal class CameraVisorWidget : OverflowWidget
    {
        private readonly IPlatformInfo _platformInfo;
        private readonly CameraScannerWidget _camera;
        private readonly CanvasWidget _canvas;
        private readonly OverflowWidget _rect;

        public bool Torch
        {
            get { return _camera.Torch; }
            set { _camera.Torch = value; }
        }

        public bool RectVisible
        {
            get { return _rect.Visible; }
            set { _rect.Visible = value; }
        }

        /// <summary>
        /// This holds the latest camera frame result, republished after the camera has been
        /// resized; DrawDebug reads it.
        /// </summary>
        public readonly BindableValue<FrameResult> FrameValue = new BindableValue<FrameResult>(null);

        public CameraVisorWidget(ImageRepository imageRepository, IPlatformInfo platformInfo)
        {
            _platformInfo = platformInfo;
            // The camera starts at screen size; UpdateCameraSize replaces that once the first
            // frame reports its preview size.
            _camera = new CameraScannerWidget
            {
                ScanMode = CameraScannerWidgetMode.Both,
                Constraints = {
                    Top = 0,
                    Size = ((float)platformInfo.ScreenWidth, (float)platformInfo.ScreenHeight)
                }
            };
            _camera.FrameValue.Add(OnBarcodeScanned);

            _canvas = new CanvasExWidget { DrawFunc = OnVisual };

            var frame1 = new ImageWidget { Image = imageRepository.GetImage("camera_frame_1.png"), Constraints = { Size = (20, 20), Right = 0, Bottom = 0 } };
            var frame2 = new ImageWidget { Image = imageRepository.GetImage("camera_frame_2.png"), Constraints = { Size = (20, 20), Left = 0, Bottom = 0 } };
            var frame3 = new ImageWidget { Image = imageRepository.GetImage("camera_frame_3.png"), Constraints = { Size = (20, 20), Right = 0, Top = 0 } };
            var frame4 = new ImageWidget { Image = imageRepository.GetImage("camera_frame_4.png"), Constraints = { Size = (20, 20), Left = 0, Top = 0 } };

            var line = new BorderWidget { Constraints = { Left = 0, Right = 0, Height = 2 }, FillColor = ImageRepository.ColorRed, Radius = 1 };

            // The framing rectangle is inset 15 from both sides; its height is forced to match its
            // width below.
            _rect = new OverflowWidget
            {
                Widgets = (frame1, frame2, frame3, frame4, line),
                Constraints = {
                    Left = 15,
                    Right = 15,
                    UseActualHeight = true
                }
            };
            // The overlay's hole follows the rectangle, so any change to its size, position or
            // visibility must redraw the canvas.
            _rect.SizeValue.Add(_ => _canvas?.InvalidateVisual());
            _rect.PositionValue.Add(_ => _canvas?.InvalidateVisual());
            _rect.VisibleValue.Add(_ => _canvas?.InvalidateVisual());

            // Keeps the rectangle square: for a 375-wide screen the width is 345, so the height is
            // also set to 345. The resulting size change then passes the epsilon check and stops.
            _rect.SizeValue.Subscribe(() =>
            {
                if (!_rect.Height.EqualsEpsilon(_rect.Width))
                {
                    _rect.Height = _rect.Width;
                }
            });

            // The order sets the stacking: the camera preview sits at the bottom, the dimming
            // canvas above it, and the frame images on top.
            Widgets = (_camera, _canvas, _rect);
        }

        private void OnVisual(DrawHelper dh)
        {
            var w = dh.Width;
            var h = dh.Height;
            // With no visible rectangle, the whole canvas is dimmed in black at alpha 63 and no
            // hole is cut.
            if (_rect == null || !_rect.Visible)
            {
                dh.FillRect(0, 0, dh.Width, dh.Height, (0, 0, 0, 63));
                return;
            }
            // The hole is inset 5 from each edge of the rectangle, so the dimming reaches slightly
            // under the 20×20 corner images.
            var x1 = _rect.X + 5;
            var y1 = _rect.Y + 5;
            var x2 = _rect.X + _rect.Width - 5;
            var y2 = _rect.Y + _rect.Height - 5;
            (dh.Units as List<AVisualUnit>)?.Add(
                new ShapeUnit((0, 0), (0, 0, 0, 63), [
                    new Polyline((0, 0), (w, 0), (w, h), (0, h), (0, 0), (x1, y1), (x1, y2), (x2, y2), (x2, y1), (x1, y1))
                    ])
                );

            this.DrawDebug(dh);
        }

        private void DrawDebug(DrawHelper dh)
        {
            if (!DebugConfig.ShowScannerAnnotation)
            {
                return;
            }
            var frameResult = FrameValue.Value;
            if (frameResult?.DetectorResult == null)
            {
                return;
            }
            // Camera coordinates are rotated by 90°, so the camera's height maps onto the widget's
            // width. For example, a 474.75-wide camera with CameraHeight 1080 gives a scale of
            // about 0.44.
            var scale = _camera.Width / frameResult.DetectorResult.CameraHeight;
            Vector2 correction = ((float)frameResult.DetectorResult.CameraHeight, 0f);
            var cameraToCanvas = _camera.Position - _canvas.Position;
            // Each point is rotated, shifted by CameraHeight on x, scaled, and then moved by the
            // camera's offset from the canvas. Sizes are only scaled.
            var cameraDrawHelper = new CustomTransformedDrawHelper(
                dh, dh.Width, dh.Height,
                v =>
                {
                    var v2 = v.Rotate90();
                    return (correction + v2) * scale + cameraToCanvas;
                },
                v => (v.X * scale, v.Y * scale)
                );
            // Each quad is outlined P1→P2→P3→P4→P1, with its label at the midpoint of the P1–P3
            // diagonal: yellow for barcodes and cyan for text blocks.
            foreach (var barcode in frameResult.DetectorResult.Barcodes)
            {
                cameraDrawHelper.DrawText((barcode.P1.X + barcode.P3.X) * 0.5f, (barcode.P1.Y + barcode.P3.Y) * 0.5f, (255, 255, 0), barcode.Value);
                cameraDrawHelper.DrawLine(barcode.P1.X, barcode.P1.Y, barcode.P2.X, barcode.P2.Y, 1, (255, 255, 0));
                cameraDrawHelper.DrawLine(barcode.P2.X, barcode.P2.Y, barcode.P3.X, barcode.P3.Y, 1, (255, 255, 0));
                cameraDrawHelper.DrawLine(barcode.P3.X, barcode.P3.Y, barcode.P4.X, barcode.P4.Y, 1, (255, 255, 0));
                cameraDrawHelper.DrawLine(barcode.P4.X, barcode.P4.Y, barcode.P1.X, barcode.P1.Y, 1, (255, 255, 0));
            }
            foreach (var textBlock in frameResult.DetectorResult.TextBlocks)
            {
                cameraDrawHelper.DrawText((textBlock.P1.X + textBlock.P3.X) * 0.5f, (textBlock.P1.Y + textBlock.P3.Y) * 0.5f, (0, 255, 255), textBlock.Text);
                cameraDrawHelper.DrawLine(textBlock.P1.X, textBlock.P1.Y, textBlock.P2.X, textBlock.P2.Y, 1, (0, 255, 255));
                cameraDrawHelper.DrawLine(textBlock.P2.X, textBlock.P2.Y, textBlock.P3.X, textBlock.P3.Y, 1, (0, 255, 255));
                cameraDrawHelper.DrawLine(textBlock.P3.X, textBlock.P3.Y, textBlock.P4.X, textBlock.P4.Y, 1, (0, 255, 255));
                cameraDrawHelper.DrawLine(textBlock.P4.X, textBlock.P4.Y, textBlock.P1.X, textBlock.P1.Y, 1, (0, 255, 255));
            }
        }

        private void OnBarcodeScanned(FrameResult value)
        {
            // The resize comes before publishing, so FrameValue listeners see a frame that matches
            // the camera's current size.
            UpdateCameraSize(value);

            FrameValue.Value = value;
            // The plain overlay does not depend on frame data, so frames only force a redraw when
            // annotations are shown.
            if (DebugConfig.ShowScannerAnnotation)
            {
                _canvas?.InvalidateVisual();
            }
        }

        /// <summary>
        /// Scales the preview to cover the screen while keeping its aspect ratio. It returns early
        /// for zero sizes, NaN results or an unchanged size. For example, a 390×844 screen and a
        /// 1080×1920 preview give fitw≈0.361 and fith≈0.440. The else branch then yields
        /// 474.75×844, which overflows the screen's width.
        /// </summary>
        private void UpdateCameraSize(FrameResult value)
        {
            if (value == null || _camera == null)
            {
                return;
            }
            var sw = (float)_platformInfo.ScreenWidth;
            var sh = (float)_platformInfo.ScreenHeight;
            if (sw == 0 || sh == 0)
            {
                return;
            }
            (var pw, var ph) = value.GetPreviewSize();
            if (pw == 0 || ph == 0)
            {
                return;
            }
            var fitw = sw / pw;
            var fith = sh / ph;
            float tw, th;
            if (fitw > fith)
            {
                tw = sw;
                th = fitw * ph;
            }
            else
            {
                tw = fith * pw;
                th = sh;
            }
            _camera.Constraints.TryGetWidth(out float w);
            _camera.Constraints.TryGetHeight(out float h);
            // The exact comparison skips setting the size and running Layout when the camera
            // already has the target size.
            if (w == tw && h == th)
            {
                return;
            }
            if (float.IsNaN(tw) || float.IsNaN(th))
            {
                return;
            }
            _camera.Constraints.Size = (tw, th);
            this.Layout();
        }
    }
}

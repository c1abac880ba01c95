using ezCapture.Enums;
using ezCapture.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ezCapture.DrawItem
{
    /// <summary>
    /// 모자이크: 끌고 간 선 아래의 이미지를 MosaicStrength 크기의 칸으로 뭉갭니다.
    /// The stroke is painted with the whole capture shrunk by the block size and stretched back
    /// without smoothing, pinned to canvas coordinates, so the blocks show only where the stroke
    /// passes. It lies at Z-index 1: above the image (0), below the other marks (30).
    /// </summary>
    public class DrawItemMosaic : DrawItem
    {
        private const int MosaicZIndex = 1;

        private readonly Canvas canvas;
        private readonly CaptureViewerViewModel vm;
        private readonly Polyline shape;

        public DrawItemMosaic(Point point, Canvas canvas, CaptureViewerViewModel _vm)
        {
            this.canvas = canvas;
            vm = _vm;

            // 칸 크기(px): 약 6, 중 12, 강 20
            double block = vm.MosaicProperty.MosaicStrength switch
            {
                EnumMosaicStrength.Weak => 6,
                EnumMosaicStrength.Strong => 20,
                _ => 12,
            };
            var brush = new ImageBrush(new TransformedBitmap(vm.Image, new ScaleTransform(1 / block, 1 / block)))
            {
                Stretch = Stretch.Fill,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new Rect(0, 0, vm.ImageWidth, vm.ImageHeight),
            };

            // The points stay in canvas coordinates, in drawing and after DrawEnd, so the brush's
            // absolute viewport keeps each block over the pixels it was made from.
            shape = new Polyline()
            {
                Stroke = brush,
                StrokeThickness = vm.MosaicProperty.LineThickness,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                Points = new PointCollection { point },
                Tag = this,
            };
            // Set on the element, not the brush: WPF takes the scaling mode of the visual that
            // paints the brush, so the blocks keep hard edges instead of being smoothed.
            RenderOptions.SetBitmapScalingMode(shape, BitmapScalingMode.NearestNeighbor);
            HitShape = shape;

            canvas.Children.Add(shape);
            Panel.SetZIndex(shape, MosaicZIndex);
        }

        public override void DrawCancel()
        {
            if (canvas.Children.Contains(shape))
            {
                canvas.Children.Remove(shape);
            }
        }

        public override void Drawing(Point point)
        {
            shape.Points.Add(point);
        }

        /// <summary>
        /// Moves the stroke into a container over the whole image at (0,0). The container takes
        /// the image's clip, so background removal hides the mosaic where it hides the image.
        /// </summary>
        public override DrawItem DrawEnd()
        {
            canvas.Children.Remove(shape);
            Container = new Grid()
            {
                Width = vm.ImageWidth,
                Height = vm.ImageHeight,
                Tag = this,
            };
            Container.Children.Add(shape);
            Container.SetBinding(UIElement.ClipProperty, new Binding(nameof(CaptureViewerViewModel.ImageClip)) { Source = vm });
            canvas.Children.Add(Container);
            Canvas.SetLeft(Container, 0);
            Canvas.SetTop(Container, 0);
            Panel.SetZIndex(Container, MosaicZIndex);

            // Not movable: moving the container would shift the blocks off the pixels they hide.
            ItemAdorner = new Item_Adorner(Container, false, false);
            AdornerLayer.GetAdornerLayer(canvas).Add(ItemAdorner);
            AdronerHidden();

            return this;
        }
    }
}

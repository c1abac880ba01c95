using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System;
using System.Windows.Media;

namespace ezCapture.Service;

/// <summary>
/// 이미지 프린트
/// </summary>
public class PrintService
{
    public void PrintBitmapSource(System.Windows.Media.Imaging.BitmapSource source)
    {
        // Fails before any dialog appears.
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        var pd = new PrintDialog();
        if (pd.ShowDialog() != true)
            return;

        // 인쇄 가능한 전체 영역 (margins 포함)
        // 고급 프린터는 origin + extent를 구분해 준다.
        var caps = pd.PrintQueue?.GetPrintCapabilities();
        double originX = 0, originY = 0;
        Size pageSize;
        // When the queue reports an imageable area, its origin offsets the image away from the
        // unprintable margin.
        if (caps?.PageImageableArea is { } ia)
        {
            originX = ia.OriginWidth;
            originY = ia.OriginHeight;
            pageSize = new Size(ia.ExtentWidth, ia.ExtentHeight);
        }
        else
        {
            pageSize = new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
        }

        // 이미지 비율 유지하며 페이지 크기에 맞게(Zoom)
        var dv = CreatePrintableVisual(source, pageSize, originX, originY);
        pd.PrintVisual(dv, "ezCapture - Image Print");
    }

    private DrawingVisual CreatePrintableVisual(BitmapSource source, Size pageSize, double originX, double originY)
    {
        var dv = new DrawingVisual();
        using (var dc = dv.RenderOpen())
        {
            // 이미지 원본 픽셀 크기 vs 페이지 크기 스케일
            double scaleX = pageSize.Width / source.PixelWidth;
            double scaleY = pageSize.Height / source.PixelHeight;
            // Taking the smaller scale keeps aspect ratio; e.g. a 2000x1000 image on an 800x1000
            // page scales by 0.4 to 800x400.
            double scale = Math.Min(scaleX, scaleY); // 비율 유지

            // 인쇄 크기(Device Independent Units)
            double imgW = source.PixelWidth * scale;
            double imgH = source.PixelHeight * scale;

            // 페이지 중앙에 배치 — 인쇄 가능 영역의 origin 오프셋을 반드시 포함한다
            double x = originX + (pageSize.Width - imgW) / 2.0;
            double y = originY + (pageSize.Height - imgH) / 2.0;

            dc.DrawImage(source, new Rect(x, y, imgW, imgH));
        }

        return dv;
    }
}

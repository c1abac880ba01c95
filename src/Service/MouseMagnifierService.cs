/*
 * Feeds a magnifier view by copying the 40 by 40 screen square around a point into a WPF
 * WriteableBitmap on render frames, at most once per 16 ms. Start and Stop attach and detach the
 * CompositionTarget.Rendering handler. UpdateCenter moves the square, and Dispose stops and frees
 * the GDI bitmap and graphics. The target must hold at least 40 by 40 pixels in a 32-bit format
 * compatible with the GDI buffer.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Size = System.Drawing.Size;

namespace ezCapture.Service;

public class MouseMagnifierService : IDisposable
{
    private const int ExpansionSize = 40;
    private const int ThrottleMs = 16; // 60fps

    private readonly WriteableBitmap _targetBitmap;
    private readonly Bitmap _bmp;
    private readonly Graphics _g;
    private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

    private int _centerX;
    private int _centerY;
    private long _lastCaptureMs;
    private bool _isRunning;
    private bool _disposed;

    public MouseMagnifierService(WriteableBitmap target)
    {
        _targetBitmap = target;
        _bmp = new Bitmap(ExpansionSize, ExpansionSize);
        _g = Graphics.FromImage(_bmp);
        // The first frame is centred on the cursor's screen position at construction time.
        var pos = Control.MousePosition;
        _centerX = pos.X;
        _centerY = pos.Y;
    }

    public void Start()
    {
        if (_isRunning || _disposed)
        {
            return;
        }

        _isRunning = true;
        CompositionTarget.Rendering += OnRendering;
    }

    public void Stop()
    {
        if (!_isRunning)
        {
            return;
        }

        _isRunning = false;
        CompositionTarget.Rendering -= OnRendering;
    }

    public void UpdateCenter(int screenX, int screenY)
    {
        _centerX = screenX;
        _centerY = screenY;
    }

    private void OnRendering(object sender, EventArgs e)
    {
        long now = _stopwatch.ElapsedMilliseconds;
        // Example: frames at 10, 20 and 30 ms after the last capture; 10 is skipped (10 < 16), 20
        // is captured, and 30 is then only 10 ms later, so it is skipped.
        if (now - _lastCaptureMs < ThrottleMs)
        {
            return;
        }
        _lastCaptureMs = now;

        _g.Clear(System.Drawing.Color.Black);
        // The offset of 20 is half of ExpansionSize, so cursor (500,300) copies screen pixels 480
        // through 519 across and 280 through 319 down.
        _g.CopyFromScreen(_centerX - 20, _centerY - 20, 0, 0, _bmp.Size);

        var bmpData = _bmp.LockBits(
            new Rectangle(0, 0, _bmp.Width, _bmp.Height),
            ImageLockMode.ReadOnly,
            System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        try
        {
            // At 32 bits per pixel the stride is 40 * 4 = 160 bytes, so 6400 bytes are copied.
            _targetBitmap.WritePixels(
                new Int32Rect(0, 0, _bmp.Width, _bmp.Height),
                bmpData.Scan0,
                bmpData.Stride * bmpData.Height,
                bmpData.Stride);
        }
        finally
        {
            // Unlocking in finally keeps the bitmap usable for the next frame even if WritePixels
            // throws.
            _bmp.UnlockBits(bmpData);
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // The flag is set first, so a later Start returns without resubscribing.
        _disposed = true;
        // Detaching the handler before freeing _g and _bmp means no later frame draws with
        // disposed objects.
        Stop();
        _g?.Dispose();
        _bmp?.Dispose();
    }
}

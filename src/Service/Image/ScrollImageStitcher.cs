using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ezCapture.Service.Image
{
    /// <summary>
    /// Builds one tall image from the frames of a scroll capture. It keeps its own copy of the image
    /// so far until Reset; every bitmap it returns belongs to the caller.
    /// </summary>
    public class ScrollImageStitcher
    {
        /// <summary>
        /// Share of the overlapping rows that must be equal for a frame to be placed.
        /// </summary>
        private const double MinMatchRatio = 0.9;

        /// <summary>
        /// A column at the frame's left or right edge that is equal at the same place in two frames
        /// in at least this share of the rows stays where it is while the content scrolls (a
        /// scrollbar, whose thumb moves on its own), so it is left out of the row comparison.
        /// </summary>
        private const double MinFixedColumnRatio = 0.75;

        /// <summary>
        /// Widest share of the frame, on each side, that such fixed columns may take.
        /// </summary>
        private const double MaxFixedColumnShare = 0.1;

        private Bitmap? _image;

        /// <summary>
        /// Pixels of the last frame placed, which the image ends with; bars and fixed columns are
        /// found by comparing the next frame with it.
        /// </summary>
        private int[][]? _lastFrame;

        public void Reset()
        {
            _image?.Dispose();
            _image = null;
            _lastFrame = null;
        }

        /// <summary>
        /// previous is the caller's copy of the image so far and is taken over (disposed later here);
        /// fragment stays the caller's. The first frame starts the image. A later frame is placed
        /// where its rows overlap the bottom of the image, and only the rows below that overlap are
        /// added, above the fixed bar at the frame's bottom; a frame equal to the last one adds
        /// nothing. Null when the frame fits nowhere.
        /// </summary>
        public Task<Bitmap?> CombineImagesAsync(Bitmap? previous, Bitmap fragment)
        {
            return Task.Run(() =>
            {
                if (previous != null)
                {
                    _image?.Dispose();
                    _image = previous;
                }

                if (_image == null)
                {
                    _image = (Bitmap)fragment.Clone();
                    return (Bitmap?)_image.Clone();
                }

                _lastFrame ??= ReadRows(_image, _image.Height - fragment.Height, fragment.Height);
                int[][] frame = ReadRows(fragment, 0, fragment.Height);
                var (newRows, bottomBar) = FindNewRows(_lastFrame, frame);
                if (newRows < 0)
                {
                    return null;
                }

                _lastFrame = frame;
                if (newRows > 0)
                {
                    // The new rows and the frame's bottom bar are drawn over the image's own
                    // bottom bar, so the bar stands once, at the end.
                    int copied = newRows + bottomBar;
                    var combined = new Bitmap(_image.Width, _image.Height + newRows);
                    using (var graphics = Graphics.FromImage(combined))
                    {
                        graphics.DrawImage(_image, new Rectangle(0, 0, _image.Width, _image.Height), new Rectangle(0, 0, _image.Width, _image.Height), GraphicsUnit.Pixel);
                        graphics.DrawImage(fragment, new Rectangle(0, _image.Height - bottomBar, fragment.Width, copied), new Rectangle(0, fragment.Height - copied, fragment.Width, copied), GraphicsUnit.Pixel);
                    }
                    _image.Dispose();
                    _image = combined;
                }

                return (Bitmap?)_image.Clone();
            });
        }

        /// <summary>
        /// Where a frame goes, from the last frame placed and the new one, each given as rows of
        /// pixels. Columns at either edge that stay where they are (a scrollbar) are left out of
        /// every row comparison. Rows equal at the same place in both frames at the top and at the
        /// bottom are fixed bars (a toolbar, a sticky header, a status bar): only the rows between
        /// them are matched. NewRows counts the frame's rows above its bottom bar that are new, 0
        /// for a frame equal to the last one and -1 when it fits nowhere; BottomBar is that bar's
        /// height. Example: two 600-row frames with a 60-row header and a 40-row status bar,
        /// scrolled by 120 rows, give (120, 40).
        /// </summary>
        internal static (int NewRows, int BottomBar) FindNewRows(int[][] lastFrame, int[][] frame)
        {
            int width = frame[0].Length;
            int maxFixed = (int)(width * MaxFixedColumnShare);
            int left = 0;
            while (left < maxFixed && IsFixedColumn(lastFrame, frame, left)) left++;
            int right = 0;
            while (right < maxFixed && IsFixedColumn(lastFrame, frame, width - 1 - right)) right++;

            int[] lastRows = RowHashes(lastFrame, left, width - right);
            int[] frameRows = RowHashes(frame, left, width - right);
            int rows = frameRows.Length;

            int top = 0;
            while (top < rows && lastRows[top] == frameRows[top]) top++;
            if (top == rows)
            {
                return (0, 0);
            }

            int bottom = 0;
            while (lastRows[rows - 1 - bottom] == frameRows[rows - 1 - bottom]) bottom++;

            return (FindNewRowCount(lastRows[top..(rows - bottom)], frameRows[top..(rows - bottom)]), bottom);
        }

        private static bool IsFixedColumn(int[][] lastFrame, int[][] frame, int x)
        {
            int equal = 0;
            for (int y = 0; y < frame.Length; y++)
            {
                if (lastFrame[y][x] == frame[y][x]) equal++;
            }
            return equal >= frame.Length * MinFixedColumnRatio;
        }

        /// <summary>
        /// Number of fragment rows below the overlap, or -1 when no overlap of at least a quarter of
        /// the fragment matches. bottomRows are the hashes of the image's last rows, fragmentRows
        /// those of the whole fragment. For each overlap length, fragment rows [0, overlap) are
        /// compared with the last overlap rows of the image; the best match ratio wins, and of equal
        /// ratios the longest overlap (fewest new rows). Example: a 100-row frame scrolled by 30
        /// rows matches at overlap 70 and gives 30.
        /// </summary>
        internal static int FindNewRowCount(int[] bottomRows, int[] fragmentRows)
        {
            int minOverlap = Math.Max(1, fragmentRows.Length / 4);
            int best = -1;
            double bestRatio = 0;

            for (int overlap = bottomRows.Length; overlap >= minOverlap; overlap--)
            {
                int matches = 0;
                for (int i = 0; i < overlap; i++)
                {
                    if (fragmentRows[i] == bottomRows[bottomRows.Length - overlap + i]) matches++;
                }

                double ratio = (double)matches / overlap;
                if (ratio >= MinMatchRatio && ratio > bestRatio)
                {
                    bestRatio = ratio;
                    best = fragmentRows.Length - overlap;
                }
            }

            return best;
        }

        /// <summary>
        /// One hash per row of the columns [from, to).
        /// </summary>
        private static int[] RowHashes(int[][] rows, int from, int to)
        {
            var hashes = new int[rows.Length];
            for (int y = 0; y < rows.Length; y++)
            {
                var hash = new HashCode();
                hash.AddBytes(MemoryMarshal.AsBytes(rows[y].AsSpan(from, to - from)));
                hashes[y] = hash.ToHashCode();
            }
            return hashes;
        }

        /// <summary>
        /// The pixels of rows [top, top + count), one array a row.
        /// </summary>
        private static int[][] ReadRows(Bitmap bitmap, int top, int count)
        {
            var data = bitmap.LockBits(new Rectangle(0, top, bitmap.Width, count), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var rows = new int[count][];
                for (int y = 0; y < count; y++)
                {
                    rows[y] = new int[bitmap.Width];
                    Marshal.Copy(data.Scan0 + y * data.Stride, rows[y], 0, bitmap.Width);
                }
                return rows;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}

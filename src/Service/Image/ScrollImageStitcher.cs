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
        /// Share of the overlapping rows that must be equal for a frame to be placed. Rows that
        /// change on their own between frames (a moving scrollbar thumb, a sticky header) are
        /// tolerated up to the rest.
        /// </summary>
        private const double MinMatchRatio = 0.9;

        private Bitmap? _image;

        public void Reset()
        {
            _image?.Dispose();
            _image = null;
        }

        /// <summary>
        /// previous is the caller's copy of the image so far and is taken over (disposed later here);
        /// fragment stays the caller's. The first frame starts the image. A later frame is placed
        /// where its top rows overlap the bottom of the image, and only the rows below that overlap
        /// are appended; a frame equal to the bottom appends nothing. Null when the frame fits
        /// nowhere.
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

                int region = Math.Min(_image.Height, fragment.Height);
                int newRows = FindNewRowCount(RowHashes(_image, _image.Height - region, region), RowHashes(fragment, 0, fragment.Height));
                if (newRows < 0)
                {
                    return null;
                }

                if (newRows > 0)
                {
                    var combined = new Bitmap(_image.Width, _image.Height + newRows);
                    using (var graphics = Graphics.FromImage(combined))
                    {
                        graphics.DrawImage(_image, new Rectangle(0, 0, _image.Width, _image.Height), new Rectangle(0, 0, _image.Width, _image.Height), GraphicsUnit.Pixel);
                        graphics.DrawImage(fragment, new Rectangle(0, _image.Height, fragment.Width, newRows), new Rectangle(0, fragment.Height - newRows, fragment.Width, newRows), GraphicsUnit.Pixel);
                    }
                    _image.Dispose();
                    _image = combined;
                }

                return (Bitmap?)_image.Clone();
            });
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
        /// One hash per pixel row for rows [top, top + count).
        /// </summary>
        private static int[] RowHashes(Bitmap bitmap, int top, int count)
        {
            var data = bitmap.LockBits(new Rectangle(0, top, bitmap.Width, count), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[bitmap.Width * 4];
                var hashes = new int[count];
                for (int y = 0; y < count; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    var hash = new HashCode();
                    hash.AddBytes(row);
                    hashes[y] = hash.ToHashCode();
                }
                return hashes;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}

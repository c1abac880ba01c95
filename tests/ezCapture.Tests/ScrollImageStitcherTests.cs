using ezCapture.Service.Image;
using Xunit;

namespace ezCapture.Tests;

/// <summary>
/// The overlap rule of the scroll capture, on row hashes and on frames of pixels made here (GDI+
/// itself does not run on Linux).
/// </summary>
public class ScrollImageStitcherTests
{
    private static int[] Rows(int from, int count) => Enumerable.Range(from, count).ToArray();

    [Fact]
    public void FindNewRowCount_PlacesTheFrameBelowItsOverlap()
    {
        // The page so far ends with rows 0..99; the next frame shows rows 30..129.
        Assert.Equal(30, ScrollImageStitcher.FindNewRowCount(Rows(0, 100), Rows(30, 100)));

        // A frame equal to the bottom (the page stopped scrolling) adds nothing.
        Assert.Equal(0, ScrollImageStitcher.FindNewRowCount(Rows(0, 100), Rows(0, 100)));

        // A frame that shares no rows with the bottom can't be placed.
        Assert.Equal(-1, ScrollImageStitcher.FindNewRowCount(Rows(0, 100), Rows(500, 100)));

        // An overlap shorter than a quarter of the frame is not trusted.
        Assert.Equal(-1, ScrollImageStitcher.FindNewRowCount(Rows(0, 100), Rows(80, 100)));
    }

    [Fact]
    public void FindNewRowCount_ToleratesAFewRowsThatChangeOnTheirOwn()
    {
        var frame = Rows(30, 100);
        frame[0] = -1;   // a sticky header drawn over the first rows
        frame[1] = -2;
        Assert.Equal(30, ScrollImageStitcher.FindNewRowCount(Rows(0, 100), frame));
    }

    /// <summary>
    /// A 40-column window over a page of `content` rows scrolled to `scroll`, with `top` and `bottom`
    /// rows of fixed bars: each page row has its own pixels, and the last two columns are a
    /// scrollbar whose thumb moves with the page.
    /// </summary>
    private static int[][] Frame(int content, int height, int scroll, int top = 0, int bottom = 0)
    {
        int thumbTop = scroll * height / content, thumbHeight = height * height / content;
        return Enumerable.Range(0, height).Select(y => Enumerable.Range(0, 40).Select(x =>
            x >= 38 ? (y >= thumbTop && y < thumbTop + thumbHeight ? 1 : 0)
            : y < top ? -1 - x
            : y >= height - bottom ? -100 - x
            : (scroll + y - top) * 40 + x).ToArray()).ToArray();
    }

    [Theory]
    [InlineData(8000, 800)]
    [InlineData(2000, 800)]
    [InlineData(4000, 600)]
    public void FindNewRows_LeavesOutTheScrollbarWhoseThumbMoves(int content, int height)
    {
        Assert.Equal((120, 0), ScrollImageStitcher.FindNewRows(Frame(content, height, 0), Frame(content, height, 120)));
    }

    [Fact]
    public void FindNewRows_StitchesAPageBetweenFixedBarsUntilItStops()
    {
        // A 2000-row page in a 600-row window with a 60-row header and a 40-row status bar: the
        // page can scroll to 1500, and each step scrolls it by 120 rows.
        var last = Frame(2000, 600, 0, 60, 40);
        var image = last.ToList();
        for (int scroll = 120, steps = 0; ; scroll = Math.Min(scroll + 120, 1500), steps++)
        {
            Assert.True(steps < 20);
            var frame = Frame(2000, 600, scroll, 60, 40);
            var (newRows, bottomBar) = ScrollImageStitcher.FindNewRows(last, frame);
            if (newRows == 0) break;
            last = frame;

            // As CombineImagesAsync draws it: the new rows and the bar go over the image's own bar.
            image = image.Take(image.Count - bottomBar).Concat(frame.Skip(600 - bottomBar - newRows)).ToList();
        }

        var expected = Frame(2000, 60, 0, 60).Concat(Frame(2000, 2000, 0)).Concat(Frame(2000, 40, 0, 0, 40));
        Assert.Equal(expected.Select(row => row[..38]), image.Select(row => row[..38]));
    }
}

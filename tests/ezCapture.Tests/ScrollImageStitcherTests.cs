using ezCapture.Service.Image;
using Xunit;

namespace ezCapture.Tests;

/// <summary>
/// The overlap rule of the scroll capture, on row hashes (GDI+ itself does not run on Linux).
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
}

/*
 * The tests run FfmpegProcessMng against the script and check the FfmpegProcessResult it returns:
 * status, exit code and captured output. Each test builds its own manager. The async tests start
 * RunAsync without awaiting it, wait for IsRunning, then stop or cancel the process and only then
 * await the run task. The last two tests build results directly to check the derived flags.
 */
using System.Diagnostics;
using ezCapture.Service;
using Xunit;

namespace ezCapture.Tests;

/// <summary>
/// Drives FfmpegProcessMng against TestData/fake-ffmpeg.sh, a script that stands in for ffmpeg.
/// </summary>
public class FfmpegProcessMngTests
{
    private static readonly string FakeFfmpeg = Path.Combine(AppContext.BaseDirectory, "TestData", "fake-ffmpeg.sh");

    /// <summary>
    /// Splits on '\n' and trims each piece, so a '\r' before the newline and any blank lines drop
    /// out, and null text gives an empty array.
    /// </summary>
    private static string[] Lines(string text) =>
        (text ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// Polls every 20 ms, at most 100 times (about 2 seconds), and fails the test if the process
    /// never reports running.
    /// </summary>
    private static async Task WaitUntilRunning(FfmpegProcessMng mng)
    {
        for (var i = 0; i < 100 && !mng.IsRunning; i++)
            await Task.Delay(20);
        Assert.True(mng.IsRunning);
    }

    [Fact]
    public void RunSync_KeepsEveryLineOfBothStreams()
    {
        // Five fresh runs make an intermittent loss or reordering of lines from the two streams
        // more likely to show.
        for (var run = 0; run < 5; run++)
        {
            var result = new FfmpegProcessMng("test").RunSync(FakeFfmpeg, "lines 200", 10000);

            Assert.True(result.IsSuccess);
            Assert.Equal(Enumerable.Range(1, 200).Select(i => $"out {i}"), Lines(result.StandardOutput));
            Assert.Equal(Enumerable.Range(1, 200).Select(i => $"err {i}"), Lines(result.StandardError));
        }
    }

    [Fact]
    public void RunSync_ReportsExitCodeMissingFileAndTimeout()
    {
        var mng = new FfmpegProcessMng("test");

        // A process that starts but exits with code 3 counts as ProcessFailed, and the result
        // still keeps that exit code and its stderr.
        var failed = mng.RunSync(FakeFfmpeg, "exit 3");
        Assert.Equal(ProcessStartResult.ProcessFailed, failed.Status);
        Assert.Equal(3, failed.ExitCode);
        Assert.Contains("failing with 3", failed.StandardError);
        Assert.False(failed.IsSuccess);

        // A path that does not exist gives FileNotFound rather than an exception.
        Assert.Equal(ProcessStartResult.FileNotFound, mng.RunSync(FakeFfmpeg + ".missing", "").Status);

        var watch = Stopwatch.StartNew();
        // A 300 ms timeout against a 30-second sleep must come back well within 10 seconds, as
        // ProcessFailed with no exit code.
        var timedOut = mng.RunSync(FakeFfmpeg, "sleep 30", 300);
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        Assert.Equal(ProcessStartResult.ProcessFailed, timedOut.Status);
        Assert.Null(timedOut.ExitCode);
    }

    [Fact]
    public async Task StopAsync_SendsQAndTheProcessFinishesCleanly()
    {
        var mng = new FfmpegProcessMng("test");
        // Not awaited here: this task finishes only after StopAsync ends the process.
        var run = mng.RunAsync(FakeFfmpeg, "wait-q");
        await WaitUntilRunning(mng);

        await mng.StopAsync();
        var result = await run;

        Assert.True(result.IsSuccess);
        Assert.Contains("got q", result.StandardError);
        Assert.False(mng.IsRunning);
    }

    [Fact]
    public async Task StopAsync_KillsAProcessThatIgnoresQ()
    {
        // With a 300 ms grace period, StopAsync stops waiting for an exit after q and ends the
        // process itself, so the result is ProcessFailed within 5 seconds.
        var mng = new FfmpegProcessMng("test") { GracefulShutdownTimeout = TimeSpan.FromMilliseconds(300) };
        var run = mng.RunAsync(FakeFfmpeg, "ignore-q");
        await WaitUntilRunning(mng);

        var watch = Stopwatch.StartNew();
        await mng.StopAsync();
        var result = await run.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
        Assert.Equal(ProcessStartResult.ProcessFailed, result.Status);
    }

    [Fact]
    public async Task RunAsync_RefusesASecondRunAndStopsOnCancel()
    {
        var mng = new FfmpegProcessMng("test");
        using var cts = new CancellationTokenSource();
        var run = mng.RunAsync(FakeFfmpeg, "wait-q", cts.Token);
        await WaitUntilRunning(mng);

        // While one run is live, both RunAsync and RunSync answer AlreadyRunning.
        Assert.Equal(ProcessStartResult.AlreadyRunning, (await mng.RunAsync(FakeFfmpeg, "lines 1")).Status);
        Assert.Equal(ProcessStartResult.AlreadyRunning, mng.RunSync(FakeFfmpeg, "lines 1").Status);

        // Cancelling the token ends the run through q as well, so the result is a success.
        cts.Cancel();
        var result = await run.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.True(result.IsSuccess);
        Assert.Contains("got q", result.StandardError);
    }

    [Fact]
    public async Task RunAsync_KeepsTheLast50StderrLines()
    {
        for (var run = 0; run < 5; run++)
        {
            // After 60 stderr lines only err 11 to err 60 come back, the last 50.
            var result = await new FfmpegProcessMng("test").RunAsync(FakeFfmpeg, "stderr 60");

            Assert.True(result.IsSuccess);
            Assert.Equal(Enumerable.Range(11, 50).Select(i => $"err {i}"), Lines(result.StandardError));
        }
    }

    [Theory]
    [InlineData("Error 5\n[gdigrab] I/O error", true)]
    [InlineData("av_interleaved_write_frame(): ERROR=5 I/O ERROR", true)]
    [InlineData("Error 5", false)]
    [InlineData("I/O error", false)]
    [InlineData(null, false)]
    public void IsSecureDesktopInterrupted_NeedsBothPatterns(string stderr, bool expected)
    {
        // Both patterns must appear, matched without regard to case, as the second case shows;
        // either one alone, or null stderr, gives false.
        Assert.Equal(expected, new FfmpegProcessResult(ProcessStartResult.ProcessFailed, 1, null, stderr).IsSecureDesktopInterrupted);
    }

    [Fact]
    public void IsSuccess_NeedsAStartAndExitCodeZero()
    {
        // Success needs both a Success status and exit code 0; a missing exit code, or
        // ProcessFailed even with code 0, is not success.
        Assert.True(new FfmpegProcessResult(ProcessStartResult.Success, 0).IsSuccess);
        Assert.False(new FfmpegProcessResult(ProcessStartResult.Success).IsSuccess);
        Assert.False(new FfmpegProcessResult(ProcessStartResult.ProcessFailed, 0).IsSuccess);
    }
}

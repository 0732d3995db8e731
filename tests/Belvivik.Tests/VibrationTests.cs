using Belvivik.Vibration;
using Belvivik.Vibration.Patterns.Data;

namespace Belvivik.Tests;

public class VibrationTests
{
    private static int VibrationCount => TestHost.Vibrator.Calls.Count(call => call.Kind == "vibrate");

    [Fact]
    public void V2_SeedPatternOnPhoneVibrator_VibratesPausesResumesAndCancelsOnStop()
    {
        var host = TestHost.Start();
        var service = host.Get<IVibratorService>();
        var stroke = new BelvivikPatternSeedData().First(pattern => pattern.Name == "belvivik_pattern_name_stroke");

        service.SetVibrationPattern(stroke.Patterns.ToList());
        service.Device!.Start();
        // Stroke is on for 400 ms, then off for 600 ms: one vibration per second, each lasting its
        // interval plus the 100 ms gap filler.
        TestHost.WaitUntil(() => VibrationCount >= 2);
        Assert.All(TestHost.Vibrator.Calls, call => Assert.Equal(500, call.Milliseconds));

        service.Device.Pause();
        var paused = VibrationCount;
        Thread.Sleep(1500);
        Assert.Equal(paused, VibrationCount);

        service.Device.Resume();
        TestHost.WaitUntil(() => VibrationCount > paused);

        service.Device.Stop();
        Assert.Equal("cancel", TestHost.Vibrator.Calls.Last().Kind);
    }
}

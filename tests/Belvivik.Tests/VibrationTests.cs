/*
 * Runs the vibration subsystem end to end through a started TestHost. It covers the service and
 * its phone device, the engine that walks on/off patterns, motors and their amplitudes, seed and
 * user patterns, settings storage with its migrations, and analytics events. Results are read from
 * the calls recorded by TestHost.Vibrator and the events recorded by TestHost.Analytics. Every
 * test calls TestHost.Start first, and assertions such as Assert.Empty(Vibrations) rely on those
 * recordings holding only the current test's calls. Timing tests poll with TestHost.WaitUntil, and
 * use fixed delays only to show that nothing happens over a span.
 */
using Belvivik.Storage;
using Belvivik.Utility.Services;
using Belvivik.Vibration;
using Belvivik.Vibration.Abstractions;
using Belvivik.Vibration.Analytics;
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Devices;
using Belvivik.Vibration.Extensions;
using Belvivik.Vibration.Motors;
using Belvivik.Vibration.Patterns;
using Belvivik.Vibration.Patterns.Data;
using Belvivik.Vibration.Storage;
using Microsoft.Maui.Storage;
using DeviceInfo = Belvivik.Vibration.Devices.DeviceInfo;

namespace Belvivik.Tests;

public class VibrationTests
{
    /// <summary>
    /// Durations of recorded vibrate calls, in call order. Cancel and other kinds are dropped, so
    /// V2 reads its final cancel from the raw Calls list instead.
    /// </summary>
    private static List<long> Vibrations => TestHost.Vibrator.Calls.Where(call => call.Kind == "vibrate").Select(call => call.Milliseconds).ToList();

    /// <summary>
    /// Builds an on/off pattern with one full-strength amplitude of 255. Intervals pass through
    /// unchanged, so tests can hand in empty or out-of-range lists to exercise the engine's checks.
    /// </summary>
    private static VibrationPattern OnOff(List<bool> steps, List<int> intervals, IntervalReadMode mode = IntervalReadMode.SequentialMode)
        => new() { Pattern = steps, Intervals = intervals, Amplitude = [255], IntervalReadMode = mode };

    /// <summary>
    /// Resolves the vibration storage from all IStorage registrations on each call. Tests write
    /// through one lookup and expect the values to be visible through the next.
    /// </summary>
    private static IVibrationStorage Storage(TestHost host) => host.Get<IEnumerable<IStorage>>().GetStorage<IVibrationStorage>();

    /// <summary>
    /// Swaps the device send for a counter, so the synchronizer test can see how often each motor
    /// advanced without hardware. Interlocked is used because ticks may arrive on another thread
    /// than the one reading Ticks.
    /// </summary>
    private sealed class CountingSimulationMotor(EngineSynchronizer synchronizer) : SimulationMotor(synchronizer)
    {
        public int Ticks;

        protected override void SendNextCommandToDevice() => Interlocked.Increment(ref Ticks);
    }

    [Fact]
    public void V1_ConfigureVibration_ServiceOnThePhoneVibratorWithStorageAndAnalytics()
    {
        var host = TestHost.Start();
        var service = host.Get<IVibratorService>();

        // Two resolutions must return the same instance, so the service is shared across the host.
        Assert.Same(service, host.Get<IVibratorService>());
        Assert.IsType<MobileDevice>(service.Device);
        Assert.Equal("Mobile Device", service.Device!.Name);
        Assert.IsType<VibrationStorage>(Storage(host));
        Assert.Contains(host.Get<IEnumerable<IAnalytics>>(), analytics => analytics is PatternAnalytics);
        // Compared with the platform's answer rather than asserted true, so the test holds on
        // hosts with or without a vibrator.
        Assert.True(service.HasBuildInVibrator == host.Get<IPlatformVibrator>().HasVibrator());
    }

    [Fact]
    public async Task V2_SeedPatternOnPhoneVibrator_VibratesPausesResumesAndCancelsOnStop()
    {
        var host = TestHost.Start();
        var service = host.Get<IVibratorService>();
        var stroke = new BelvivikPatternSeedData().First(pattern => pattern.Name == "belvivik_pattern_name_stroke");

        service.SetVibrationPattern(stroke.Patterns.ToList());
        service.Device!.Start();
        // Stroke is on for 400 ms, then off for 600 ms: one vibration per second, each lasting its
        // interval plus the 100 ms gap filler.
        await TestHost.WaitUntil(() => Vibrations.Count >= 2);
        Assert.All(Vibrations, milliseconds => Assert.Equal(500, milliseconds));

        // After Pause, a 1.5 s wait, longer than the stroke's one-second cycle, must add no
        // vibrations.
        service.Device.Pause();
        var paused = Vibrations.Count;
        await Task.Delay(1500);
        Assert.Equal(paused, Vibrations.Count);

        service.Device.Resume();
        await TestHost.WaitUntil(() => Vibrations.Count > paused);

        service.Device.Stop();
        // Stop must leave a cancel as the last call made to the platform vibrator.
        Assert.Equal("cancel", TestHost.Vibrator.Calls.Last().Kind);
    }

    [Fact]
    public async Task V3_DeactivationTimer_WithFullAccessCountsDownAndStopsTheDevice()
    {
        var host = TestHost.Start(fullAccess: true);
        var service = host.Get<IVibratorService>();
        Storage(host).IsTimerEnabled = true;
        // TimerTimeToElapse is read as minutes, so the countdown starts from one minute.
        Storage(host).TimerTimeToElapse = 1;
        var times = new List<TimeSpan>();
        var ranOut = false;
        // The handler and the polling lambda both lock the list, because events may be raised
        // while WaitUntil is reading it.
        service.DeactivationTimerChanged += (_, e) => { lock (times) times.Add(e.DeactivationTime); };
        service.DeactivationTimeRanOut += (_, _) => ranOut = true;

        service.SetVibrationPattern(new[] { OnOff([true, false], [300, 300]) });
        service.Device!.Start();
        // Seeing 59 seconds remaining proves the countdown is running, without waiting out the
        // full minute.
        await TestHost.WaitUntil(() => { lock (times) return times.Contains(TimeSpan.FromSeconds(59)); });
        Assert.True(service.Device.IsVibratorRunning);

        // Dropping the setting to zero and calling UpdateDeactivationTimer must make the time run
        // out, raise DeactivationTimeRanOut and stop the device.
        Storage(host).TimerTimeToElapse = 0;
        service.UpdateDeactivationTimer();
        await TestHost.WaitUntil(() => ranOut);
        Assert.False(service.Device.IsVibratorRunning);
    }

    [Fact]
    public async Task V3_DeactivationTimer_StaysOffWithoutFullAccess()
    {
        var host = TestHost.Start(fullAccess: false);
        var service = host.Get<IVibratorService>();
        Storage(host).IsTimerEnabled = true;
        Storage(host).TimerTimeToElapse = 0;
        var ranOut = false;
        service.DeactivationTimeRanOut += (_, _) => ranOut = true;

        service.SetVibrationPattern(new[] { OnOff([true, false], [300, 300]) });
        service.Device!.Start();
        await Task.Delay(2500);

        // Without full access, starting the device turns the stored timer flag off. The
        // zero-minute timer then never fires and the device keeps running.
        Assert.False(Storage(host).IsTimerEnabled);
        Assert.False(ranOut);
        Assert.True(service.Device.IsVibratorRunning);
        // Stopped here so the engine loop does not outlive the test.
        service.Device.Stop();
    }

    [Fact]
    public void V4_SetDevice_StopsAndDisposesTheOldDeviceAndNullGivesThePhone()
    {
        var host = TestHost.Start();
        var service = host.Get<IVibratorService>();
        var old = service.Device!;
        var replacement = new MobileDevice(host.Get<IPlatformVibrator>());
        var events = new List<string>();
        // Records "wrong" unless the arguments carry exactly the old and new devices, so the
        // sequence assertion checks both order and arguments.
        service.DeviceChanging += (_, e) => events.Add(e.OldDevice == old && e.NewDevice == replacement ? "changing" : "wrong");
        service.DeviceChanged += (_, _) => events.Add("changed");

        old.Start();
        service.SetDevice(replacement);

        Assert.Equal(new[] { "changing", "changed" }, events);
        Assert.False(old.IsVibratorRunning);
        // The swapped-out device is disposed as well as stopped, so it cannot be restarted.
        Assert.Throws<ObjectDisposedException>(() => old.Start());
        // The only analytics events are the Start from old.Start() and a Stop logged while the
        // running device was swapped out.
        Assert.Equal(new[] { "Start", "Stop" }, TestHost.Analytics.Events.Select(e => (string)e.Parameters.Get("state")!));

        // A null device falls back to a freshly built phone device, not the previous one.
        service.SetDevice(null!);
        Assert.IsType<MobileDevice>(service.Device);
        Assert.NotSame(replacement, service.Device);
    }

    [Fact]
    public async Task V5_Engine_ClampsIntervalsAndWrapsTheIndex()
    {
        var device = TestHost.Start().Get<IVibratorService>().Device!;

        device.SetPattern(new[] { OnOff([true, true, true], [100, 400, 5000]) });
        device.Start();
        // Trace: 100 clamps up to 300 and gives 400; 400 gives 500; 5000 clamps down to 1000 and
        // gives 1100; the index then wraps to step 0 for another 400.
        await TestHost.WaitUntil(() => Vibrations.Count >= 4);
        device.Stop();

        // Each vibration lasts its clamped interval (300..1000 ms) plus 100 ms; the fourth wraps.
        Assert.Equal(new long[] { 400, 500, 1100, 400 }, Vibrations.Take(4));
        // A negative first argument is rejected before any interval is written.
        Assert.Throws<ArgumentOutOfRangeException>(() => device.SetInterval(-1, 0, 0));
    }

    [Fact]
    public async Task V5_Engine_PatternIOModeReadsTheIntervalByStepValue()
    {
        var device = TestHost.Start().Get<IVibratorService>().Device!;

        device.SetPattern(new[] { OnOff([true, false, true, true], [300, 800], IntervalReadMode.PatternIOMode) });
        device.Start();
        // Only the three on steps produce vibrate calls; the off step waits without recording one.
        await TestHost.WaitUntil(() => Vibrations.Count >= 3);
        device.Stop();

        // On steps always take interval 0; sequential reading would give the last one 900 ms.
        Assert.Equal(new long[] { 400, 400, 400 }, Vibrations.Take(3));
    }

    [Fact]
    public void V5_Engine_SetPatternChecksTheIntervals()
    {
        var device = TestHost.Start().Get<IVibratorService>().Device!;

        // An empty interval list is rejected even for a single step.
        Assert.Throws<ArgumentOutOfRangeException>(() => device.SetPattern(OnOff([true], []), 0));
        // In PatternIOMode one interval is not enough, since on and off steps each read their own
        // interval.
        Assert.Throws<ArgumentOutOfRangeException>(() => device.SetPattern(OnOff([true], [300], IntervalReadMode.PatternIOMode), 0));
        Assert.Throws<ArgumentNullException>(() => device.SetPattern((IEnginePattern)null!, 0));
        // One interval in sequential mode is accepted for a one-step pattern.
        device.SetPattern(OnOff([true], [300]), 0);
    }

    [Fact]
    public async Task V5_EngineSynchronizer_DrivesEnginesByTheirOwnIntervals()
    {
        TestHost.Start();
        // Both motors are built on this one synchronizer, which the using statement disposes at
        // the end of the test.
        using var synchronizer = new EngineSynchronizer();
        var fast = new CountingSimulationMotor(synchronizer);
        var slow = new CountingSimulationMotor(synchronizer);
        fast.SetPattern(OnOff([true, false], [300, 300]));
        slow.SetPattern(OnOff([true, false], [600, 600]));
        var changed = 0;
        // Counts only the ticks in which the synchronizer reports that some motor changed.
        synchronizer.AfterTick += (_, e) => { if (e.ChangesOccured) changed++; };

        fast.Start();
        slow.Start();
        synchronizer.Start();
        await TestHost.WaitUntil(() => slow.Ticks >= 3);
        // Slow's count is captured right after its pause, and the rest of the test checks that it
        // stays frozen while fast keeps running.
        slow.Pause();
        var slowPaused = slow.Ticks;
        await TestHost.WaitUntil(() => fast.Ticks >= 10);
        synchronizer.Stop();

        Assert.Equal(slowPaused, slow.Ticks);
        // Fast's 300 ms steps are half of slow's 600 ms, so it had about twice slow's ticks at the
        // pause. With slow paused at 3, fast must land between 6 and 12, and the wait stops it
        // near 10.
        Assert.InRange(fast.Ticks, 2 * slowPaused, 2 * slowPaused + 6);
        // Each fast tick is an engine change, so the count of changed ticks can be no lower than
        // fast's count.
        Assert.True(changed >= fast.Ticks);

        // A pause and resume within one clock step leave one loop: at most a tick per 100 ms.
        var clock = new Clock { Interval = 100 };
        var clockTicks = 0;
        clock.Timer_Tick += (_, _) => clockTicks++;
        clock.Start(true);
        clock.Pause();
        clock.Resume();
        await Task.Delay(1000);
        clock.Stop();
        // One second at 100 ms allows about ten ticks plus one at start; a second loop left
        // running would roughly double the count.
        Assert.InRange(clockTicks, 1, 11);
    }

    [Fact]
    public async Task V6_Motors_ConvertRotationPatternsForThePhone()
    {
        var device = TestHost.Start().Get<IVibratorService>().Device!;
        var rotation = new RotationPattern(2) { Pattern = [RotatorDirection.CounterClockwise, RotatorDirection.None], Intervals = [300, 300], Amplitude = [255] };

        device.SetPattern(new[] { rotation });
        device.Start();
        await TestHost.WaitUntil(() => Vibrations.Count >= 2);
        device.Stop();

        // Each recorded vibration is the 300 ms interval plus 100 ms, the same as an on step of an
        // on/off pattern.
        Assert.Equal(new long[] { 400, 400 }, Vibrations.Take(2));
    }

    [Fact]
    public void V6_Motors_AmplitudesMasterAmplitudeAndDirections()
    {
        TestHost.Start();
        // The callback is a no-op, so the motor can be driven with no device attached.
        var rotator = new BleRotationMotor(() => { });
        rotator.SetPattern(OnOff([true, false], [300, 300]));
        rotator.SetAmplitude([200, 100]);

        // A true step of an on/off pattern reads as Clockwise on a rotation motor.
        Assert.Equal(RotatorDirection.Clockwise, rotator.CurrentPatternValue);
        rotator.SetMasterAmplitude(128);
        // Step 0 amplitude 200 scaled by 128/255 gives about 100.4, stored as 100.
        Assert.Equal(100, rotator.CurrentAmplitudeValue);
        // The checks are: a master amplitude of zero, a single amplitude above 255, and an empty
        // amplitude list.
        Assert.Throws<ArgumentOutOfRangeException>(() => rotator.SetMasterAmplitude(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => rotator.SetAmplitude(0, 256));
        Assert.Throws<ArgumentOutOfRangeException>(() => rotator.SetAmplitude(new List<int>()));

        var vibrator = new BleVibrationMotor(() => { });
        // The pattern's own amplitude of 51 is replaced by the SetAmplitude call that follows.
        vibrator.SetPattern(new RotationPattern(1) { Pattern = [RotatorDirection.CounterClockwise], Intervals = [300], Amplitude = [51] });
        vibrator.SetAmplitude([255]);
        vibrator.Start();
        // A CounterClockwise step reads as on for a vibration motor.
        Assert.True(vibrator.CurrentPatternValue);
        // Master amplitude scales from the original values, so it never compounds.
        vibrator.SetMasterAmplitude(51);
        Assert.Equal(51, vibrator.CurrentAmplitudeValue);
        // If scaling were applied to the already scaled 51, 255 would leave it at 51; getting 255
        // back shows the base stays at the set value of 255.
        vibrator.SetMasterAmplitude(255);
        Assert.Equal(255, vibrator.CurrentAmplitudeValue);
        vibrator.Stop();
    }

    [Fact]
    public async Task V6_Motors_SuppressionAndSimulationMotors()
    {
        var device = TestHost.Start().Get<IVibratorService>().Device!;
        device.SetPattern(new[] { OnOff([true, true], [300, 300]) });

        // Amplitudes above 255 and negative indexes are rejected on the device as well as on
        // single motors.
        Assert.Throws<ArgumentOutOfRangeException>(() => device.SetAmplitude(new List<int> { 256 }));
        Assert.Throws<ArgumentOutOfRangeException>(() => device.SetAmplitude(-1, 0, 0));
        // While suppressed, 800 ms of running an always-on pattern must record no vibrations.
        Assert.True(device.SuppressDevice(true));
        device.Start();
        await Task.Delay(800);
        device.Stop();
        Assert.Empty(Vibrations);

        device.AddSimulationMotors(2);
        // Simulation motors are appended after the phone's own vibration motor.
        Assert.Equal(new[] { MotorType.VibrationMotor, MotorType.SimulationMotor, MotorType.SimulationMotor }, device.Motors.Select(m => m.MotorType));
        device.RemoveSimulationMotors();
        // Removal leaves only the physical motor.
        Assert.Single(device.Motors);
    }

    [Fact]
    public void V7_Patterns_SeedPatternsApplyAndCompatibility()
    {
        var device = TestHost.Start().Get<IVibratorService>().Device!;
        // Every seed pattern must apply to the phone device without throwing.
        foreach (var seed in new BelvivikPatternSeedData())
        {
            device.SetPattern(seed.Patterns.ToList());
        }

        device.AddSimulationMotors(1);
        var fromDevice = new BelvivikPattern();
        fromDevice.ConstructPatternsFromDevice(device);
        // With one simulation motor added, the device yields a single pattern at physical index 0
        // and virtual index 1.
        var pattern = Assert.Single(fromDevice.Patterns);
        Assert.Equal((0, 1), (((IPatternBase)pattern).PhysicalOrderIndex, ((IPatternBase)pattern).VirtualOrderIndex));

        var toy = new DeviceInfo("Toy", 2, 1, 0);
        var fromInfo = new BelvivikPattern { DeviceInfo = new DeviceInfo("Other", 2, 1, 0) };
        fromInfo.ConstructPatternsFromDevice(toy);
        // Built from the info, the patterns carry the index pairs listed here, and the third one
        // is a rotation pattern.
        Assert.Equal(new[] { (0, 1), (1, 2), (2, 1) }, fromInfo.Patterns.Cast<IPatternBase>().Select(p => (p.PhysicalOrderIndex, p.VirtualOrderIndex)));
        Assert.IsType<RotationPattern>(fromInfo.Patterns[2]);

        // The same info shape is Compatible, a one-argument phone info is Partial, and an info
        // with only the last count set is None.
        Assert.Equal(DevicePatternCompatibility.Compatible, fromInfo.CheckDevicePatternCompatibility(toy));
        Assert.Equal(DevicePatternCompatibility.Partial, fromInfo.CheckDevicePatternCompatibility(new DeviceInfo("Phone", 1)));
        Assert.Equal(DevicePatternCompatibility.None, fromInfo.CheckDevicePatternCompatibility(new DeviceInfo("Stroker", 0, 0, 1)));

        // Equal patterns built apart hash alike, so a set keeps one of each.
        Assert.Equal(new BelvivikPatternSeedData().Count(), new HashSet<BelvivikPattern>(new BelvivikPatternSeedData().Concat(new BelvivikPatternSeedData())).Count);
        // Two RotationPattern(2) count as one and two LinearPattern(2) count as one, so equality
        // depends on type as well as content.
        Assert.Equal(2, new HashSet<IEnginePattern> { new RotationPattern(2), new RotationPattern(2), new LinearPattern(2), new LinearPattern(2) }.Count);
    }

    [Fact]
    public void V8_VibrationStorage_SettingsAndUserPatterns()
    {
        var storage = Storage(TestHost.Start(fullAccess: true));
        // Fresh storage defaults to a five-minute timer and no user patterns.
        Assert.Equal(5, storage.TimerTimeToElapse);
        Assert.Empty(storage.UserMadeVibrationPatterns);

        storage.IsTimerEnabled = true;
        storage.TimerTimeToElapse = 12;
        var saved = new BelvivikPattern { Name = "mine", IsEditable = true, DeviceInfo = new DeviceInfo("Toy", 1, 1), Patterns = [OnOff([true], [300]), new RotationPattern(1)] };
        storage.UserMadeVibrationPatterns = [saved];

        Assert.True(storage.IsTimerEnabled);
        Assert.Equal(12, storage.TimerTimeToElapse);
        var read = Assert.Single(storage.UserMadeVibrationPatterns);
        Assert.Equal(saved, read);
        // The rotation pattern keeps its type after the round trip, so the stored form records
        // each pattern's kind.
        Assert.IsType<RotationPattern>(read.Patterns[1]);
    }

    [Fact]
    public void V8_VibrationStorage_ConvertsTheOldFormat()
    {
        var storage = Storage(TestHost.Start());
        // Writes a list in the older flat shape under the same key and store name that the storage
        // reads.
        Preferences.Set("UserMadeVibrationPatterns",
            """[{"name":"old","iseditable":true,"vibrationintervale":400,"pauseintervale":700,"pattern":[true,false]}]""", "vibratosettings");

        var converted = Assert.Single(storage.UserMadeVibrationPatterns);

        Assert.Equal(("old", true, new DeviceInfo("Mobile Device", 1)), (converted.Name, converted.IsEditable, converted.DeviceInfo));
        var pattern = Assert.IsType<VibrationPattern>(Assert.Single(converted.Patterns));
        // The separate vibration and pause values become a two-entry interval list.
        Assert.Equal(new[] { 400, 700 }, pattern.Intervals);
        Assert.Equal(new[] { true, false }, pattern.Pattern);
        // Reading rewrites the stored string in the new shape with a patterns array.
        Assert.Contains("\"patterns\"", Preferences.Get("UserMadeVibrationPatterns", "", "vibratosettings"));
    }

    [Fact]
    public void V8_VibrationStorage_Migrations()
    {
        var storage = Storage(TestHost.Start());
        storage.UserMadeVibrationPatterns = [new BelvivikPattern
        {
            Name = "v2", DeviceInfo = new DeviceInfo("Mobile Device", 1),
            Patterns = [new VibrationPattern { Pattern = [true, false, true], Intervals = [1500, 100], Amplitude = [0], IntervalReadMode = IntervalReadMode.PatternIOMode }]
        }];
        // An unparsable timer value, which migration is expected to reset to the default of 5.
        Preferences.Set(nameof(IVibrationStorage.TimerTimeToElapse), "ten", "vibratosettings");
        // A start time stored as text without the store name, which migration is expected to turn
        // into a DateTime.
        Preferences.Set(nameof(IVibrationStorage.StartedVibrator), "2020-01-02 03:04:05");

        storage.MigrateLatestChanges(new Version(2, 9));

        // Trace: the PatternIOMode steps become sequential, one interval per step. On steps take
        // 1500 clamped to 1000 and off takes 100 raised to 300. Amplitudes become 255 for on and 0
        // for off.
        var pattern = (VibrationPattern)storage.UserMadeVibrationPatterns[0].Patterns[0];
        Assert.Equal(IntervalReadMode.SequentialMode, pattern.IntervalReadMode);
        Assert.Equal(new[] { 1000, 300, 1000 }, pattern.Intervals);
        Assert.Equal(new[] { 255, 0, 255 }, pattern.Amplitude);
        Assert.Equal(5, storage.TimerTimeToElapse);
        Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), storage.StartedVibrator);

        storage.TimerTimeToElapse = 7;
        // Migrating from 4.0.0 leaves a valid timer value of 7 untouched.
        storage.MigrateLatestChanges(new Version(4, 0, 0));
        Assert.Equal(7, storage.TimerTimeToElapse);
    }

    [Fact]
    public void V9_VibrationAndPatternAnalytics()
    {
        var host = TestHost.Start(fullAccess: true);
        var loggers = host.Get<IEnumerable<IAnalytics>>();
        Storage(host).IsTimerEnabled = true;
        var vibration = loggers.GetAnalytics<IVibrationAnalytics>();

        // An off switch with no prior start, then a start and an off that form a session.
        vibration.LogPowerSwitchChangedEvent(false, "Phone");
        vibration.LogPowerSwitchChangedEvent(true, "Phone");
        vibration.LogPowerSwitchChangedEvent(false, "Phone");
        var pattern = new BelvivikPattern { Name = "mine", DeviceInfo = new DeviceInfo("Toy", 1), Patterns = [new VibrationPattern(1)] };
        loggers.GetAnalytics<IPatternAnalytics>().LogAddCustomPatternEvent(pattern);
        loggers.GetAnalytics<IPatternAnalytics>().LogPatternSelectedEvent("mine", 3);

        var events = TestHost.Analytics.Events;
        Assert.Equal(new[] { "power_switch", "power_switch", "power_switch", "added_custom_pattern", "pattern_selected" }, events.Select(e => e.Name));
        // With no started session, the first off event carries no duration.
        Assert.DoesNotContain("vibration_session_duration", events[0].Parameters.KeySet());
        // A start records the timer as enabled with the default 5 minutes.
        Assert.Equal(("Start", "Yes", 5), ((string)events[1].Parameters.Get("state")!, (string)events[1].Parameters.Get("timer_enabled")!, (int)events[1].Parameters.Get("timer_minutes")!));
        // The session duration of the start and off logged back to back falls between 0 and 1.
        Assert.InRange((double)events[2].Parameters.Get("vibration_session_duration")!, 0, 1);
        Assert.Equal("Toy", events[3].Parameters.Get("device_name"));
        // The custom pattern is logged as serialized text containing its pattern data.
        Assert.Contains("\"pattern\"", (string)events[3].Parameters.Get("pattern")!);
        Assert.Equal(3, events[4].Parameters.Get("index"));
    }
}

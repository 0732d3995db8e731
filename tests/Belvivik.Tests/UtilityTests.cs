/*
 * Exercises the utility library's services and helpers, each test through its own freshly started
 * TestHost. The tests cover service registration, lifecycle fan-out, the action queue tied to
 * activity resume and pause, delayed invocation, analytics bundles, error reporting, installation
 * IDs, URLs, popup sizes, cloning, Forget, lookup by type and view behaviors. Tests drive the
 * lifecycle by calling OnResume, OnPause and OnActivityResult on activities directly, and they
 * poll for effects with TestHost.WaitUntil. After polling they wait a further fixed time, so an
 * action that should not run has time to show up before the exact final comparison.
 */
using System.Globalization;
using Android.Widget;
using Belvivik.Storage;
using Belvivik.Utility;
using Belvivik.Utility.Constants;
using Belvivik.Utility.Extensions;
using Belvivik.Utility.Helpers;
using Belvivik.Utility.Lifecycle;
using Belvivik.Utility.Services;
using Belvivik.Vibration.Analytics;
using Belvivik.Vibration.Patterns;
using Belvivik.Vibration.Storage;
using Firebase.Crashlytics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Handlers;

namespace Belvivik.Tests;

public class UtilityTests
{
    /// <summary>
    /// This activity's resume and pause drive the action queue, while the test with
    /// Other.ForeignActivity expects resuming that activity to run nothing.
    /// </summary>
    private sealed class TestActivity : Android.App.Activity
    {
    }

    /// <summary>
    /// It logs before calling the base, so the log shows where each listener service is told
    /// relative to the manager's own Resumed event.
    /// </summary>
    private sealed class RecordingListenerService(List<string> log) : BaseLifecycleListenerService
    {
        public override ValueTask OnResumed(object? sender, EventArgs args)
        {
            log.Add("listener");
            return base.OnResumed(sender, args);
        }
    }

    /// <summary>
    /// These handlers create a bare EditText and TextView with empty property mappers, so the views
    /// the behaviors change are plain Android views with no MAUI properties mapped onto them.
    /// </summary>
    private sealed class EditTextHandler() : ViewHandler<IEntry, EditText>(new PropertyMapper<IEntry, EditTextHandler>())
    {
        protected override EditText CreatePlatformView() => new();
    }

    private sealed class TextViewHandler() : ViewHandler<ILabel, TextView>(new PropertyMapper<ILabel, TextViewHandler>())
    {
        protected override TextView CreatePlatformView() => new();
    }

    /// <summary>
    /// No service implements these interfaces, which lets the tests reach the not-found paths of
    /// the type-based lookups.
    /// </summary>
    private interface IUnregisteredAnalytics : IAnalytics
    {
    }

    private interface IUnregisteredStorage : IStorage
    {
    }

    /// <summary>
    /// This is the target of the by-name DelayMethodInvokation overload, and Calls counts how many
    /// delayed invocations actually ran.
    /// </summary>
    public sealed class Counter
    {
        public int Calls { get; private set; }

        public void Increment() => Calls++;
    }

    [Fact]
    public async Task U1_ConfigureUtility_RegistersServicesAndHooksActivityResult()
    {
        var host = TestHost.Start();
        Assert.NotNull(host.Get<IActionInvokingQueService>());
        Assert.NotNull(host.Get<IDelayedInvokingService>());
        Assert.NotNull(host.Get<IRestApiService>());
        Assert.NotNull(host.Get<PopupSizeConstants>());
        // Resolving twice gives the same instance, so the event subscribed below is on the
        // listener that receives the activity's results.
        Assert.Same(host.Get<ILifecycleListener>(), host.Get<ILifecycleListener>());

        ActivityResultEventArgs? received = null;
        host.Get<ILifecycleListener>().ActivityResult += (_, e) => received = e;
        var data = new Android.Content.Intent();
        // OnActivityResult is called on an activity directly, and the test then polls instead of
        // assuming the event is raised synchronously.
        new TestActivity().OnActivityResult(42, Android.App.Result.Ok, data);

        await TestHost.WaitUntil(() => received != null);
        Assert.Equal(42, received!.RequestCode);
        Assert.Equal((int)Android.App.Result.Ok, received.ResultCode);
        Assert.Same(data, received.Data);
    }

    [Fact]
    public async Task U2_LifecycleManager_TellsEveryListenerServiceThenRaisesItsEvent()
    {
        var log = new List<string>();
        var host = TestHost.Start(register: services =>
        {
            // The same type is registered twice and both instances must log, so the manager has to
            // tell every registered ILifecycleListenerService, not only the last one.
            services.AddSingleton<ILifecycleListenerService>(new RecordingListenerService(log));
            services.AddSingleton<ILifecycleListenerService>(new RecordingListenerService(log));
        });
        var manager = host.Get<ILifecycleListener>();
        manager.Resumed += (_, _) => log.Add("event");

        await manager.OnResumed(this, EventArgs.Empty);

        // Both listener services are told before the manager raises Resumed.
        Assert.Equal(new[] { "listener", "listener", "event" }, log);
    }

    [Fact]
    public async Task U3_ActionQue_RunsOnMainThreadWhileResumedAndQueuesLatestWhilePaused()
    {
        var host = TestHost.Start();
        var que = host.Get<IActionInvokingQueService>();
        var activity = new TestActivity();
        var ran = new List<string>();
        var onMainThread = false;

        activity.OnResume();
        // While the activity is resumed, the action runs at once and on the main thread.
        que.InvokeAction("now", true, () => { onMainThread = MainThread.IsMainThread; ran.Add("now"); });
        await TestHost.WaitUntil(() => ran.Contains("now"));
        Assert.True(onMainThread);

        activity.OnPause();
        que.InvokeAction("queued", true, () => ran.Add("first"));
        // Registering the same name again while paused keeps only the latest action, so first
        // never runs.
        que.InvokeAction("queued", true, () => ran.Add("latest"));
        // With false, a call made while paused is dropped instead of queued.
        que.InvokeAction("dropped", false, () => ran.Add("dropped"));
        // This fixed wait shows that nothing runs while paused.
        await Task.Delay(300);
        Assert.Equal(new[] { "now" }, ran);

        activity.OnResume();
        await TestHost.WaitUntil(() => ran.Count == 2);
        // The extra wait after the resume gives a replaced or dropped action time to run, which
        // would fail the exact comparison.
        await Task.Delay(300);
        Assert.Equal(new[] { "now", "latest" }, ran);
    }

    [Fact]
    public async Task U3_ActionQue_IgnoresOtherActivitiesAndChecksItsArguments()
    {
        var host = TestHost.Start();
        var que = host.Get<IActionInvokingQueService>();
        var ran = false;

        // Resuming a foreign activity does not count as resumed, so neither the sync call nor the
        // async call runs.
        new Other.ForeignActivity().OnResume();
        que.InvokeAction("foreign", false, () => ran = true);
        await que.InvokeActionAsync("foreign", false, () => { ran = true; return Task.CompletedTask; });
        await Task.Delay(200);
        Assert.False(ran);

        // A null name or a null action throws ArgumentNullException, and an empty name throws
        // ArgumentOutOfRangeException, on the async path as well.
        Assert.Throws<ArgumentNullException>(() => que.InvokeAction(null!, true, () => { }));
        Assert.Throws<ArgumentOutOfRangeException>(() => que.InvokeAction(string.Empty, true, () => { }));
        Assert.Throws<ArgumentNullException>(() => que.InvokeAction("name", true, null!));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => que.InvokeActionAsync(string.Empty, true, () => Task.CompletedTask));
    }

    [Fact]
    public async Task U3_ActionQue_QueuedAsyncActionsRunOnResume()
    {
        var host = TestHost.Start();
        var que = host.Get<IActionInvokingQueService>();
        var activity = new TestActivity();
        var ran = new List<string>();

        activity.OnPause();
        await que.InvokeActionAsync("async", true, () => { ran.Add("first"); return Task.CompletedTask; });
        await que.InvokeActionAsync("async", true, () => { ran.Add("latest"); return Task.CompletedTask; });
        // ClearQue discards the queued async action, so only kept is left for the next resume.
        que.ClearQue();
        await que.InvokeActionAsync("kept", true, () => { ran.Add("kept"); return Task.CompletedTask; });

        activity.OnResume();
        await TestHost.WaitUntil(() => ran.Count == 1);
        await Task.Delay(200);
        Assert.Equal(new[] { "kept" }, ran);

        // A second resume while a queued action is still awaited does not run it again.
        var gate = new TaskCompletionSource();
        activity.OnPause();
        // The gated action stays suspended until gate completes, so the pause and resume that
        // follow happen while it is still running.
        await que.InvokeActionAsync("gated", true, async () => { ran.Add("gated"); await gate.Task; });
        activity.OnResume();
        await TestHost.WaitUntil(() => ran.Count == 2);
        activity.OnPause();
        activity.OnResume();
        // The gate completes only after the second resume, and the final list shows that gated ran
        // exactly once.
        gate.SetResult();
        await Task.Delay(200);
        Assert.Equal(new[] { "kept", "gated" }, ran);
    }

    [Fact]
    public async Task U4_DelayedInvoking_RunsAfterDelayWithAndWithoutBlocking()
    {
        var delayed = TestHost.Start().Get<IDelayedInvokingService>();
        var ran = new List<string>();

        // Called from the main thread, as the app's pages call it.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // There are five calls under three names, all with 100 ms. Plain runs. Blocked's
            // blocking call makes the later call under that name drop. overrideAction swaps old
            // for new under replaced. That gives three runs.
            delayed.DelayMethodInvokation(100, "plain", () => ran.Add("plain"));
            delayed.DelayMethodInvokation(100, "blocked", () => ran.Add("blocked"), block_other_calls: true);
            delayed.DelayMethodInvokation(100, "blocked", () => ran.Add("dropped"));
            delayed.DelayMethodInvokation(100, "replaced", () => ran.Add("old"), block_other_calls: true);
            delayed.DelayMethodInvokation(100, "replaced", () => ran.Add("new"), overrideAction: true);
            // Every call only schedules its action, so nothing has run yet.
            Assert.Empty(ran);
            return Task.CompletedTask;
        });

        await TestHost.WaitUntil(() => ran.Count == 3);
        await Task.Delay(200);
        // Order() sorts the names, so this checks which actions ran, not the order they ran in.
        Assert.Equal(new[] { "blocked", "new", "plain" }, ran.Order());
    }

    [Fact]
    public async Task U4_DelayedInvoking_ByMethodNameAndAsync()
    {
        var delayed = TestHost.Start().Get<IDelayedInvokingService>();
        var counter = new Counter();
        var asyncRan = new List<string>();

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The first call does not block, so the second still schedules. The second blocks, so
            // the third is dropped and Calls ends at 2.
            delayed.DelayMethodInvokation(50, counter, nameof(Counter.Increment));
            delayed.DelayMethodInvokation(50, counter, nameof(Counter.Increment), block_other_calls: true);
            delayed.DelayMethodInvokation(50, counter, nameof(Counter.Increment));

            // This task is not awaited yet. The override below replaces its action, so awaiting
            // first afterwards completes without adding old.
            var first = delayed.DelayMethodInvokationAsync(50, "async", () => { asyncRan.Add("old"); return Task.CompletedTask; }, block_other_calls: true);
            await delayed.DelayMethodInvokationAsync(50, "async", () => { asyncRan.Add("new"); return Task.CompletedTask; }, overrideAction: true);
            await first;
            // Awaiting the async overload covers both the delay and the action, so asyncRan can be
            // checked right after without polling.
            await delayed.DelayMethodInvokationAsync(10, "unblocked", () => { asyncRan.Add("unblocked"); return Task.CompletedTask; });
        });

        Assert.Equal(new[] { "new", "unblocked" }, asyncRan);
        await TestHost.WaitUntil(() => counter.Calls == 2);
        // The extra wait after reaching 2 would expose a third Increment.
        await Task.Delay(200);
        Assert.Equal(2, counter.Calls);
    }

    [Fact]
    public void U6_AnalyticsService_PutsTypedParametersIntoTheBundle()
    {
        var analytics = TestHost.Start().Get<IAnalyticsService>();

        // Each value has one of the types the bundle is expected to hold. DateTime has no mapping,
        // so it must be left out without failing the call.
        analytics.LogEvent("typed", new Dictionary<string, object>
        {
            { "text", "a" }, { "texts", new[] { "a", "b" } }, { "list", new List<string> { "c" } }, { "number", 3 },
            { "real", 1.5 }, { "long", 7L }, { "flag", true }, { "chars", new[] { 'x' } }, { "unsupported", DateTime.Now }
        });
        // An event without parameters is still logged, with an empty bundle.
        analytics.LogEvent("bare");

        var events = TestHost.Analytics.Events;
        Assert.Equal(new[] { "typed", "bare" }, events.Select(e => e.Name));
        var bundle = events[0].Parameters;
        Assert.Equal("a", bundle.Get("text"));
        Assert.Equal(new[] { "a", "b" }, bundle.Get("texts"));
        Assert.IsType<List<string>>(bundle.Get("list"));
        Assert.Equal(3, bundle.Get("number"));
        Assert.Equal(1.5, bundle.Get("real"));
        Assert.Equal(7L, bundle.Get("long"));
        Assert.Equal(true, bundle.Get("flag"));
        Assert.Equal(new[] { 'x' }, bundle.Get("chars"));
        Assert.DoesNotContain("unsupported", bundle.KeySet());
        Assert.Empty(events[1].Parameters.KeySet());
    }

    [Fact]
    public void U7_Crashlytics_RecordsNonFatalExceptionAndLogLine()
    {
        var crashlytics = TestHost.Start().Get<ICrashlytics>();
        var exception = new InvalidOperationException("boom");
        var exceptionsBefore = FirebaseCrashlytics.Instance.RecordedExceptions.Count;

        crashlytics.ReportNonFatalException(exception);
        // The string overload adds a log line, not a recorded exception, so the exception count
        // grows by one only.
        crashlytics.ReportNonFatalException("a log line");

        Assert.Equal(exceptionsBefore + 1, FirebaseCrashlytics.Instance.RecordedExceptions.Count);
        // The recorded exception wraps the reported one as its InnerException instead of being
        // that same object.
        Assert.Same(exception, FirebaseCrashlytics.Instance.RecordedExceptions.Last().InnerException);
        Assert.Equal("a log line", FirebaseCrashlytics.Instance.LogLines.Last());
    }

    [Fact]
    public async Task U8_IdService_GivesTheInstallationIdKeptPerInstall()
    {
        var first = await TestHost.Start().Get<IIdService>().GetFid();
        Assert.False(string.IsNullOrWhiteSpace(first));
        // Reading the ID a second time through ServiceHelper must give the same value.
        Assert.Equal(first, await ServiceHelper.GetRequiredService<IIdService>().GetFid());

        // A new TestHost gets a fresh app data folder, which counts as another install and must
        // give a different ID.
        var otherInstall = await TestHost.Start().Get<IIdService>().GetFid();
        Assert.NotEqual(first, otherInstall);
    }

    [Fact]
    public void U9_UrlHelpersAndLocalizedUrls()
    {
        // The existing query, ref=old, is dropped, and the fixed utm parameters replace it.
        Assert.Equal("https://vendor.example/store?utm_source=belvivik&utm_medium=app_android&utm_campaign=good_vibes",
            UrlHelpers.BuildUtmUrl("https://vendor.example/store?ref=old"));

        var culture = CultureInfo.CurrentCulture;
        try
        {
            // German culture selects the localized paths. The finally block restores the previous
            // CurrentCulture so that it does not carry into later code on this thread.
            CultureInfo.CurrentCulture = new CultureInfo("de-AT");
            Assert.Equal("https://vendor.example/de/datenschutz", BelvivikAppConstants.PrivacyPolicyUrl);
            Assert.Equal("https://vendor.example/de/shop/unterstutzte-gerate", BelvivikAppConstants.SupportedDeviceListWebsiteUrl);
            // A culture without its own pages falls back to the unprefixed privacy page and to the
            // en download page.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            Assert.Equal("https://vendor.example/privacy-policy", BelvivikAppConstants.PrivacyPolicyUrl);
            Assert.Equal("https://vendor.example/en/download-the-app", BelvivikAppConstants.DownloadWebsiteUrl);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void U10_PopupSizes_ComeFromTheDisplay()
    {
        var sizes = TestHost.Start().Get<PopupSizeConstants>();

        // Tiny is fixed, while Medium and Large scale with the display values. For example, the
        // Medium width is 0.7 * 1080 / 2.75 ≈ 274.909, compared to three decimal places.
        Assert.Equal(new Size(100, 100), sizes.Tiny);
        Assert.Equal(0.7 * 1080 / 2.75, sizes.Medium.Width, 3);
        Assert.Equal(0.6 * 2400 / 2.75, sizes.Medium.Height, 3);
        Assert.Equal(0.8 * 1080 / 2.75, sizes.Large.Width, 3);
        Assert.Equal(0.7 * 2400 / 2.75, sizes.Large.Height, 3);
    }

    [Fact]
    public async Task U11_CloneKeepsDerivedTypesAndForgetSwallowsFaults()
    {
        // The RotationPattern is built with 2 and has index 1 set. Clone must keep the derived
        // type behind IPatternBase and copy deeply enough that changing the original leaves the
        // copy's value at Clockwise.
        var original = new List<IPatternBase> { new RotationPattern(2) { Pattern = { [1] = RotatorDirection.Clockwise } } };

        var copy = original.Clone();
        ((RotationPattern)original[0]).Pattern[1] = RotatorDirection.None;

        var rotation = Assert.IsType<RotationPattern>(Assert.Single(copy));
        Assert.Equal(RotatorDirection.Clockwise, rotation.Pattern[1]);
        // Cloning a null list throws ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => ((List<int>)null!).Clone());

        const string Marker = "forgotten";
        var unobserved = 0;
        // Only exceptions carrying Marker are counted, so unrelated unobserved faults do not
        // change the result.
        EventHandler<UnobservedTaskExceptionEventArgs> handler = (_, e) => unobserved += e.Exception.InnerExceptions.Count(x => x.Message == Marker);
        TaskScheduler.UnobservedTaskException += handler;
        // Both an already faulted task and a task that faults later go to Forget, and neither may
        // reach UnobservedTaskException.
        Task.FromException(new InvalidOperationException(Marker)).Forget();
        Task.Run(async () => { await Task.Delay(20); throw new InvalidOperationException(Marker); }).Forget();
        await Task.Delay(100);
        // Forcing collection and finalization makes any unobserved faulted task raise the event
        // before the handler is removed.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        TaskScheduler.UnobservedTaskException -= handler;
        Assert.Equal(0, unobserved);
    }

    [Fact]
    public void U12_AnalyticsExtensions_PickTheLoggerByType()
    {
        var host = TestHost.Start();
        // This resolves every registered IAnalytics, which is the sequence the extension methods
        // search.
        var loggers = host.Get<IEnumerable<IAnalytics>>();

        Assert.IsType<VibrationAnalytics>(loggers.GetAnalytics<IVibrationAnalytics>());
        Assert.True(loggers.TryGetAnalytics<IPatternAnalytics>(out var patternAnalytics));
        Assert.IsType<PatternAnalytics>(patternAnalytics);
        // The same lookup also works on the service provider itself.
        Assert.True(host.Services.TryGetAnalytics<IVibrationAnalytics>(out _));
        // For a missing type, the Try form returns false and sets its out value to null, while
        // GetAnalytics throws InvalidOperationException.
        Assert.False(loggers.TryGetAnalytics<IUnregisteredAnalytics>(out var missing));
        Assert.Null(missing);
        Assert.Throws<InvalidOperationException>(() => loggers.GetAnalytics<IUnregisteredAnalytics>());
    }

    [Fact]
    public void U13_BehaviorsSetTheAndroidViewsAndFindParentPage()
    {
        var host = TestHost.Start();
        var entry = new Entry();
        var tint = new EntryBackgroundTintBehavior { BackgroundTint = Colors.Red };
        entry.Behaviors.Add(tint);
        var label = new Label();
        label.Behaviors.Add(new MovementMethodLinkBehavior());
        var page = new ContentPage { Content = new VerticalStackLayout { entry, label } };

        var entryHandler = new EditTextHandler();
        // Each handler gets the host's services through a MauiContext before it is assigned to its
        // view.
        entryHandler.SetMauiContext(new MauiContext(host.Services));
        entry.Handler = entryHandler;
        var labelHandler = new TextViewHandler();
        labelHandler.SetMauiContext(new MauiContext(host.Services));
        label.Handler = labelHandler;

        // The tint is expected as the ARGB color 255, 255, 0, 0 in a SrcAtop color filter on the
        // EditText background.
        Assert.Equal((new Android.Graphics.Color(255, 255, 0, 0), FilterMode.SrcAtop), entryHandler.PlatformView.Background!.ColorFilter);
        Assert.Same(Android.Text.Method.LinkMovementMethod.Instance, labelHandler.PlatformView.MovementMethod);
        Assert.Same(page, label.FindParentPage());
        // A page has no parent page, so the search does not return the element itself. A null
        // element throws.
        Assert.Null(page.FindParentPage());
        Assert.Throws<ArgumentNullException>(() => ((Element)null!).FindParentPage());
    }

    [Fact]
    public void U14_GetStorage_PicksTheStorageByType()
    {
        var storages = TestHost.Start().Get<IEnumerable<IStorage>>();

        // This is the same type-based lookup as for analytics, and a type with no registered
        // storage throws InvalidOperationException.
        Assert.IsType<VibrationStorage>(storages.GetStorage<IVibrationStorage>());
        Assert.Throws<InvalidOperationException>(() => storages.GetStorage<IUnregisteredStorage>());
    }
}

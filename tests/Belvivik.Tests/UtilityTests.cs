using Belvivik.Utility.Constants;
using Belvivik.Utility.Lifecycle;
using Belvivik.Utility.Services;

namespace Belvivik.Tests;

public class UtilityTests
{
    private sealed class TestActivity : Android.App.Activity
    {
    }

    [Fact]
    public void U1_ConfigureUtility_RegistersServicesAndHooksActivityResult()
    {
        var host = TestHost.Start();
        Assert.NotNull(host.Get<IActionInvokingQueService>());
        Assert.NotNull(host.Get<IDelayedInvokingService>());
        Assert.NotNull(host.Get<IRestApiService>());
        Assert.NotNull(host.Get<PopupSizeConstants>());
        Assert.Same(host.Get<ILifecycleListener>(), host.Get<ILifecycleListener>());

        ActivityResultEventArgs? received = null;
        host.Get<ILifecycleListener>().ActivityResult += (_, e) => received = e;
        var data = new Android.Content.Intent();
        new TestActivity().OnActivityResult(42, Android.App.Result.Ok, data);

        TestHost.WaitUntil(() => received != null);
        Assert.Equal(42, received!.RequestCode);
        Assert.Equal((int)Android.App.Result.Ok, received.ResultCode);
        Assert.Same(data, received.Data);
    }
}

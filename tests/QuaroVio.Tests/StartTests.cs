using Xunit;

namespace QuaroVio.Tests;

public class StartTests : PhoneTest
{
    public StartTests(ApiFixture api) : base(api) { }

    [Fact]
    public void AppStartsOnHomeAndOnStartRunsTheBackgroundTask()
    {
        var phone = Boot(gps: false);

        Assert.IsType<MainPage>(((IShellContentController)phone.Shell.CurrentItem.CurrentItem.CurrentItem).Page);
        // Only the background task started by App.OnStart opens this page: it found no position.
        WaitFor(() => Screen().StartsWith("page: NoGPSPage"));
    }
}

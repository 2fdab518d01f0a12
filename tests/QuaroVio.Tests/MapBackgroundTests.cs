/*
 * Tests the map tab and the background location task. It covers markers built from the API's
 * points, notifications for points near the phone's position, and the NoGPS and NoNotifiche pages
 * shown when the position or a permission is missing. Tests wait one Cycle to reach the task's
 * next run, then use WaitFor to poll the screen or log every 100 ms, for up to ten seconds, until
 * the expected state appears.
 */
using QuaroVio.Helpers;
using Xunit;

namespace QuaroVio.Tests;

public class MapBackgroundTests : PhoneTest
{
    public MapBackgroundTests(ApiFixture api) : base(api) { }

    private const int Cycle = 30000;

    /// <summary>
    /// Takes the third " | " field of each notification line, which is the returning data
    /// identifying the notified point.
    /// </summary>
    private IEnumerable<string> Notified() =>
        Log.Lines.Where(l => l.StartsWith("notification:")).Select(l => l.Split(" | ")[2]);

    [Fact]
    public void MapShowsEveryPointWithItsTitle()
    {
        Boot();

        Phone.Tab("Mappa");

        var map = Screen();
        Assert.StartsWith("page: MapPage", map);
        Assert.Contains("L.marker([43.3, 13.4]).addTo(map).bindPopup(\"Borgo di Quaroni\");", map);
        Assert.Contains("bindPopup(\"Hotel La Rocca\")", map);
        Assert.Contains("bindPopup(\"Cascata del Vio\")", map);
        // The itinerary gets no marker of its own.
        Assert.DoesNotContain("Anello della Rocca", map);
    }

    [Fact]
    public void MapWithUnreachableApiShowsTheError()
    {
        Boot();
        // Boot succeeds first and the API drops afterwards, so only the map's request fails.
        Api.Down();

        Phone.Tab("Mappa");

        var map = Screen();
        Assert.DoesNotContain("[mapWebView]", map);
        Assert.Contains("Connection refused", map);
    }

    [Fact]
    public void NearbyPointsAreNotifiedOnceEachOneACycle()
    {
        // In the market square, 11 m from the lions' fountain.
        Boot(lat: 43.301078, lon: 13.400741);
        WaitFor(() => Notified().Any());
        Assert.Contains("notification: Punto vicino | Ti trovi vicino a questo punto. Scopri gli strumenti di accessibilità presenti.. | 102", Log.Lines);
        // The first cycle notifies point 102 alone. Point 120 follows a cycle later, and 102 is
        // not notified again.
        Assert.Equal(new[] { "102" }, Notified());

        Phone.Wait(Cycle);
        WaitFor(() => Notified().Count() > 1);
        Assert.Equal(new[] { "102", "120" }, Notified());
    }

    [Fact]
    public void LocationDeniedOpensNoGpsUntilThePermissionComesBack()
    {
        Boot(location: false);
        WaitFor(() => Screen().StartsWith("page: NoGPSPage"));
        // Without location permission, the app asks for it and then shows NoGPS.
        Assert.Contains("permission: LocationWhenInUse asked", Log.Lines);

        Phone.Tap("btnShowAppSettings");
        Assert.Contains("settings: opened", Log.Lines);

        // Granting location again lets the next cycle return the screen to the home page.
        Phone.Allow("location", true);
        Phone.Wait(Cycle);
        WaitFor(() => Screen().StartsWith("page: MainPage"));
    }

    [Fact]
    public void NoGpsPageClosesWithItsButton()
    {
        Boot(gps: false);
        WaitFor(() => Screen().StartsWith("page: NoGPSPage"));

        Phone.Tap("Chiudi");

        // Chiudi only dismisses the page; the check that shows it runs again on every cycle.
        Assert.StartsWith("page: MainPage", Screen());
        // Still without a fix, the next cycle shows the page again.
        Phone.Wait(Cycle);
        WaitFor(() => Screen().StartsWith("page: NoGPSPage"));
    }

    [Fact]
    public void NotificationsDeniedOpensNoNotifiche()
    {
        // At the Rocca, with no notification allowed.
        Boot(lat: 43.303144, lon: 13.397530, notifications: false);
        WaitFor(() => Screen().StartsWith("page: NoNotifichePage"));
        Assert.DoesNotContain(Log.Lines, l => l.StartsWith("notification:"));

        Phone.Tap("btnShowAppSettings");
        Assert.Contains("settings: opened", Log.Lines);
        Phone.Tap("Chiudi");
        Assert.StartsWith("page: MainPage", Screen());
    }

    [Fact]
    public void InTheBackgroundNoPageIsPushedAndResumeComesBack()
    {
        Boot();
        Phone.Sleep();
        // While the app sleeps, a lost position held for longer than a cycle still pushes no page.
        Assert.False(AppStateHelper.IsAppInForeground());

        Phone.Device.Position = null;
        Phone.Wait(Cycle + 2000);
        Assert.StartsWith("page: MainPage", Screen());

        Phone.Resume();
        Assert.True(AppStateHelper.IsAppInForeground());
    }
}

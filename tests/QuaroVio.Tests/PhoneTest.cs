using System.Collections.Concurrent;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Devices.Sensors;
using QuaroVio.ContentApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaroVio.Tests;

/// <summary>The content API replacement, started once for all tests; a test may take it down.</summary>
public sealed class ApiFixture : IDisposable
{
    private WebApplication _api;

    public ApiFixture() => Up();

    public void Up()
    {
        if (_api != null) return;
        _api = ContentApiServer.Create();
        _api.StartAsync().GetAwaiter().GetResult();
    }

    public void Down()
    {
        _api?.StopAsync().GetAwaiter().GetResult();
        _api?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        _api = null;
    }

    public void Dispose() => Down();
}

[CollectionDefinition("phone")]
public sealed class PhoneCollection : ICollectionFixture<ApiFixture>
{
}

/// <summary>What the phone writes besides screens: alerts, opened links, notifications.</summary>
public sealed class Log : TextWriter
{
    private readonly ConcurrentQueue<string> _lines = new();
    private readonly StringBuilder _current = new();

    public override Encoding Encoding => Encoding.UTF8;

    public override void Write(char value)
    {
        lock (_current)
        {
            if (value == '\n')
            {
                _lines.Enqueue(_current.ToString().TrimEnd('\r'));
                _current.Clear();
            }
            else _current.Append(value);
        }
    }

    public IReadOnlyList<string> Lines => _lines.ToList();
}

/// <summary>Each test switches a phone on, runs the app from MauiProgram on it and drives it as a user.</summary>
[Collection("phone")]
public abstract class PhoneTest : IDisposable
{
    protected readonly ApiFixture Api;
    protected readonly Log Log = new();
    private QuaroVio.Phone.Phone _phone;

    protected PhoneTest(ApiFixture api)
    {
        Api = api;
        Api.Up();
    }

    protected QuaroVio.Phone.Phone Phone => _phone;

    /// <summary>Starts the app; by default the phone stands in the square, 2 km from every point of interest.</summary>
    protected QuaroVio.Phone.Phone Boot(double lat = 43.318, double lon = 13.4, bool location = true, bool notifications = true, bool gps = true)
    {
        _phone = new QuaroVio.Phone.Phone(Log);
        _phone.Device.Position = gps ? new Location(lat, lon) : null;
        _phone.Device.LocationAllowed = location;
        _phone.Device.NotificationsAllowed = notifications;
        _phone.Start();
        return _phone;
    }

    protected string Screen() => _phone.Screen();

    protected void WaitFor(Func<bool> condition, int timeoutMs = 10000)
    {
        var limit = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition() && DateTime.UtcNow < limit)
            _phone.Wait(100);
        Assert.True(condition(), "timed out; screen:\n" + Screen());
    }

    public void Dispose()
    {
        _phone?.Dispose();
        Assert.Empty(_phone?.Crashes ?? new List<Exception>());
    }
}

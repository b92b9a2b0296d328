/*
 * Shared test setup: a one-time server start, plus TestPlatform, which fakes the phone's screen
 * metrics and alert dialogs by recording each message and answering with Accept.
 */
using Misalio;
using Services;

namespace Tests;

/// <summary>Starts stubs/Api once for all tests and points the app's API address at it.</summary>
public static class TestApi
{
    /// <summary>
    /// Lazy hands every caller the same task, so parallel tests share one server and the address is
    /// set once.
    /// </summary>
    private static readonly Lazy<Task> Started = new(async () =>
    {
        var (_, url) = await Api.ApiServer.StartAsync();
        Config.ApiAddress = url;
    });

    public static Task StartAsync() => Started.Value;
}

public class TestPlatform : IPlatformInfo, IAlertService
{
    public double ScreenWidth => 360;
    public double ScreenHeight => 760;
    public double SafeAreaInsetsTop => 24;
    public double SafeAreaInsetsBottom => 16;
    public List<string> Alerts { get; } = [];
    public bool Accept { get; set; }

    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
    {
        Alerts.Add(message);
        return Task.FromResult(Accept);
    }

    /// <summary>
    /// Routes through the four-argument form so its message is recorded too.
    /// </summary>
    public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, cancel, null);
}

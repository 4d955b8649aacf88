/*
 * Tests SpotConfig against a temporary directory that is made for each test instance and deleted
 * in Dispose, so the files one test writes never reach another.
 */
namespace Spot.Client.Tests;

public sealed class SpotConfigTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("spot-config-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private void Write(string name, string text) => File.WriteAllText(Path.Combine(_dir, name), text);

    [Fact]
    public void Hotkey_PrefersConfigJson_ThenWinuiJson_ThenTheDefault()
    {
        // An empty directory gives the default. config.json's hotkey beats winui.json's. A
        // config.json with no hotkey or with broken JSON falls through to winui.json, not to the
        // default.
        Assert.Equal(SpotConfig.DefaultHotkey, SpotConfig.Hotkey(_dir));

        Write("winui.json", """{"hotkey": "Alt+F1"}""");
        Write("config.json", """{"hotkey": "Ctrl+K"}""");
        Assert.Equal("Ctrl+K", SpotConfig.Hotkey(_dir));

        Write("config.json", """{"other": 1}""");
        Assert.Equal("Alt+F1", SpotConfig.Hotkey(_dir));

        Write("config.json", "{ not json");
        Assert.Equal("Alt+F1", SpotConfig.Hotkey(_dir));
    }

    [Fact]
    public void SettingsUrl_TakesTheServeAddressAndTheTokenAsFragment()
    {
        // SPOT_SERVE_ADDR is process-wide, so its value is saved here and restored in finally.
        string? saved = Environment.GetEnvironmentVariable("SPOT_SERVE_ADDR");
        try
        {
            Environment.SetEnvironmentVariable("SPOT_SERVE_ADDR", null);
            Assert.Equal("http://127.0.0.1:7878/settings", SpotConfig.SettingsUrl(_dir));

            Write("token", "a b/c\n");
            Environment.SetEnvironmentVariable("SPOT_SERVE_ADDR", "localhost:9000");
            // The token's trailing newline is trimmed and the rest is percent-encoded into the
            // fragment: "a b/c" becomes a%20b%2Fc.
            Assert.Equal("http://localhost:9000/settings#token=a%20b%2Fc", SpotConfig.SettingsUrl(_dir));

            Environment.SetEnvironmentVariable("SPOT_SERVE_ADDR", "off");
            // "off" falls back to the default address, yet the token fragment is still appended.
            Assert.StartsWith("http://127.0.0.1:7878/settings#", SpotConfig.SettingsUrl(_dir));
        }
        finally
        {
            Environment.SetEnvironmentVariable("SPOT_SERVE_ADDR", saved);
        }
    }
}

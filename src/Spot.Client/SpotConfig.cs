using System.Text.Json;

namespace Spot.Client;

/// <summary>Mirrors Spot config keys used by the Windows shell (read-only).</summary>
public static class SpotConfig
{
    public const string DefaultHotkey = "Ctrl+Shift+Space";
    public const string DefaultServeAddr = "127.0.0.1:7878";

    /// <summary>Prefer ~/.spot/config.json <c>hotkey</c>, then ~/.spot/winui.json <c>hotkey</c>.</summary>
    public static string Hotkey(string? dir = null)
    {
        dir ??= SpotdClient.SpotDir();
        // Order sets precedence: the first file with a non-empty string hotkey wins. A missing,
        // unreadable or malformed file, or an empty value, falls through to the next, and finally
        // to the default.
        var candidates = new[] { "config.json", "winui.json" };
        foreach (var name in candidates)
        {
            try
            {
                var path = Path.Combine(dir, name);
                if (!File.Exists(path))
                    continue;
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                if (doc.RootElement.TryGetProperty("hotkey", out var hk))
                {
                    var s = hk.GetString();
                    if (!string.IsNullOrEmpty(s))
                        return s;
                }
            }
            catch (IOException)
            {
                // unreadable file — try next candidate
            }
            catch (JsonException)
            {
                // malformed file — try next candidate
            }
            catch (UnauthorizedAccessException)
            {
                // permission denied — try next candidate
            }
        }

        return DefaultHotkey;
    }

    /// <summary>Serve URL for the embedded dashboard (token passed as fragment; never query).</summary>
    public static string SettingsUrl(string? dir = null)
    {
        dir ??= SpotdClient.SpotDir();
        var addr = Environment.GetEnvironmentVariable("SPOT_SERVE_ADDR");
        string host;
        // Unset, empty and "off" all give the default address, so the link always has a host.
        if (!string.IsNullOrEmpty(addr) && addr != "off")
            host = addr;
        else
            host = DefaultServeAddr;

        var tokenPath = Path.Combine(dir, "token");
        // Trimmed so a trailing newline is not escaped into the link; no token file means no
        // fragment.
        var token = File.Exists(tokenPath) ? File.ReadAllText(tokenPath).Trim() : "";
        var url = $"http://{host}/settings";
        // Browsers do not send the fragment in the request, so the token stays out of request
        // lines. "a b/c" becomes "a%20b%2Fc".
        if (token.Length > 0)
            url += $"#token={Uri.EscapeDataString(token)}";
        return url;
    }
}

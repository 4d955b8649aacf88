/*
 * Turns a spec such as "Ctrl+Shift+F5" into a modifier bitmask and a key code. Parse splits on
 * '+', folds each modifier word into the mask and passes the one remaining token to Key, throwing
 * FormatException when the key is missing, repeated, unknown or unmodified.
 */
using System;

namespace Spot.Client;

/// <summary>
/// The pure half of hotkey parsing: crack a "ctrl+space" spec into a modifier
/// bitmask and a virtual-key code. No Win32 calls here.
/// </summary>
public static class HotKeySpec
{
    /// <summary>
    /// Bit values match the Win32 RegisterHotKey modifier flags; each word sets one bit, so
    /// repeating a modifier is harmless.
    /// </summary>
    public const uint MOD_ALT = 0x0001;
    public const uint MOD_CONTROL = 0x0002;
    public const uint MOD_SHIFT = 0x0004;
    public const uint MOD_WIN = 0x0008;
    public const uint MOD_NOREPEAT = 0x4000;

    public static (uint mods, uint key) Parse(string spec)
    {
        uint mods = 0;
        uint key = 0;
        // Tokens are trimmed and empty ones dropped, so "ctrl++space" gives two tokens and '+'
        // itself cannot be a key. Example: "Ctrl+Shift+F5" gives mods 0x0006 and key 0x74.
        foreach (var part in spec.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var p = part.ToLowerInvariant();
            switch (p)
            {
                case "alt":
                    mods |= MOD_ALT;
                    continue;
                case "ctrl" or "control":
                    mods |= MOD_CONTROL;
                    continue;
                case "shift":
                    mods |= MOD_SHIFT;
                    continue;
                case "win" or "meta":
                    mods |= MOD_WIN;
                    continue;
            }
            // Every code Key returns is nonzero, so zero means no key has been seen yet.
            if (key != 0)
            {
                throw new FormatException($"hotkey '{spec}' has more than one key");
            }
            // Letters map to their uppercase character code ('k' gives 0x4B), digits to their own
            // code, and f1 to f24 to 0x70 to 0x87.
            uint? k = Key(p);
            if (k is null)
            {
                throw new FormatException($"unknown key '{part}' in hotkey '{spec}'");
            }
            key = k.Value;
        }
        if (key == 0)
        {
            throw new FormatException($"hotkey '{spec}' has no key");
        }
        if (mods == 0)
        {
            // An unmodified key would steal that key system-wide, from every app.
            throw new FormatException($"hotkey '{spec}' needs a modifier");
        }
        return (mods, key);
    }

    /// <summary>Virtual-key codes. Letters and digits are their own codes.</summary>
    private static uint? Key(string p) => p switch
    {
        "space" => 0x20,
        "enter" or "return" => 0x0D,
        "tab" => 0x09,
        _ when p.Length == 1 && p[0] is >= 'a' and <= 'z' => char.ToUpperInvariant(p[0]),
        _ when p.Length == 1 && char.IsAsciiDigit(p[0]) => p[0],
        _ when p.Length is 2 or 3 && p[0] == 'f' && int.TryParse(p[1..], out var n) && n is >= 1 and <= 24
            => (uint)(0x70 + n - 1),
        _ => null,
    };
}

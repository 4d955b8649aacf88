/*
 * Declares the user32 calls that register and release a window's global hotkey; SetLastError lets
 * a caller read the failure code after false.
 */
using System.Runtime.InteropServices;
using Spot.Client;

namespace Spot.WinUI;

/// <summary>The user32 hot-key calls that <see cref="HotKey"/> makes.</summary>
internal static class Native
{
    public const uint MOD_NOREPEAT = HotKeySpec.MOD_NOREPEAT;

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool RegisterHotKey(nint hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool UnregisterHotKey(nint hWnd, int id);
}

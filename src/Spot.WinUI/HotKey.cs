/*
 * Parses the hot key text into modifiers and key, installs a subclass procedure with subclass id 1
 * on the window, then registers the key with MOD_NOREPEAT added.
 */
using System.Runtime.InteropServices;
using Spot.Client;

namespace Spot.WinUI;

/// <summary>
/// Registers one global hot key against the window's HWND and forwards
/// WM_HOTKEY through a comctl32 window-subclass (no WinUI 3 message API).
/// </summary>
internal sealed class HotKey : IDisposable
{
    /// <summary>
    /// Id tags this registration: Proc matches WM_HOTKEY's wParam against it and Dispose
    /// unregisters by it.
    /// </summary>
    private const int Id = 0x5350;
    private const uint WM_HOTKEY = 0x0312;
    private delegate nint SubclassProc(nint h, uint msg, nint w, nint l,
        nuint id, nuint data);

    private readonly nint _hwnd;
    private readonly Action _onPress;
    /// <summary>
    /// Holding the delegate in a field keeps it alive while native code calls it through the
    /// installed subclass.
    /// </summary>
    private readonly SubclassProc _proc;

    [DllImport("comctl32.dll")] private static extern bool SetWindowSubclass(
        nint h, SubclassProc p, nuint id, nuint data);
    [DllImport("comctl32.dll")] private static extern bool RemoveWindowSubclass(
        nint h, SubclassProc p, nuint id);
    [DllImport("comctl32.dll")] private static extern nint DefSubclassProc(
        nint h, uint msg, nint w, nint l);

    /// <summary>
    /// Holds RegisterHotKey's result; the subclass is installed even when registration fails.
    /// </summary>
    public bool Registered { get; }

    public HotKey(nint hwnd, string spec, Action onPress)
    {
        _hwnd = hwnd;
        _onPress = onPress;
        _proc = Proc;
        (uint mods, uint key) = HotKeySpec.Parse(spec);
        SetWindowSubclass(hwnd, _proc, 1, 0);
        Registered = Native.RegisterHotKey(hwnd, Id,
            mods | Native.MOD_NOREPEAT, key);
    }

    private nint Proc(nint h, uint msg, nint w, nint l, nuint id, nuint data)
    {
        // A matching hot key is handled and returns 0; every other message goes on through
        // DefSubclassProc.
        if (msg == WM_HOTKEY && w == Id) { _onPress(); return 0; }
        return DefSubclassProc(h, msg, w, l);
    }

    public void Dispose()
    {
        Native.UnregisterHotKey(_hwnd, Id);
        // Removal passes the same delegate and subclass id 1 that the constructor installed.
        RemoveWindowSubclass(_hwnd, _proc, 1);
    }
}

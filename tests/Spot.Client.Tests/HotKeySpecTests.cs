/*
 * Checks HotKeySpec.Parse both ways. Valid specs give a modifier mask and a virtual-key code
 * whatever their letter case and spacing around '+', with "meta" and "Win" both meaning MOD_WIN.
 * Malformed specs throw FormatException, and its message names the reason.
 */
namespace Spot.Client.Tests;

public class HotKeySpecTests
{
    [Theory]
    [InlineData("Ctrl+Shift+Space", HotKeySpec.MOD_CONTROL | HotKeySpec.MOD_SHIFT, 0x20u)]
    [InlineData("alt + f12", HotKeySpec.MOD_ALT, 0x7Bu)]
    [InlineData("Win+Control+7", HotKeySpec.MOD_WIN | HotKeySpec.MOD_CONTROL, (uint)'7')]
    [InlineData("meta+k", HotKeySpec.MOD_WIN, (uint)'K')]
    public void Parse_GivesModifierMaskAndVirtualKey(string spec, uint mods, uint key)
    {
        Assert.Equal((mods, key), HotKeySpec.Parse(spec));
    }

    [Theory]
    [InlineData("Ctrl+Shift", "has no key")]
    [InlineData("Ctrl+A+B", "has more than one key")]
    [InlineData("Ctrl+F25", "unknown key 'F25'")]
    [InlineData("Space", "needs a modifier")]
    public void Parse_RejectsABadSpecWithItsReason(string spec, string reason)
    {
        FormatException e = Assert.Throws<FormatException>(() => HotKeySpec.Parse(spec));
        Assert.Contains(reason, e.Message);
    }
}

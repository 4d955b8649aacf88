/*
 * Tests the Markdown parser that both reply views use. Block parsing is checked on one mixed input
 * with CRLF and LF line ends, '-', '*' and '•' bullets nested in two-space steps, and '1.' and
 * '2)' items that also become bullets. Adjacent lines join into one paragraph with a space, and a
 * blank line starts a new one. Inline parsing splits out code and bold runs.
 */
namespace Spot.Client.Tests;

public class MarkdownTests
{
    [Fact]
    public void Parse_SplitsHeadingsBulletsAndParagraphs()
    {
        List<MdBlock> blocks = Markdown.Parse(
            "## Title\r\n- one\n  * two\n    • three\n1. four\n2) five\nfirst line\nsecond line\n\nnext");

        Assert.Equal(
            [
                (MdBlockKind.Heading, 0, "Title"),
                (MdBlockKind.Bullet, 0, "one"),
                (MdBlockKind.Bullet, 1, "two"),
                (MdBlockKind.Bullet, 2, "three"),
                (MdBlockKind.Bullet, 0, "four"),
                (MdBlockKind.Bullet, 0, "five"),
                (MdBlockKind.Paragraph, 0, "first line second line"),
                (MdBlockKind.Paragraph, 0, "next"),
            ],
            blocks.Select(b => (b.Kind, b.Indent, string.Concat(b.Runs.Select(r => r.Text)))));
    }

    [Fact]
    public void Inline_GivesCodeAndBoldRuns()
    {
        // A closed marker may touch the text around it, as "now**bold**" shows, and a '*' inside a
        // code span stays literal.
        Assert.Equal(
            [
                new MdRun("run ", MdStyle.Plain),
                new MdRun("a*b", MdStyle.Code),
                new MdRun(" now", MdStyle.Plain),
                new MdRun("bold", MdStyle.Bold),
            ],
            Markdown.Inline("run `a*b` now**bold**"));
    }

    [Theory]
    [InlineData(@"D:\src `x")]
    [InlineData("a **lone marker")]
    [InlineData("2 * 3")]
    public void Inline_LeavesAnUnclosedMarkerLiteral(string text)
    {
        // Each unclosed backtick or '**', and a lone '*' between spaces, leaves the whole input as
        // one plain run.
        Assert.Equal([new MdRun(text, MdStyle.Plain)], Markdown.Inline(text));
    }
}

/*
 * Parses a narrow Markdown subset into blocks of styled runs. Parse classifies each line as blank,
 * heading, bullet or text. Consecutive text lines collect in para and become one Paragraph when
 * Flush runs, which blank lines, headings and bullets trigger first so block order follows the
 * source. Inline splits each block's text into Plain, Code and Bold runs.
 */
using System.Collections.Generic;
using System.Text;

namespace Spot.Client;

public sealed record MdRun(string Text, MdStyle Style);

public sealed record MdBlock(MdBlockKind Kind, int Indent, IReadOnlyList<MdRun> Runs);

/// <summary>
/// A small subset of Markdown: headings, bullets, paragraphs,
/// inline `code` and **bold**. Deliberately not a CommonMark implementation.
/// Pure - no rendering happens here.
/// </summary>
public static class Markdown
{
    public static List<MdBlock> Parse(string text)
    {
        var blocks = new List<MdBlock>();
        var para = new List<string>();

        void Flush()
        {
            if (para.Count == 0)
            {
                return;
            }
            // Lines are joined with single spaces, so wrapped lines read as one paragraph.
            blocks.Add(new MdBlock(MdBlockKind.Paragraph, 0, Inline(string.Join(' ', para))));
            para.Clear();
        }

        foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            var line = raw.TrimEnd();
            var trimmed = line.TrimStart();
            // Two leading whitespace characters make one level, rounding down: four spaces give 1,
            // three give 1.
            var indent = (line.Length - trimmed.Length) / 2;
            if (trimmed.Length == 0)
            {
                Flush();
            }
            else if (trimmed.StartsWith('#'))
            {
                Flush();
                // All leading '#' are stripped and the level discarded, so "## Setup" becomes
                // heading "Setup".
                blocks.Add(new MdBlock(MdBlockKind.Heading, 0, Inline(trimmed.TrimStart('#').Trim())));
            }
            else if (BulletBody(trimmed) is { } body)
            {
                Flush();
                blocks.Add(new MdBlock(MdBlockKind.Bullet, indent, Inline(body)));
            }
            else
            {
                para.Add(trimmed);
            }
        }
        // Keeps a paragraph that runs to the end of the text.
        Flush();
        return blocks;
    }

    private static string? BulletBody(string s)
    {
        if (s.Length > 2 && s[0] is '-' or '*' or '•' && s[1] == ' ')
        {
            return s[2..];
        }
        var i = 0;
        while (i < s.Length && char.IsDigit(s[i]))
        {
            i++;
        }
        // Numbered items also count: "12. item" stops the digit scan at i = 2, sees ". " and
        // returns "item", dropping the number.
        return i > 0 && i + 1 < s.Length && s[i] is '.' or ')' && s[i + 1] == ' ' ? s[(i + 2)..] : null;
    }

    /// <summary>
    /// Inline `code` and **bold**. An unclosed marker is left as a literal, so a
    /// path like D:\src or a lone asterisk renders as typed.
    /// </summary>
    public static List<MdRun> Inline(string s)
    {
        var runs = new List<MdRun>();
        var i = 0;
        var plain = new StringBuilder();

        void Emit(string t, MdStyle st)
        {
            if (plain.Length > 0)
            {
                runs.Add(new MdRun(plain.ToString(), MdStyle.Plain));
                plain.Clear();
            }
            if (t.Length > 0)
            {
                runs.Add(new MdRun(t, st));
            }
        }

        while (i < s.Length)
        {
            // An unmatched backtick makes IndexOf return -1, failing the > 0 test, so it stays
            // plain text. Example: "a `b` c" gives Plain "a ", Code "b", Plain " c".
            if (s[i] == '`' && s.IndexOf('`', i + 1) is > 0 and var tick)
            {
                Emit(s[(i + 1)..tick], MdStyle.Code);
                i = tick + 1;
            }
            else if (i + 1 < s.Length && s[i] == '*' && s[i + 1] == '*'
                && s.IndexOf("**", i + 2, System.StringComparison.Ordinal) is > 0 and var end)
            {
                Emit(s[(i + 2)..end], MdStyle.Bold);
                i = end + 2;
            }
            else
            {
                plain.Append(s[i]);
                i++;
            }
        }
        // Flushes trailing plain text; the empty string adds no run.
        Emit("", MdStyle.Plain);
        return runs;
    }
}

/*
 * Parses a server-sent event stream line by line, gathering "event" and "data" fields until a
 * blank line or end of stream closes the block. Build then deserializes the joined data as a
 * SpotEvent and settles its Type. Comment lines and all other fields, such as id or retry, are
 * skipped.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace Spot.Client;

/// <summary>Minimal SSE reader: yields one <see cref="SpotEvent"/> per event block.</summary>
public static class SseParser
{
    public static async IAsyncEnumerable<SpotEvent> ParseAsync(
        Stream stream,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        using StreamReader reader = new(stream, Encoding.UTF8);
        string? evName = null;
        StringBuilder data = new();
        // hasData separates "no data line yet" from a data line with an empty value.
        bool hasData = false;
        while (true)
        {
            string? line = await reader.ReadLineAsync(ct).ConfigureAwait(false);
            if (line is null || line.Length == 0)
            {
                // A block holding only comments or unknown fields yields nothing.
                if (hasData || evName is not null)
                {
                    yield return Build(evName, data.ToString());
                    evName = null;
                    data.Clear();
                    hasData = false;
                }
                // A final block with no trailing blank line is still emitted before stopping.
                if (line is null)
                {
                    yield break;
                }
                continue;
            }
            if (line[0] == ':')
            {
                continue;
            }
            // For "data: {}" the field is "data" and the value is "{}". Only one leading space is
            // removed, and a line with no colon is a field with an empty value.
            int colon = line.IndexOf(':');
            string field = colon < 0 ? line : line.Substring(0, colon);
            string value = colon < 0 ? "" : line.Substring(colon + 1);
            if (value.StartsWith(' '))
            {
                value = value.Substring(1);
            }
            switch (field)
            {
                case "event":
                    evName = value;
                    break;
                case "data":
                    // Lines "data: a" then "data: b" join to "a\nb".
                    if (hasData)
                    {
                        data.Append('\n');
                    }
                    data.Append(value);
                    hasData = true;
                    break;
            }
        }
    }

    internal static SpotEvent Build(string? evName, string data)
    {
        SpotEvent ev;
        if (data.Length == 0)
        {
            // An event-only block, such as "event: done", gets a default event here.
            ev = new SpotEvent();
        }
        else
        {
            try
            {
                ev = JsonSerializer.Deserialize<SpotEvent>(data) ?? new SpotEvent();
            }
            catch (JsonException e)
            {
                // Bad JSON becomes an error event instead of ending the stream, and the event name
                // is dropped.
                return new SpotEvent { Type = "error", Reason = "bad event json: " + e.Message };
            }
        }
        // A non-empty event field overrides any Type from the JSON, and "message" is the fallback
        // when neither is set.
        string name = string.IsNullOrEmpty(evName) ? ev.Type : evName;
        if (string.IsNullOrEmpty(name))
        {
            name = "message";
        }
        return ev with { Type = name };
    }
}

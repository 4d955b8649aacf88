/*
 * Feeds SseParser UTF-8 text through a MemoryStream and collects every event it yields, checking
 * how blocks, names, data lines and bad JSON are handled.
 */
using System.Text;

namespace Spot.Client.Tests;

public class SseParserTests
{
    private static async Task<List<SpotEvent>> Parse(string text)
    {
        List<SpotEvent> events = [];
        await foreach (SpotEvent ev in SseParser.ParseAsync(new MemoryStream(Encoding.UTF8.GetBytes(text))))
        {
            events.Add(ev);
        }
        return events;
    }

    [Fact]
    public async Task ParseAsync_YieldsOneEventPerBlock()
    {
        // A ':' comment line is skipped. An event: name overrides the JSON's type, while a block
        // without one takes its type from the data. Several data: lines join with a newline, and a
        // final block with no closing blank line still yields.
        List<SpotEvent> events = await Parse(
            ": keep-alive\n" +
            "event: text\ndata: {\"type\": \"other\", \"text\": \"hi\"}\n\n" +
            "data: {\"type\": \"approval\", \"id\": \"a1\", \"context\": {\"n\":\ndata: 1}}\n\n" +
            "event: done\n");

        Assert.Equal(["text", "approval", "done"], events.Select(e => e.Type));
        Assert.Equal("hi", events[0].Text);
        Assert.Equal("a1", events[1].Id);
        Assert.Equal("{\"n\":\n1}", events[1].Context?.GetRawText());
    }

    [Fact]
    public async Task ParseAsync_TurnsBadJsonIntoAnErrorEvent()
    {
        // Invalid JSON does not throw; it comes out as one error event whose reason starts with
        // "bad event json".
        SpotEvent ev = Assert.Single(await Parse("event: text\ndata: {oops\n\n"));

        Assert.Equal("error", ev.Type);
        Assert.StartsWith("bad event json", ev.Reason);
    }
}

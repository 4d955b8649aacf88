// The library's example, against a running Spot daemon:
//   dotnet run --project examples/Spot.Client.Example -- "question" [mode]

using System.Text;
using Spot.Client;

string hotkey = SpotConfig.Hotkey();
// HotKeySpec.Parse throws FormatException on a bad spec; the example prints the reason and carries
// on, since nothing below needs the hotkey.
try
{
    (uint mods, uint key) = HotKeySpec.Parse(hotkey);
    Console.WriteLine($"hotkey: {hotkey} (modifiers 0x{mods:X}, key 0x{key:X2})");
}
catch (FormatException e)
{
    Console.WriteLine($"hotkey: {e.Message}");
}
Console.WriteLine($"settings: {SpotConfig.SettingsUrl()}");

using SpotdClient client = SpotdClient.FromSpotDir();
ContextSnapshot context = await client.GetContextAsync();
Console.WriteLine($"context: {context.Summary} ({string.Join("; ", context.Errors)})");

StringBuilder reply = new();
// The mode defaults to "ask" when only the question is given.
await foreach (SpotEvent ev in client.QueryAsync(new SpotQuery(args[0], args.Length > 1 ? args[1] : "ask")))
{
    switch (ev.Type)
    {
        case "text":
            reply.Append(ev.Text);
            break;
        case "approval":
            Console.Write($"{ev.Title} [{string.Join("/", ev.Options ?? [])}]: ");
            // A closed input gives null from ReadLine, which is sent as an empty answer.
            await client.ResolveApprovalAsync(ev.Id!, Console.ReadLine()?.Trim() ?? "");
            break;
        case "error":
            Console.WriteLine($"error: {ev.Reason}");
            break;
    }
}

// Parsed only once the stream has ended, so lines split across text events are whole again.
foreach (MdBlock block in Markdown.Parse(reply.ToString()))
{
    string text = string.Concat(block.Runs.Select(r => r.Text));
    Console.WriteLine(block.Kind == MdBlockKind.Bullet ? $"{new string(' ', 2 * block.Indent)}- {text}" : text);
}

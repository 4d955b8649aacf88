/*
 * Integration tests that run the spot daemon as a child process and talk to it through
 * SpotdClient. DaemonFixture is shared through IClassFixture, so one daemon and one temporary
 * SPOT_HOME serve every test in DaemonTests and are removed after the last one. Each test builds
 * its own client from the fixture's directory, where the daemon keeps its token and socket. Ask
 * drains a query stream into a list and can act on each event while the stream is still open,
 * which the approval test depends on.
 */
using System.Diagnostics;
using System.Net;

namespace Spot.Client.Tests;

/// <summary>Starts the stand-in daemon (<c>spot daemon</c>) in a temporary SPOT_HOME and waits for its socket.</summary>
public sealed class DaemonFixture : IDisposable
{
    /// <summary>
    /// Created up front and passed as SPOT_HOME, so the daemon's token and socket land here and not
    /// in the user's home directory.
    /// </summary>
    public string Dir { get; } = Directory.CreateTempSubdirectory("spot-home-").FullName;

    public Process Daemon { get; }

    public DaemonFixture()
    {
        ProcessStartInfo start = new("dotnet", [Path.Combine(AppContext.BaseDirectory, "spot.dll"), "daemon"]);
        start.Environment["SPOT_HOME"] = Dir;
        // ASP.NET configuration reads double underscores in environment names as section
        // separators, so this sets Logging:LogLevel:Default to Warning in the child.
        start.Environment["Logging__LogLevel__Default"] = "Warning";
        Daemon = Process.Start(start)!;
        Stopwatch waited = Stopwatch.StartNew();
        // The daemon deletes any old socket file before it listens, so the file appearing means it
        // is serving; polling every 50 ms gives up if the process exits or 30 seconds pass.
        while (!File.Exists(Path.Combine(Dir, "spotd.sock")))
        {
            if (Daemon.HasExited || waited.Elapsed > TimeSpan.FromSeconds(30))
            {
                throw new InvalidOperationException("the stand-in daemon did not open its socket");
            }
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        // The process is waited out after Kill so it is gone before the directory holding its
        // socket and token is deleted.
        Daemon.Kill();
        Daemon.WaitForExit();
        Directory.Delete(Dir, recursive: true);
    }
}

public class DaemonTests(DaemonFixture daemon) : IClassFixture<DaemonFixture>
{
    /// <summary>
    /// onEvent is awaited inside the loop so it can answer an approval while the daemon is still
    /// waiting; acting only after the loop would never end, because the daemon holds the stream
    /// open until the approval is answered.
    /// </summary>
    private static async Task<List<SpotEvent>> Ask(SpotdClient client, SpotQuery q, Func<SpotEvent, Task>? onEvent = null)
    {
        List<SpotEvent> events = [];
        await foreach (SpotEvent ev in client.QueryAsync(q))
        {
            events.Add(ev);
            if (onEvent is not null)
            {
                await onEvent(ev);
            }
        }
        return events;
    }

    [Fact]
    public async Task GetContextAsync_ReturnsTheDaemonsSnapshot()
    {
        using SpotdClient client = SpotdClient.FromSpotDir(daemon.Dir);

        ContextSnapshot ctx = await client.GetContextAsync();

        // The daemon reports its own process as the foreground app, so the pid is that of the
        // process the fixture started.
        Assert.Equal(daemon.Daemon.Id, ctx.Foreground.Pid);
        Assert.Contains(daemon.Daemon.Id.ToString(), ctx.Summary);
        Assert.NotEmpty(ctx.Errors);
    }

    [Fact]
    public async Task QueryAsync_StreamsTheReplyUpToDone()
    {
        using SpotdClient client = SpotdClient.FromSpotDir(daemon.Dir);

        List<SpotEvent> events = await Ask(client, new SpotQuery("what is spot"));

        Assert.Equal("done", events[^1].Type);
        Assert.All(events[..^1], e => Assert.Equal("text", e.Type));
        List<MdBlock> reply = Markdown.Parse(string.Concat(events.Select(e => e.Text)));
        Assert.Equal(MdBlockKind.Heading, reply[0].Kind);
        Assert.Equal("what is spot", reply[0].Runs[0].Text);
        // "what is spot" is three words, so the daemon's words bullet carries a bold run "3".
        Assert.Contains(reply, b => b.Kind == MdBlockKind.Bullet && b.Runs.Any(r => r.Text == "3"));
    }

    [Fact]
    public async Task ResolveApprovalAsync_LetsAnActQueryGoOn()
    {
        using SpotdClient client = SpotdClient.FromSpotDir(daemon.Dir);

        List<SpotEvent> events = await Ask(client, new SpotQuery("delete the file", "act"), ev =>
            ev.Type == "approval" ? client.ResolveApprovalAsync(ev.Id!, ev.Options![1]) : Task.CompletedTask);

        SpotEvent approval = Assert.Single(events, e => e.Type == "approval");
        Assert.Equal(["allow", "deny"], approval.Options!);
        Assert.Equal(["approval", "text", "done"], events.Skip(events.IndexOf(approval)).Select(e => e.Type));
        Assert.Contains("deny", events[^2].Text);
    }

    [Fact]
    public async Task QueryAsync_OnABlankQuery_YieldsAnErrorThenDone()
    {
        using SpotdClient client = SpotdClient.FromSpotDir(daemon.Dir);

        // The daemon treats whitespace-only text as empty and sends an error followed by done.
        List<SpotEvent> events = await Ask(client, new SpotQuery(" "));

        Assert.Equal(["error", "done"], events.Select(e => e.Type));
        Assert.Equal("empty query", events[0].Reason);
    }

    [Fact]
    public async Task Requests_FailOnAWrongTokenOrAnUnknownApproval()
    {
        using SpotdClient client = SpotdClient.FromSpotDir(daemon.Dir);
        using SpotdClient stranger = new(
            new HttpClient(SpotdClient.UnixHandler(Path.Combine(daemon.Dir, "spotd.sock"))) { BaseAddress = new Uri("http://spotd/") },
            "wrong");

        HttpRequestException denied = await Assert.ThrowsAsync<HttpRequestException>(() => stranger.GetContextAsync());
        HttpRequestException unknown = await Assert.ThrowsAsync<HttpRequestException>(
            () => client.ResolveApprovalAsync("no-such-id", "allow"));

        Assert.Equal(HttpStatusCode.Unauthorized, denied.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }
}

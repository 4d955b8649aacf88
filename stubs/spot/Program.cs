// A stand-in for the Spot daemon (spotd), which is not in this repository and cannot be had.
// Run as `spot daemon`: it serves the daemon's API on the unix socket $SPOT_HOME/spotd.sock
// (else ~/.spot/spotd.sock) behind the bearer token in the file `token` beside it. It has no
// agent: every reply is computed from the request it answers.

using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
using Spot.Client;

if (args is not ["daemon"])
{
    Console.Error.WriteLine("usage: spot daemon");
    return 2;
}

string dir = SpotdClient.SpotDir();
Directory.CreateDirectory(dir);
string tokenPath = Path.Combine(dir, "token");
if (!File.Exists(tokenPath))
{
    File.WriteAllText(tokenPath, Convert.ToHexString(RandomNumberGenerator.GetBytes(32)));
}
string token = File.ReadAllText(tokenPath).Trim();
string socket = Path.Combine(dir, "spotd.sock");
File.Delete(socket);

WebApplicationBuilder builder = WebApplication.CreateBuilder();
builder.WebHost.ConfigureKestrel(k => k.ListenUnixSocket(socket));
WebApplication app = builder.Build();

// The approvals that running queries wait on, by id: the option and the actor that answered.
ConcurrentDictionary<string, TaskCompletionSource<ApprovalAnswer>> waiting = new();

app.Use(async (ctx, next) =>
{
    if (ctx.Request.Headers.Authorization != "Bearer " + token)
    {
        ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next(ctx);
});

app.MapGet("/context", () =>
{
    using Process self = Process.GetCurrentProcess();
    return new ContextSnapshot
    {
        Ts = DateTimeOffset.Now,
        Foreground = new Foreground { App = self.ProcessName, Pid = self.Id },
        Summary = $"{self.ProcessName} (pid {self.Id}) is in the foreground",
        Errors = ["this stand-in daemon tracks no foreground window"],
    };
});

app.MapPost("/query", async (SpotQuery q, HttpContext ctx) =>
{
    ctx.Response.ContentType = "text/event-stream";

    async Task Send(string name, object? data)
    {
        string json = data is null ? "" : $"data: {JsonSerializer.Serialize(data)}\n";
        await ctx.Response.WriteAsync($"event: {name}\n{json}\n", ctx.RequestAborted);
        await ctx.Response.Body.FlushAsync(ctx.RequestAborted);
    }

    try
    {
        if (string.IsNullOrWhiteSpace(q.Text))
        {
            await Send("error", new { reason = "empty query" });
        }
        else
        {
            int words = q.Text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
            string[] lines =
            [
                $"# {q.Text}\n",
                $"- mode: **{q.Mode}**\n",
                $"- agent: `{q.Agent ?? "default"}`\n",
                $"- words: **{words}**\n",
            ];
            foreach (string line in lines)
            {
                await Send("text", new { text = line });
            }
            if (q.Mode == "act")
            {
                string id = Guid.NewGuid().ToString("N");
                TaskCompletionSource<ApprovalAnswer> answer = new(TaskCreationOptions.RunContinuationsAsynchronously);
                waiting[id] = answer;
                try
                {
                    await Send("approval", new { id, title = $"Act on: {q.Text}", options = new[] { "allow", "deny" } });
                    ApprovalAnswer a = await answer.Task.WaitAsync(ctx.RequestAborted);
                    await Send("text", new { text = $"\nAnswered **{a.Option}** by `{a.Actor}`\n" });
                }
                finally
                {
                    waiting.TryRemove(id, out _);
                }
            }
        }
        await Send("done", null);
    }
    catch (OperationCanceledException)
    {
        // the client went away
    }
});

app.MapPost("/approvals/{id}", (string id, ApprovalAnswer a) =>
    waiting.TryRemove(id, out TaskCompletionSource<ApprovalAnswer>? answer) && answer.TrySetResult(a)
        ? Results.Ok()
        : Results.NotFound());

app.Run();
return 0;

/// <summary>The body of <c>POST /approvals/{id}</c>, as <see cref="SpotdClient.ResolveApprovalAsync"/> sends it.</summary>
internal sealed record ApprovalAnswer(string Option, string Actor);

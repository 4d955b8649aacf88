/*
 * Talks to a local daemon over HTTP carried on a unix domain socket. FromSpotDir reads a bearer
 * token from the data directory and builds an HttpClient whose handler dials spotd.sock for every
 * connection. The constructor puts that token in the client's default headers, so every later
 * request carries it. Queries post JSON and read the response as server-sent events through
 * SseParser, ending after a "done" event; context and approval calls are plain request/response.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;

namespace Spot.Client;

/// <summary>HTTP client over a unix socket for spotd.</summary>
public sealed class SpotdClient : IDisposable
{
    private readonly HttpClient _http;

    /// <summary>Wrap an existing <see cref="HttpClient"/> (tests).</summary>
    public SpotdClient(HttpClient http, string token)
    {
        // The client takes over this HttpClient: the Authorization default below replaces any
        // existing one, and Dispose disposes it.
        _http = http;
        _http.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", token);
    }

    /// <summary>The spot data directory ($SPOT_HOME else ~/.spot).</summary>
    public static string SpotDir()
    {
        string? p = Environment.GetEnvironmentVariable("SPOT_HOME");
        // An empty SPOT_HOME counts as unset and falls back to ~/.spot.
        return !string.IsNullOrEmpty(p)
            ? p
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".spot");
    }

    /// <summary>Reads the token and points at the running daemon's unix socket.</summary>
    public static SpotdClient FromSpotDir(string? dir = null)
    {
        dir ??= SpotDir();
        // Trim strips surrounding whitespace such as a trailing newline, which would otherwise end
        // up in the header; a missing token file throws here.
        string token = File.ReadAllText(Path.Combine(dir, "token")).Trim();
        HttpClient http = new(UnixHandler(Path.Combine(dir, "spotd.sock")))
        {
            // The host is never resolved, because the connect callback ignores the endpoint and
            // always dials the socket; the base only lets relative paths like "context" resolve.
            // An infinite timeout keeps long event streams from being cut off.
            BaseAddress = new Uri("http://spotd/"),
            Timeout = System.Threading.Timeout.InfiniteTimeSpan,
        };
        return new SpotdClient(http, token);
    }

    /// <summary>Routes connections to a unix socket (.NET 5+).</summary>
    public static SocketsHttpHandler UnixHandler(string socketPath) => new SocketsHttpHandler
    {
        ConnectCallback = async (_, ct) =>
        {
            Socket s = new(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
            try
            {
                await s.ConnectAsync(new UnixDomainSocketEndPoint(socketPath), ct).ConfigureAwait(false);
            }
            catch
            {
                // Disposing on a failed connect keeps the socket from leaking before the exception
                // is rethrown.
                s.Dispose();
                throw;
            }
            // ownsSocket lets the handler close the socket by disposing the stream.
            return new NetworkStream(s, ownsSocket: true);
        },
    };

    /// <summary>Fetch the ambient context.</summary>
    public async Task<ContextSnapshot> GetContextAsync(CancellationToken ct = default)
    {
        using HttpResponseMessage resp = await _http.GetAsync("context", ct).ConfigureAwait(false);
        // A non-success status throws HttpRequestException instead of parsing an error body.
        resp.EnsureSuccessStatusCode();
        // A literal JSON null body gives an empty snapshot rather than null.
        return await resp.Content.ReadFromJsonAsync<ContextSnapshot>(cancellationToken: ct)
                   .ConfigureAwait(false) ?? new ContextSnapshot();
    }

    /// <summary>Run a query and stream its events until "done".</summary>
    public async IAsyncEnumerable<SpotEvent> QueryAsync(
        SpotQuery q,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        using HttpRequestMessage req = new(HttpMethod.Post, "query")
        {
            Content = JsonContent.Create(q),
        };
        req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
        using HttpResponseMessage resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct)
            .ConfigureAwait(false);
        resp.EnsureSuccessStatusCode();

        // Because headers were read without buffering the body, events are parsed as they arrive.
        await using Stream stream = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        await foreach (SpotEvent ev in SseParser.ParseAsync(stream, ct).ConfigureAwait(false))
        {
            yield return ev;
            // The "done" event is yielded before stopping, and breaking disposes the stream and
            // response. If the stream ends first, enumeration simply ends.
            if (ev.Type == "done")
            {
                break;
            }
        }
    }

    /// <summary>Resolve a pending approval by id.</summary>
    public async Task ResolveApprovalAsync(string id, string option, string actor = "user",
        CancellationToken ct = default)
    {
        using HttpResponseMessage resp = await _http.PostAsJsonAsync(
            "approvals/" + Uri.EscapeDataString(id), new { option, actor }, ct).ConfigureAwait(false);
        resp.EnsureSuccessStatusCode();
    }

    public void Dispose() => _http.Dispose();
}

/*
 * Shapes the JSON context snapshot as records whose JsonPropertyName attributes bind each property
 * to its lowercase key; ContextSnapshot nests a Foreground, and initializers supply empty strings,
 * an empty list or a new Foreground when a key is absent.
 */
using System.Text.Json.Serialization;

namespace Spot.Client;

/// <summary>Matches `spotd context --json` contract.</summary>
public sealed record Foreground
{
    [JsonPropertyName("app")]
    public string App { get; init; } = "";

    [JsonPropertyName("pid")]
    public int Pid { get; init; }

    [JsonPropertyName("title")]
    public string Title { get; init; } = "";

    /// <summary>
    /// Unlike App and Title, this has no initializer, so an absent key leaves it null rather than
    /// empty.
    /// </summary>
    [JsonPropertyName("kind")]
    public string? Kind { get; init; }

    [JsonPropertyName("url")]
    public string? Url { get; init; }
}

public sealed record ContextSnapshot
{
    [JsonPropertyName("ts")]
    public DateTimeOffset Ts { get; init; }

    [JsonPropertyName("foreground")]
    public Foreground Foreground { get; init; } = new();

    [JsonPropertyName("summary")]
    public string Summary { get; init; } = "";

    [JsonPropertyName("errors")]
    public List<string> Errors { get; init; } = new();
}

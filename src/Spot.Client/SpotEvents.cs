using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Spot.Client;

// One record with nullable members holds every event type that crosses the
// wire. Context is the escape hatch for whatever an agent needs to pass
// back: stored verbatim as raw JSON.

/// <summary>One event exchanged with an agent.</summary>
public sealed record SpotEvent
{
    /// <summary>
    /// A message without "type" deserializes with Type as the empty string, not null.
    /// </summary>
    [JsonPropertyName("type")]
    public string Type { get; init; } = "";

    [JsonPropertyName("text")]
    public string? Text { get; init; }

    [JsonPropertyName("quote")]
    public string? Quote { get; init; }

    [JsonPropertyName("source")]
    public string? Source { get; init; }

    [JsonPropertyName("kind")]
    public string? Kind { get; init; }

    [JsonPropertyName("title")]
    public string? Title { get; init; }

    [JsonPropertyName("action")]
    public string? Action { get; init; }

    [JsonPropertyName("persona")]
    public string? Persona { get; init; }

    [JsonPropertyName("name")]
    public string? Name { get; init; }

    [JsonPropertyName("status")]
    public string? Status { get; init; }

    [JsonPropertyName("id")]
    public string? Id { get; init; }

    /// <summary>
    /// An absent list stays null, which a reader can tell apart from an empty array.
    /// </summary>
    [JsonPropertyName("options")]
    public List<string>? Options { get; init; }

    /// <summary>
    /// Same rule as Options: no "citations" key means null, not an empty list.
    /// </summary>
    [JsonPropertyName("citations")]
    public List<Citation>? Citations { get; init; }

    [JsonPropertyName("reason")]
    public string? Reason { get; init; }

    /// <summary>
    /// Kept as a JsonElement so nested content passes through without a schema. An absent key
    /// leaves it null.
    /// </summary>
    [JsonPropertyName("context")]
    public JsonElement? Context { get; init; }
}

/// <summary>One piece of grounding a reply points at.</summary>
public sealed record Citation(
    [property: JsonPropertyName("source")] string Source,
    [property: JsonPropertyName("quote")] string Quote);

/// <summary>The query sent to an agent.</summary>
public sealed record SpotQuery(
    [property: JsonPropertyName("text")] string Text,
    [property: JsonPropertyName("mode")] string Mode = "ask",
    [property: JsonPropertyName("agent")] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Agent = null);

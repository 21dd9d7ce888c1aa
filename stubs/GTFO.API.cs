// Stand-in for the mod library GTFO.API: the JSON settings that override files are read with.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GTFO.API.JSON;

public static class JsonSerializer
{
    public static JsonSerializerOptions DefaultSerializerSettings { get; } = new JsonSerializerOptions
    {
        Converters = { new JsonStringEnumConverter() },
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        PropertyNameCaseInsensitive = true
    };
}

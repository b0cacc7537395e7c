using System.Text.Json.Serialization;

namespace AceServe.Services;

[JsonSerializable(typeof(AceListLoader.AceSearchResultResponse))]
[JsonSerializable(typeof(Loaders.AceListLoader.AceStreamSearchResult[]))]
internal partial class SerializerContext : JsonSerializerContext
{
}

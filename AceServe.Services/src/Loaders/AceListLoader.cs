/*
 * Downloads a stream catalogue as JSON, keeps the most available entry per name, and turns each
 * into a StreamSource whose URL points at the configured host and port. Load does the whole job on
 * each call with its own HttpClient; Host and Port are fixed at construction, and
 * AceStreamSearchResult gives the JSON field mapping.
 */
using System.Text.Json.Serialization;

namespace AceServe.Services.Loaders;

using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using AceServe.Services.Converters;
using AceServe.Services.Model;

public class AceListLoader
{
    private static readonly StreamSource[] SystemStreamSources =
    [
        new()
        {
            Name = "Exit",
            Category = "System",
            Url = "AceServe:exit"
        }
    ];

    public AceListLoader(string host, int port)
    {
        this.Host = host;
        this.Port = port;
    }

    public async Task<IList<StreamSource>> Load(string state = "")
    {
        var results = new List<StreamSource>();

        using var httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.Add("User-Agent", "okhttp/2.5.0");

        // The ACESERVE_CATALOGUE_URL environment variable, when set, replaces the built-in
        // catalogue address.
        var responseMessage = await httpClient.GetAsync(Environment.GetEnvironmentVariable("ACESERVE_CATALOGUE_URL") ?? "https://api.acestream.me/all?api_version=1.0&api_key=test_api_key");
            
        // Throws on any non-success status, so Load fails instead of returning an empty list.
        responseMessage.EnsureSuccessStatusCode();

        // Deserialize the search results, then keep the most available entry per Name
        var raw = JsonSerializer.Deserialize(await responseMessage.Content.ReadAsStringAsync(), SerializerContext.Default.AceStreamSearchResultArray);
        // Entries sharing a name collapse to the one with the highest availability, null counted
        // as 0, then winners at or below 0 are dropped: A 0.4, A 0.9 and B null yield only A at
        // 0.9.
        var best = raw!
            .GroupBy(item => item.Name)
            .Select(group => group
                .OrderByDescending(item => item.Availability ?? 0)
                .First()
            )
            .Where(item => (item.Availability ?? 0) > 0);

        foreach (var aceStreamSearchResult in best)
        {
            var streamSource = new StreamSource { SourceType = "acestream" };
            streamSource.Name = aceStreamSearchResult.Name ?? string.Empty;
            if(string.IsNullOrEmpty(streamSource.Name))
                streamSource.Name = @"Unknown";
            streamSource.IconUrl = null;
            // Takes the first non-blank category, or "Unknown" when the array is null or holds
            // only blanks.
            streamSource.Category = aceStreamSearchResult.Categories?.Where(it => !string.IsNullOrWhiteSpace(it)).ToArray() switch
            {
                var cs when cs is null || cs.Length == 0 => "Unknown",
                var cs => cs.First()
            };
            // The URL of the stream is constructed using the configured host and port and the infohash of the search result
            streamSource.Url = $"http://{Host}:{Port}/ace/getstream?infohash={aceStreamSearchResult.Infohash}";
            results.Add(streamSource);
        }

        return results;
    }

    public string Host { get; }

    public int Port { get; }
        

    /// <summary>
    /// Mirrors one catalogue entry; JsonPropertyName binds each property to its snake_case JSON
    /// field.
    /// </summary>
    public class AceStreamSearchResult
    {
        [JsonPropertyName("infohash")]
        public string? Infohash { get; set; }
        [JsonPropertyName("name")]
        public string? Name { get; set; }
        [JsonPropertyName("availability")]
        public float? Availability { get; set; }
        [JsonPropertyName("availability_updated_at")]
        public int? _AvailabilityUpdatedAt { get; set; }
        [JsonPropertyName("categories")]
        public string[]? Categories { get; set; }
    }
}

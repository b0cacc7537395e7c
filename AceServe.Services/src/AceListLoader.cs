/*
 * Fetches search results from a stream engine at the configured host and port, page by page, and
 * turns each hit into a StreamSource whose Url points back at that host's getstream route. Each
 * JSON page is deserialized through SerializerContext into the nested response classes, which
 * mirror the reply's shape. Pages of 200 are requested from page 0 upward; a full page triggers
 * the next request, and an empty or short page ends the loop. Hits with no entry of status 2 are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.RegularExpressions;
using AceServe.Services.Model;

namespace AceServe.Services;

public class AceListLoader
{
    public AceListLoader(string host,int port)
    {
        Host=host;
        Port=port;
    }
    public string Host {get;}
    public int Port {get;}
    /// <summary>
    /// The query is escaped with Uri.EscapeDataString, so an empty default sends an empty query
    /// parameter. A non-success status, a null deserialization or a non-null error field throws,
    /// and items gathered from earlier pages are discarded.
    /// </summary>
    public async Task<IEnumerable<StreamSource>> Load(string query="")
    {
        var lst=new List<StreamSource>();
        var page=0;
        var page_size=200;
        using var client=new HttpClient();
        client.BaseAddress=new Uri($"http://{Host}:{Port}/");
        while(true)
        {
            var response=await client.GetAsync($"/search?page_size={page_size}&query={Uri.EscapeDataString(query)}&page={page}");
            response.EnsureSuccessStatusCode();
            var cnt_response=await response.Content.ReadAsStringAsync();
            var resp=JsonSerializer.Deserialize(cnt_response,SerializerContext.Default.AceSearchResultResponse)??throw new Exception();

            if(resp.Error!=null)
            {
                throw new Exception("Ace Stream Search Error: "+resp.Error);
            }
            var result=resp.Result;
           
            // A null result or an empty result page stops paging.
            if(result==null||result.Results.Length==0)break;

            foreach(var searchItem in result.Results)
            {

                var item=new StreamSource();
                item.Name=searchItem.Name??string.Empty;
                if(string.IsNullOrEmpty(item.Name))item.Name="Unknown";
                item.EpgName=MakeEpgName(item.Name);
                // Takes the first icon of type 0; IconUrl stays null when there are no icons or
                // none of that type.
                item.IconUrl=searchItem.Icons?.Where(it=>it.Type==0).Select(ic=>ic.Url).FirstOrDefault();

                // Among entries with status 2, the descending sort followed by FirstOrDefault
                // returns the one with the largest availability_updated_at. LINQ orders null keys
                // lowest, so an entry without one is taken only when no other has one.
                var stream_item=searchItem.Items.Where(it=>it.Status.HasValue && it.Status.Value==2).OrderByDescending(it=>it._AvailabilityUpdatedAt).FirstOrDefault();
                if(stream_item!=null)
                {
                    // Blank and whitespace-only categories are removed before the first one is
                    // taken. A null Categories gives a null array, and null?.Length>0 is false, so
                    // that case also falls back to "Unknown".
                    var categories=stream_item.Categories?.Where(it=>!string.IsNullOrWhiteSpace(it)).ToArray();
                    item.Category=categories?.Length>0? categories.First():"Unknown";
                    item.Url=$"http://{Host}:{Port}/ace/getstream?infohash={stream_item.Infohash}";
                    lst.Add(item);
                }
            }
            // With 200 results the next page is requested, while 137 ends the loop. A final page
            // of exactly 200 costs one more request, which comes back empty and exits at the
            // null-or-empty check.
            if(result.Results.Length>=page_size)
            {
                page++;
                continue;
            }
            break;
        }
        return lst;
    }
    /// <summary>
    /// Lazily captures the title, then any trailing two-character tags in brackets or parentheses,
    /// each with optional leading spaces. For example, "News [RU] (HD)" becomes "News". The capture
    /// needs at least one character, so a bare "[RU]" stays whole.
    /// </summary>
    static Regex lang=new Regex(@"^(.+?)(( *\[..\])|( *\(..\)))*$",RegexOptions.Compiled);
    string MakeEpgName(string title)
    {
        return lang.Replace(title,"$1").Trim();
    }
    public class AceSearchResultResponse
    {
        
        [JsonPropertyName("result")]public AceSearchResult? Result{get;set;}
        [JsonPropertyName("error")]public string? Error{get;set;}
    }
    public class AceSearchResult
    {
        [JsonPropertyName("total")]public int? Total {get;set;}
        [JsonPropertyName("results")]public AceSearchItem[]? Results {get;set;}
        [JsonPropertyName("time")]public float? Time {get;set;}

    }
    public class AceSearchItem
    {
        /// <summary>
        /// Typed as object so a non-string JSON name, such as a number, still deserializes; Name
        /// then renders it as text.
        /// </summary>
        [JsonPropertyName("name")] public object? _Name{get;set;}
        public string? Name=>_Name?.ToString();
        [JsonPropertyName("items")]public AceItem[]? Items {get;set;}
        [JsonPropertyName("icons")]public AceIcon[]? Icons{get;set;}
    }
    public class AceIcon
    {
        [JsonPropertyName("url")]public string? Url{get;set;}
         [JsonPropertyName("type")]public int Type{get;set;}
    }
    public class AceItem
    {
        [JsonPropertyName("status")]public int? Status{get;set;}
        [JsonPropertyName("languages")]public string[]? Languages { get; set;}
        [JsonPropertyName("name")]public string? Name{get;set;}
        [JsonPropertyName("countries")]public string[]? Countries { get; set;}
        [JsonPropertyName("infohash")]public string? Infohash{get;set;}
        [JsonPropertyName("channel_id")]public int? ChannelId{get;set;}
        [JsonPropertyName("availability_updated_at")]public int? _AvailabilityUpdatedAt{get;set;}
        /// <summary>
        /// Reads the raw value as seconds since the Unix epoch, so 86400 becomes one day after it.
        /// </summary>
        public DateTimeOffset? AvailabilityUpdatedAt=>_AvailabilityUpdatedAt==null?null:DateTimeOffset.FromUnixTimeSeconds(_AvailabilityUpdatedAt.Value);
        [JsonPropertyName("availability")]public float? Availability{get;set;}
        [JsonPropertyName("categories")]public string?[]? Categories{get;set;}
    }

}

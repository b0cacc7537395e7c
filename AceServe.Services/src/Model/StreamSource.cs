namespace AceServe.Services.Model;

/// <summary>
/// One playable stream of the catalogue.
/// </summary>
public class StreamSource
{
    public string Name { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string Url { get; set; } = string.Empty;
    public string? SourceType { get; set; }
    public string? IconUrl { get; set; }
    public string? EpgName { get; set; }
}

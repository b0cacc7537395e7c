namespace AceServe.Services.Model;

/// <summary>
/// A favourite or recently watched entry, pointing at a stream by Name and SourceType.
/// </summary>
public class UserSource
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? SourceType { get; set; }
}

using AceServe.Services.Model;

namespace AceServe.Services.Extensions;

public static class StreamSourceExtensions
{
    /// <summary>
    /// Sets IconUrl to the fallback when it is empty and returns the same source.
    /// </summary>
    public static StreamSource EnsureIconUrl(this StreamSource source, string fallback)
    {
        if (string.IsNullOrEmpty(source.IconUrl))
            source.IconUrl = fallback;
        return source;
    }
}

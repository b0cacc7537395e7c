/*
 * Maps channel names to icon image URLs using a lookup table read once, at construction, from an
 * embedded text resource of separator-delimited lines. LoadIcons finds and opens the resource,
 * ReadAllLines streams its lines, and LoadFromLines fills the case-insensitive dictionary that
 * GetIconUrl queries. If the resource is absent or reading throws, the table stays empty and every
 * lookup returns null.
 */
using System.Reflection;
using AceServe.Services.Loaders;

namespace AceServe.Services.Converters;

public class PrettyChannelIcons
{
    /// <summary>
    /// Keyed by channel name, compared ignoring case, with the icon file stem as the value.
    /// </summary>
    private Dictionary<string, string> icons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public static PrettyChannelIcons Instance { get; } = new();
    
    public PrettyChannelIcons()
    {
        LoadIcons();
    }

    public string? GetIconUrl(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        if (icons.TryGetValue(name, out var icon))
            return $"http://epg.one/img2/{icon}.png";
        return null;
    }

    private void LoadIcons()
    {
        try
        {
            var asm = typeof(PrettyChannelIcons).Assembly;
            // Any name ending in ".channels.txt" satisfies this test, so the first such resource
            // in manifest order is used.
            var resName = asm.GetManifestResourceNames()
                              .FirstOrDefault(n => n.EndsWith("Assets.channels.txt", StringComparison.OrdinalIgnoreCase) ||
                                                   n.EndsWith(".channels.txt", StringComparison.OrdinalIgnoreCase));
            if (resName != null)
            {
                using var stream = asm.GetManifestResourceStream(resName);
                if (stream != null)
                {
                    using var sr = new StreamReader(stream);
                    // The lazy line sequence is consumed here, while the reader and stream are
                    // still open.
                    LoadFromLines(ReadAllLines(sr));
                    return;
                }
            }
        }
        catch
        {
            // ignore
        }

        // If no embedded resource found or loading failed, we leave icons empty.
    }

    private static IEnumerable<string> ReadAllLines(StreamReader reader)
    {
        string? line;
        while ((line = reader.ReadLine()) != null)
            yield return line;
    }

    private void LoadFromLines(IEnumerable<string> lines)
    {
        var sep = new[] { '=', '\t', '|', ',', ';' };
        foreach (var raw in lines)
        {
            var l = raw?.Trim();
            if (string.IsNullOrWhiteSpace(l)) continue;
            if (l.StartsWith("#") || l.StartsWith(";") || l.StartsWith("//")) continue;

            // Split at the first separator
            var idx = l.IndexOfAny(sep);
            // Skips lines with no separator (-1), a separator in front (0) or one only at the end,
            // such as "news1" or "=News".
            if (idx <= 0 || idx == l.Length - 1) continue;

            var left = l.Substring(0, idx).Trim();
            var right = l.Substring(idx + 1).Trim();
            if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right)) continue;

            // Expected format from Assets: "icon  \t  channel"
            // left = icon (without extension), right = channel name
            // store Name -> icon  (icons dictionary maps channel name => icon)
            icons[right] = left;
        }
    }
}

/*
 * Tidies display text for channel and category names.
 */
using System.Text.RegularExpressions;

namespace AceServe.Services.Converters;

public static class PrettyConverter
{
    /// <summary>
    /// Lazy group 1 keeps the name, and the repeated group consumes any trailing " [xx]" or " (xx)"
    /// tags, so "Sport 1 [RU] (HD)" becomes "Sport 1".
    /// </summary>
    private static Regex lang = new Regex(@"^(.+?)(( *\[\w{2}\])|( *\(\w{2}\)))*$", RegexOptions.Compiled);

    public static string PrettyChannelName(string value)
    {
        if(string.IsNullOrEmpty(value)) return value;
            
        // Removes Country Code from channel names
        return lang.Replace(value, "$1").Trim();
    }
        
    public static string PrettyCategoryName(string value)
    {
        if(string.IsNullOrEmpty(value)) return value;
        // Replace _ with space
        value = value.Replace("_", " ");

        // After underscores become spaces, a two-character value is treated as a code: "ru" gives
        // "RU", while "music_VIDEO" gives "Music Video".
        if (value.Length == 2)
        {
            return value.ToUpper().Trim();
        }

        return string.Join(" ", value.Split([' '], StringSplitOptions.RemoveEmptyEntries)
                                        .Select(p => char.ToUpper(p[0]) + p.Substring(1).ToLower())).Trim();
    }
}

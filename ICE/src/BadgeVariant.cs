namespace ICE;

/// <summary>
/// Variant options for Badge.
/// </summary>
public enum BadgeVariant
{
    /// <summary>
    /// Default has value 0, which default(BadgeVariant) also yields.
    /// </summary>
    Default,
    Secondary,
    Destructive,
    Outline
}

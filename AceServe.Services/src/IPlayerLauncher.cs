namespace AceServe.Services;

/// <summary>
/// Hands a stream URL to a player of the platform.
/// </summary>
public interface IPlayerLauncher
{
    Task LaunchPlayerAsync(string url);
}

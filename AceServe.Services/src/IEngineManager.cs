namespace AceServe.Services;

/// <summary>
/// Starts and stops the streaming engine of the platform the app runs on.
/// </summary>
public interface IEngineManager
{
    bool IsRunning { get; }
    Task StartEngineAsync();
    Task StopEngineAsync();
}

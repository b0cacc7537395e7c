/*
 * Launches the bundled Python interpreter as a child process that runs an embedded script, with
 * search paths and a loopback host and port passed through environment variables. Each non-empty
 * output or error line is forwarded to OnOutput subscribers. Current holds the one tracked
 * process. EnsureStartedAsync unpacks the bundle and awaits Rpc.EnsureStartedAsync before
 * launching. EnsureFinishedAsync asks the engine over HTTP to shut down, kills it if it is still
 * running after about five seconds, and then stops Rpc.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AceServe.Droid.Helpers;

namespace AceServe.Droid.Engine;

class Python
{
    /// <summary>
    /// Compared by reference in the Exited handler and EnsureFinishedAsync, so handlers belonging
    /// to an older process never clear a newer one.
    /// </summary>
    internal static Process? Current = null;
    internal static event Action<string>? OnOutput;
    internal static bool IsRunning => Current != null && !Current.HasExited;
    private static async Task<ProcessStartInfo> GetProcessStartInfoAsync()
    {
        ProcessStartInfo start = new()
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        var bundleDir = Bundle.BundleDir;
        var libPath = Path.Combine(bundleDir, "python");
        // Colon-separated module search list: bundle root, interpreter home, its modules, its
        // stdlib folder and zipped stdlib, then the bundle's lib and egg folders.
        var pythonPath = string.Join(':', [
            bundleDir,
            libPath,
            Path.Combine(libPath, "lib/modules"),
            Path.Combine(libPath, "lib/stdlib"),
            Path.Combine(libPath, "lib/stdlib.zip"),
            Path.Combine(bundleDir, "lib"),
            Path.Combine(bundleDir, "eggs-unpacked"),
            Path.Combine(bundleDir, "eggs")
        ]);
        // The app's native library directory is listed first, so the loader searches it before any
        // bundle folder.
        var ldLibraryPath = string.Join(':', [
            Bundle.NativeLibraryDir,
            Path.Combine(bundleDir, "eggs-unpacked"),
            Path.Combine(bundleDir, "eggs"),
            Path.Combine(libPath, "lib"),
        ]);
        start.Environment.Add("PYTHONHOME", libPath);
        start.Environment.Add("PYTHONPATH", pythonPath);
        start.Environment.Add("ACESTREAM_HOME", Bundle.FilesDir);
        start.Environment.Add("AP_HOST", "127.0.0.1");
        // The engine reads its host and port from these variables; Rpc.Port is handed over as text.
        start.Environment.Add("AP_PORT", Rpc.Port.ToString());
        start.Environment.Add("LD_LIBRARY_PATH", ldLibraryPath);
        start.Environment.Add("TEMP", Path.Combine(bundleDir, "tmp"));
        // Above KitKat the interpreter is libpython38.so from the native library directory.
        // Otherwise python/bin/python inside the extracted bundle is run.
        start.FileName = Android.OS.Build.VERSION.SdkInt > Android.OS.BuildVersionCodes.Kitkat
                            ? Path.Combine(Bundle.NativeLibraryDir, "libpython38.so")
                            : Path.Combine(bundleDir, @"python/bin/python");
        var content = await PrepareMain();
        // The whole script is passed inline to -c inside double quotes. That is why PrepareMain
        // turns its double quotes into single ones.
        start.Arguments = $"-c \"{content}\" --access-token aceserve";
        start.Arguments += " --log-level error --log-debug 0";
        start.WorkingDirectory = bundleDir;
        return start;
    }
    private static async Task<string> PrepareMain()
    {
        String scriptPath = "AceServe.Droid.Engine.aceserve.py";
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(scriptPath)!)
        using (StreamReader reader = new StreamReader(stream))
        {
            // Every double quote becomes a single quote, so the script text cannot close the
            // double-quoted -c argument early.
            return (await reader.ReadToEndAsync()).Replace(@"""", @"'");
        }
    }
    internal static async Task EnsureStartedAsync(bool forceExtract = false, Action? exited = null, CancellationToken cancellationToken = default)
    {
        // Both steps run on every call, even when a process is already running. The unpack itself
        // is skipped when it is already present, unless forceExtract is set.
        Bundle.ExtractBundle(forceExtract);
        await Rpc.EnsureStartedAsync();
        if ((Current == null) || Current.HasExited)
        {
            // A log left by an earlier run is deleted before a new process starts.
            var logPath = Path.Combine(Bundle.BundleDir, "acestream.log");
            if (File.Exists(logPath))
            {
                File.Delete(logPath);
            }
            var start = await GetProcessStartInfoAsync().ConfigureAwait(false);
            // EnableRaisingEvents is required for the Exited handler below to fire at all.
            var process = new Process
            {
                StartInfo = start,
                EnableRaisingEvents = true
            };
            process.OutputDataReceived += (sender, e) =>
            {
                // Drops empty lines and the null line that arrives when the stream closes.
                if (!string.IsNullOrEmpty(e.Data))
                {
                    OnOutput?.Invoke(e.Data);
                }
            };
            process.ErrorDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    OnOutput?.Invoke(e.Data);
                }
            };
            // Clears Current once the process ends so IsRunning turns false and the next call
            // starts a fresh one; a process started since then, and its listener, are left alone.
            process.Exited += async (sender, e) =>
            {
                if (Current == process)
                {
                    await Rpc.EnsureFinishedAsync();
                    Current = null;
                }
                // exited is invoked for every end of this process, even when Current already
                // points at a newer one.
                exited?.Invoke();
            };
            // Current is assigned before Start so IsRunning and EnsureFinishedAsync can see the
            // process during startup; a failed start clears it, so the next call can try again.
            Current = process;
            try
            {
                process.Start();
            }
            catch
            {
                Current = null;
                throw;
            }
            // Asynchronous reading can only begin after Start. Both streams feed the same OnOutput
            // event.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }
    }

    internal static async Task EnsureFinishedAsync()
    {
        // Does nothing when no process is tracked or the tracked one has already exited.
        if (Current is { HasExited: false } process)
        {
            try
            {
                using var client = new HttpClient();
                // Any exception from the shutdown request is swallowed, and the polling below
                // still runs.
                await client.GetAsync("http://127.0.0.1:6878/aceserve/shutdown");
            }
            catch
            {
                // ignored
            }

            var tryCount = 5;
            // Polls once a second, at most 5 times, stopping early once the process has exited.
            while (tryCount-- > 0 && !process.HasExited)
            {
                await Task.Delay(TimeSpan.FromSeconds(1));
            }

            if (!process.HasExited)
            {
                // Forced end after the grace period. Current is cleared only if it still points at
                // this process, since the Exited handler may already have cleared it.
                process.Kill();
                await process.WaitForExitAsync();
                if (Current == process)
                    Current = null;
            }
            // An engine started again meanwhile keeps its listener.
            if (!IsRunning)
                await Rpc.EnsureFinishedAsync();
        }
    }
}

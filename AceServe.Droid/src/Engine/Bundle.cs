/*
 * Finds the app's files and native library directories and unpacks the embedded engine zip into a
 * folder. The unpack is skipped when the folder already has its version file, unless forced.
 */
using System.IO;
using System.IO.Compression;

namespace AceServe.Droid.Engine;

class Bundle
{
    internal static string FilesDir => Android.App.Application.Context.FilesDir!.AbsolutePath;
    internal static string NativeLibraryDir => Android.App.Application.Context.ApplicationInfo!.NativeLibraryDir!;
    internal static string AceHomeDir => FilesDir;
    internal static string BundleDir
    {
        get
        {
            // Reading this property creates the folder if it is missing, so callers can use the
            // path without checking for it.
            var dir = Path.Combine(FilesDir, "aceengine");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }
    }
    internal static void ExtractBundle(string destinationDir, bool force = false)
    {
        var engineVersionFile = Path.Combine(destinationDir, "engine_version.json");
        // The existence of engine_version.json is the only sign of a finished unpack; its content
        // is never read. With force set, the zip is extracted again over the existing files.
        if (!File.Exists(engineVersionFile) || force)
        {
            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }

            using var input = typeof(Bundle).Assembly.GetManifestResourceStream("AceServe.Droid.Engine.acebundle.zip")!;
            ZipFile.ExtractToDirectory(input, destinationDir, overwriteFiles: true);
        }
    }
    internal static void ExtractBundle(bool force = false) => ExtractBundle(BundleDir, force);
}

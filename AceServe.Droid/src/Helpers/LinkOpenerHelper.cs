/*
 * Opens a link or content in another app through an ACTION_VIEW intent. Blank or unparsable input
 * returns quietly, and launch errors are swallowed by StartActivitySafe. OpenContent also rewrites
 * file URIs into FileProvider content URIs on Android N and later and grants read permission.
 * Because launch errors are already swallowed, its chooser fallback runs only when preparing the
 * intent throws.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using AndroidX.Core.Content;
using System;
using Uri = Android.Net.Uri;

namespace AceServe.Droid.Helpers;

public static class LinkOpenerHelper
{
    public static void OpenUrl(Context context, string url, string chooserTitle = "Open link")
    {
        // A null context is the only input that throws. A blank url just returns.
        if (context is null) throw new ArgumentNullException(nameof(context));
        if (string.IsNullOrWhiteSpace(url)) return;

        Uri uri;
        try
        {
            // A parse failure returns silently instead of propagating.
            uri = Uri.Parse(url)!;
        }
        catch { return; }

        try
        {
            var view = new Intent(Intent.ActionView, uri);
            StartActivitySafe(context, view);
        }
        catch
        {
        }
    }
    public static void OpenContent(Context context, string url, string? mimeType = null, string chooserTitle = "Open content")
    {
        if (context is null) throw new ArgumentNullException(nameof(context));
        if (string.IsNullOrWhiteSpace(url)) return;

        Uri uri;
        try
        {
            uri = Uri.Parse(url)!;
        }
        catch { return; }

        try
        {
            // Runs before the intent is built, so the receiving app gets the rewritten URI.
            uri = NormalizeFileUriIfNeeded(context, uri);
            Intent viewIntent;
            if (!string.IsNullOrEmpty(mimeType))
            {
                viewIntent = new Intent(Intent.ActionView);
                viewIntent.SetDataAndType(uri, mimeType);
            }
            else
            {
                viewIntent = new Intent(Intent.ActionView, uri);
            }

            // Lets the receiving app read a content URI produced by the rewrite above.
            viewIntent.AddFlags(ActivityFlags.GrantReadUriPermission);

            StartActivitySafe(context, viewIntent);
        }
        catch
        {
            try
            {
                var fallback = new Intent(Intent.ActionView, uri);
                StartActivitySafe(context, Intent.CreateChooser(fallback, chooserTitle));
            }
            catch
            {
            }
        }
    }
    private static bool IsHttpScheme(Uri uri)
    {
        var scheme = uri.Scheme?.ToLowerInvariant();
        return scheme == "http" || scheme == "https";
    }
    private static void StartActivitySafe(Context context, Intent intent)
    {
        if (context is null || intent is null) return;

        try
        {
            // A non-Activity context, such as the application context, needs NewTask to start an
            // activity. An Activity starts it in its own task.
            if (context is not Activity) intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
            return;
        }
        catch
        {
        }
    }
    private static Uri NormalizeFileUriIfNeeded(Context context, Uri uri)
    {
        if (uri is null || context is null) return uri!;

        try
        {
            // Only file URIs on Android N and later are rewritten. Every other URI, and any
            // failure, comes back unchanged.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N && uri.Scheme == "file")
            {
                try
                {
                    // The authority must match a FileProvider registered for the package. If it
                    // does not, GetUriForFile throws and the original URI is returned.
                    var authority = context.PackageName + ".fileprovider";
                    var jfile = new Java.IO.File(uri.Path ?? string.Empty);
                    var contentUri = FileProvider.GetUriForFile(context, authority, jfile);
                    return contentUri ?? uri;
                }
                catch
                {
                    return uri;
                }
            }
        }
        catch
        {
        }

        return uri;
    }
}

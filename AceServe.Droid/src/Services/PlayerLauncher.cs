using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AceServe.Droid.Helpers;
using AceServe.Services;
using Uri = Android.Net.Uri;

namespace AceServe.Droid.Services
{
    /// <summary>
    /// Android-specific implementation of <see cref="IPlayerLauncher"/> that opens media URLs in external players.
    /// </summary>
    public class PlayerLauncher : IPlayerLauncher
    {
        #region IPlayerLauncher Implementation

        /// <summary>
        /// Opens the specified media URL in an external video player.
        /// </summary>
        /// <param name="url">The media stream URL to play.</param>
        /// <returns>A completed task (Android launches are fire-and-forget).</returns>
        public Task LaunchPlayerAsync(string url)
        {
            // The application context is used because no activity is available here.
            var context = Application.Context;
            LinkOpenerHelper.OpenContent(context, url, "video/*", "Open content");
            return Task.CompletedTask;
        }

        #endregion
    }
}

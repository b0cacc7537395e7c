/*
 * Reloads the acestream catalogue only when none is stored or a reload is forced, fetching streams
 * through the loader and passing them to the database, which tidies names and icons and replaces
 * the stored acestream rows.
 */
using AceServe.Services.Loaders;
using System.Threading.Tasks;

namespace AceServe.Services
{
    public class PlayListManager
    {
        public Loaders.AceListLoader AceListLoader { get; }

        private readonly AceDatabase aceDatabase;

        public PlayListManager(AceDatabase aceDatabase, Loaders.AceListLoader aceListLoader)
        {
            this.aceDatabase = aceDatabase;
            AceListLoader = aceListLoader;
        }

        /// <summary>
        /// Returns false without loading when acestream streams are stored and force is off; true
        /// after a reload.
        /// </summary>
        public async Task<bool> LoadPlayLists(bool force = false)
        {
            if (!force)
            {
                // Only acestream rows are counted, so streams of other source types never block a
                // load.
                var playListsCount = aceDatabase.StreamSources.Count(it => it.SourceType == "acestream");
                if (playListsCount > 0)
                    return false;
            }
            // The fetch finishes before any stored row is deleted, so a failing load leaves the
            // current catalogue in place.
            var streams = await AceListLoader.Load();
            
            aceDatabase.UpdateStreamSources(streams, "acestream", prettyChannelName: true, prettyChannelIcon: true);

            return true;
        }
    }
}

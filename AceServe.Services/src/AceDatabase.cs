/*
 * Stores stream sources, favorites and recently watched entries in one LiteDB file, opened once
 * through a shared static instance. Favorites and recent entries hold only a name and a source
 * type. The getters turn them back into full stream sources by matching both fields. Updating
 * sources cleans names and icons, then replaces every stored source of one type. Adding or
 * removing an entry raises a change notification after the write.
 */
using AceServe.Services.Model;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AceServe.Services
{
    public class AceDatabase : LiteDatabase
    {
        public static AceDatabase Instance => _instance;
        /// <summary>
        /// Created when the type is first used, so the default file is opened once for all callers
        /// of Instance.
        /// </summary>
        private static AceDatabase _instance = OpenDefault();

        /// <summary>
        /// Each read fetches the named collection again; favorites and recent entries share the
        /// UserSource shape but are kept in separate collections.
        /// </summary>
        public ILiteCollection<StreamSource> StreamSources { get => GetCollection<StreamSource>("stream_sources"); }
        public ILiteCollection<UserSource> Favorites { get => GetCollection<UserSource>("favorites"); }
        public ILiteCollection<UserSource> RecentlyWatched { get => GetCollection<UserSource>("recently_watched"); }

        /// <summary>
        /// The Name and Category indexes back the category queries below; EnsureIndex leaves an
        /// existing index as it is.
        /// </summary>
        public AceDatabase(string connectionString, BsonMapper? mapper = null) : base(connectionString, mapper)
        {
            StreamSources.EnsureIndex(x => x.Name);
            StreamSources.EnsureIndex(x => x.Category);
        }

        public bool IsFavorite(StreamSource source)
        {
            return Favorites.FindOne(x => x.Name == source.Name && x.SourceType == source.SourceType) != null;
        }

        /// <summary>
        /// A source already favored with the same Name and SourceType is skipped, so no duplicate
        /// is stored and no event fires.
        /// </summary>
        public void AddFavorite(StreamSource source)
        {
            if (Favorites.FindOne(x => x.Name == source.Name && x.SourceType == source.SourceType) != null)
                return;
            var fav = new UserSource { Id = Guid.NewGuid().ToString(), Name = source.Name, SourceType = source.SourceType };
            Favorites.Upsert(fav);
            FavoritesChanged?.Invoke();
        }
        public void RemoveFavorite(StreamSource source)
        {
            var fav = Favorites.FindOne(x => x.Name == source.Name && x.SourceType == source.SourceType);
            if (fav != null)
            {
                Favorites.Delete(fav.Id);
                FavoritesChanged?.Invoke();
            }
        }
        /// <summary>
        /// A favorite whose stream source is no longer stored is left out of the result but stays
        /// in the collection.
        /// </summary>
        public IList<StreamSource> GetFavorites()
        {
            var results = new List<StreamSource>();
            foreach (var fav in Favorites.FindAll())
            {
                var source = StreamSources.FindOne(x => x.Name == fav.Name && x.SourceType == fav.SourceType);
                if (source != null)
                    results.Add(source);
            }
            return results;
        }

        /// <summary>
        /// Deleting the earlier entry first moves a rewatched source to the newest position instead
        /// of listing it twice.
        /// </summary>
        public void AddRecentlyWatched(StreamSource source)
        {
            var entry = RecentlyWatched.FindOne(x => x.Name == source.Name && x.SourceType == source.SourceType);
            if (entry != null)
                RecentlyWatched.Delete(entry.Id);

            // Ids are ObjectIds, which sort in the order they are made, so the store lists the
            // entries oldest first.
            entry = new UserSource { Id = ObjectId.NewObjectId().ToString(), Name = source.Name, SourceType = source.SourceType };
            RecentlyWatched.Upsert(entry);

            // Keeps the list at 50. With 50 entries, adding a new source makes 51 and the oldest
            // is removed. Re-adding a listed source leaves the count at 50.
            if (RecentlyWatched.Count() > 50)
            {
                var oldest = RecentlyWatched.Query().FirstOrDefault();
                if (oldest != null)
                    RecentlyWatched.Delete(oldest.Id);
            }
            RecentlyWatchedChanged?.Invoke();
        }
        public IList<StreamSource> GetRecentlyWatched()
        {
            var results = new List<StreamSource>();
            foreach (var entry in RecentlyWatched.FindAll())
            {
                var source = StreamSources.FindOne(x => x.Name == entry.Name && x.SourceType == entry.SourceType);
                if (source != null)
                    results.Add(source);
            }
            // Turns the oldest-first store order into newest first.
            results.Reverse();

            return results;
        }

        public event Action? FavoritesChanged;
        Action? RecentlyWatchedChanged;

        /// <summary>
        /// The given objects are changed in place before they are stored.
        /// </summary>
        public void UpdateStreamSources(IList<StreamSource> streams, string sourceType, bool prettyChannelName = true, bool prettyChannelIcon = true)
        {
            if (prettyChannelName)
            {
                foreach (var stream in streams)
                {
                    stream.Name = Services.Converters.PrettyConverter.PrettyChannelName(stream.Name);
                    if (!string.IsNullOrEmpty(stream.Category))
                        stream.Category = Services.Converters.PrettyConverter.PrettyCategoryName(stream.Category);
                }
            }

            // This runs after renaming, so when both flags are set the icons are looked up by the
            // prettified name.
            if (prettyChannelIcon)
            {
                foreach (var stream in streams)
                {
                    stream.IconUrl = Services.Converters.PrettyChannelIcons.Instance.GetIconUrl(stream.Name);
                }
            }

            // Replaces every source of this type; an empty list removes them all.
            StreamSources.DeleteMany(it => it.SourceType == sourceType);
            StreamSources.InsertBulk(streams);
        }

        public IList<CategoryItem> GetCategories()
        {
            var results = new List<CategoryItem>();

            // For example, categories Sports, Sports and News give two items, with counts 2 and 1.
            // Sources with no category are left out.
            var categories = StreamSources.Query().Where(x => !string.IsNullOrEmpty(x.Category)).Select(x => x.Category).ToList().Distinct();
            foreach (var category in categories)
            {
               var count = StreamSources.Count(x => x.Category == category);
               results.Add(new CategoryItem { Name = category, ItemType = CategoryItemType.Category, StreamCount = count });
            }

            return results;
        }
        public IList<StreamSource> GetStreamSourcesByCategory(string category)
        {
            return StreamSources.Find(x => x.Category == category).ToList();
        }

        #region Initialization
        public static AceDatabase OpenDefault()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var localFolder = Path.Combine(folder, ".aceserve");
            
            // CreateDirectory does nothing if the folder exists, so the database file has a folder
            // on the first run.
            Directory.CreateDirectory(localFolder);

            var dbfile = Path.Combine(localFolder, "aceserve.db");

            return new AceDatabase(dbfile);
        }
        #endregion
    }
}

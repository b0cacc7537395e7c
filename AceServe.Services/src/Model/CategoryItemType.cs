/*
 * Kinds of category list entries: plain categories, favorites and last-seen items.
 */
namespace AceServe.Services.Model;

public enum CategoryItemType
{
    Category,
    Favorite,
    LastSeen
}

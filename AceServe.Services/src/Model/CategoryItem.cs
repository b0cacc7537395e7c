/*
 * Holds a category's name, kind and number of stream sources.
 */
namespace AceServe.Services.Model
{
    public class CategoryItem
    {
        public string Name { get; set; }
        public CategoryItemType ItemType { get; set; }
        public int StreamCount { get; set; }
    }
}

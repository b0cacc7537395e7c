/*
 * Provides a shared converter that yields true only for items whose type is Category.
 */
using AceServe.Services.Model;
using Avalonia.Data.Converters;

namespace AceServe.Converters;

public static class BaseConverters
{
    public static readonly IValueConverter CategoryTypeToBool =
        new FuncValueConverter<CategoryItemType, bool>(value => value == CategoryItemType.Category);
}

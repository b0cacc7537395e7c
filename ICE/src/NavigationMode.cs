/*
 * Lists three navigation modes; an unset NavigationMode defaults to Normal.
 */
namespace ICE
{
    public enum NavigationMode
    {
        Normal,
        Clear,
        Skip
    }
}

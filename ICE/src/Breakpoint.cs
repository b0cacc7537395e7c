/*
 * Names breakpoint values, mixing single sizes with AndUp and AndDown variants; default is Sm.
 */
namespace ICE;

/// <summary>
/// Breakpoint values
/// </summary>
public enum Breakpoint
{
    Sm,
    SmAndUp,
    MdAndDown,
    Md,
    MdAndUp,
    LgAndDown,
    Lg,
    LgAndUp,
    XlAndDown,
    Xl,
    XlAndUp,
    Xxl,
}

/*
 * Lists six toast placements, three bottom then three top; defaults to BottomRight.
 */
namespace ICE;

public enum ToastPosition {
	BottomRight,
	BottomLeft,
	BottomCenter,
	TopRight,
	TopLeft,
	TopCenter
}

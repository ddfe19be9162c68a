/// <summary>
/// Web view transition edges, with None as zero.
/// </summary>
public enum UniWebViewTransitionEdge
{
	None,
	Top,
	Left,
	Bottom,
	Right
}

/// <summary>
/// UI move axis: horizontal or vertical.
/// </summary>
public enum UIMoveAxis
{
	Horizontal,
	Vertical
}

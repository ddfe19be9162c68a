/// <summary>
/// UI move corners, with LowerLeft as zero.
/// </summary>
public enum UIMoveCorner
{
	LowerLeft,
	LowerRight,
	UpperLeft,
	UpperRight
}

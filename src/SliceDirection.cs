/// <summary>
/// Six slicing directions along three axes.
/// </summary>
public enum SliceDirection
{
	Up,
	Down,
	Left,
	Right,
	Forward,
	Backward
}

/// <summary>
/// Item forms: Piece, Slice or Grate.
/// </summary>
public enum SerializedItemType
{
	Piece,
	Slice,
	Grate
}

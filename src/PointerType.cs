/// <summary>
/// Pointer coordinate kinds; screenPosition is set to 100, not 1.
/// </summary>
public enum PointerType
{
	worldPosition,
	screenPosition = 100
}

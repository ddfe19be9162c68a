/// <summary>
/// Taste kinds: sour, pepper, salty or spicy.
/// </summary>
public enum Taste
{
	Sour,
	Pepper,
	Salty,
	Spicy
}

/// <summary>
/// Sauce states with explicit values 0 to 4.
/// </summary>
public enum SauceState
{
	Idle = 0,
	Transitioning = 1,
	Origin = 2,
	Previous = 3,
	Completed = 4
}

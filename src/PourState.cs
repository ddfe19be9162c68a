/// <summary>
/// Pour progress: None, Start or Completed.
/// </summary>
public enum PourState
{
	None,
	Start,
	Completed
}

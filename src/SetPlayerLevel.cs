/// <summary>
/// Holds one integer player level, set by the constructor and publicly settable afterward.
/// </summary>
public class SetPlayerLevel
{
	public SetPlayerLevel(int level)
	{
		this.Level = level;
	}

	public int Level { get; set; }
}

/// <summary>
/// Holds one integer score, set by the constructor and publicly settable afterward.
/// </summary>
public class SetScore
{
	public SetScore(int score)
	{
		this.Score = score;
	}

	public int Score { get; set; }
}

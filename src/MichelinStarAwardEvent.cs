/// <summary>
/// Message that carries the stage the award sequence has just reached.
/// </summary>
public class MichelinStarAwardEvent
{
    #region Public Instances

    public AwardProgress Progress;

    #endregion

    #region Constructor

    public MichelinStarAwardEvent(AwardProgress progress)
	{
        Progress = progress;
    }

    #endregion
}

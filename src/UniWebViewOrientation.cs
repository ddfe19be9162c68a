/// <summary>
/// Web view orientation: portrait or landscape.
/// </summary>
public enum UniWebViewOrientation
{
	Portrait,
	LandScape
}

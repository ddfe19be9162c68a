/// <summary>
/// Steam container, with or without a heater.
/// </summary>
public enum SteamContainerType
{
	WithHeater,
	WithoutHeater
}

/// <summary>
/// Holds one static minimum cut volume, initially zero, shared by every SliceComponent; both
/// extension methods ignore their receiver.
/// </summary>
public static class SliceUtilities
{
    public static readonly float DefaultGlobalMinCutVolume = 0.00f;
    public static float GlobalMinCutVolume = DefaultGlobalMinCutVolume;

    public static float GetGlobalMinCutVolume(this SliceComponent sliceComponent)
    {
        return GlobalMinCutVolume;
    }

    public static void SetGlobalMinCutVolume(this SliceComponent sliceComponent, float volume)
    {
        GlobalMinCutVolume = volume;
    }
}

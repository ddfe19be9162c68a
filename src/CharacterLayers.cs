/// <summary>
/// Holds Animator layer names, which CharacterStates uses as prefixes when it builds its full-path
/// state hashes.
/// </summary>
public static class CharacterLayers
{
    public static string BaseLayer = "Base Layer";
    public static string Neck = "Neck";
    public static string Mouth = "Mouth";
    public static string Face = "Face";
    public static string Movement = "Movement";
    public static string Body = "Body";
    public static string MoveAction = "MoveAction";
}

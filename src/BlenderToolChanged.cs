/// <summary>
/// Carries the blade type name when the blender tool is switched.
/// </summary>
public class BlenderToolChanged
{
   public string BladeType;

   public BlenderToolChanged(string bladeType)
   {
      this.BladeType = bladeType;
   }
}

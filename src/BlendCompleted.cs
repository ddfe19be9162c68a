/// <summary>
/// Carries a float capacity value given when a blend is finished.
/// </summary>
public class BlendCompleted
{
   public float Capacity;

   public BlendCompleted(float Capacity)
   {
      this.Capacity = Capacity;
   }
}

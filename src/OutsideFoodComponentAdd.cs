/// <summary>
/// Event payload wrapping one outside food component that is being added.
/// </summary>
public class OutsideFoodComponentAdd
{
   public OutsideFoodComponent OutsideFoodComponent;

   public OutsideFoodComponentAdd(OutsideFoodComponent outsideFoodComponent)
   {
      OutsideFoodComponent = outsideFoodComponent;
   }
}

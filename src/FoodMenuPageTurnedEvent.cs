/// <summary>
/// Empty marker event; publishing it makes the portrait system hide portraits.
/// </summary>
public class FoodMenuPageTurnedEvent
{

}

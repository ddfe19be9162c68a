/// <summary>
/// Empty event class with no data; only its type carries meaning.
/// </summary>
class BreadSlicedEvent
{
}

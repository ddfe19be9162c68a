/*
 * Empty class with no members, distinguished only by its type.
 */
using UnityEngine;

public class DoorOpenedEvent
{
}

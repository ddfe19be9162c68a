/*
 * An internal class with no fields or methods; receivers can tell it apart only by its type.
 */
using UnityEngine;

internal class BBQLeverMoveStartedEvent
{
}

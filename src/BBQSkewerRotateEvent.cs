/*
 * Declares an empty internal class whose type alone is its content.
 */
using UnityEngine;

internal class BBQSkewerRotateEvent
{
}

/*
 * Empty internal class with no members; only its type distinguishes it.
 */
using UnityEngine;

internal class BlenderOverflowEvent
{
}

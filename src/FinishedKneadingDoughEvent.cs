/*
 * Empty class with no fields; its type is its only content.
 */
using UnityEngine;

public class FinishedKneadingDoughEvent
{
}

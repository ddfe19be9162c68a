/*
 * Carries the BarbecueToolType given to its constructor in a public, mutable field.
 */
using UnityEngine;

internal class BBQToolChangedEvent
{
    public BarbecueToolType ToolType;

	public BBQToolChangedEvent(BarbecueToolType toolType)
	{
        ToolType = toolType;
	}
}

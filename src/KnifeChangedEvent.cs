/*
 * Carries the KnifeType passed to its constructor in a public field.
 */
using UnityEngine;

public class KnifeChangedEvent
{
	public KnifeType Type;

	public KnifeChangedEvent(KnifeType type)
	{
		Type = type;
	}
}

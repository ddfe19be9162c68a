/*
 * Playback actions including fades, marked Serializable, with None as zero.
 */
using System;

[Serializable]
public enum PlayType
{
	None,
	FadeIn,
	Play,
	Stop,
	FadeOut
}

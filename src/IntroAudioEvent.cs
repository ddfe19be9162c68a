/*
 * Carries one flag, set at construction, saying whether the intro has already played.
 */
using UnityEngine;

public class IntroAudioEvent
{
    public bool HasPlayedIntro;

	public IntroAudioEvent(bool hasPlayedIntro)
	{
        HasPlayedIntro = hasPlayedIntro;
	}
}

/*
 * Event payload carrying which CameraVFX to play.
 */
using UnityEngine;
using UnityEngine.UI;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;


public class CameraVFXEvent
{
	public	CameraVFX	VFX;
}

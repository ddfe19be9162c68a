/*
 * Points at the sprite renderer that draws a character portrait.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;

using DG.Tweening;

using SubjectNerd.Utilities;


public class CharacterPortraitComponent : ComponentBehaviour
{
	public	SpriteRenderer	SpriteRenderer;
}

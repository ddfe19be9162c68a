/*
 * Holds a scene name as a plain string on an ECS component.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using UniRx;

using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;

public class ActiveSceneComponent : ComponentBehaviour
{
	public	string	ActiveScene;
}

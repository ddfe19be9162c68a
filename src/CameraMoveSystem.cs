/*
 * Moves a target transform along a serialized camera path, forward or in reverse, while tweening
 * its rotation and every listed camera's field of view. A path is chosen first by index or by
 * name. MoveByPath then publishes a start event, schedules a completion event, and starts the
 * tweens.
 */
using System;
using System.Collections.Generic;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

public class CameraMoveSystem : SystemBehaviour
{
	[Inject]
	public MoveSystem MoveSystem { get; set; }

	[SerializeField]
	private Transform target;

	[SerializeField]
	private CameraMovePath[] paths;

	private List<Camera> cameras;

	/// <summary>
	/// Index into paths that GetPath reads; SetPath stores it without a range check.
	/// </summary>
	private int selectedIndex;

	/// <summary>
	/// Holds only the current move's completion timer, separate from the inherited Disposer.
	/// </summary>
	private CompositeDisposable disposer = new CompositeDisposable();

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
	}

	private void Start()
	{
	}

	private void SetPath(int index)
	{
		selectedIndex = index;
	}

	private bool SetPathByName(string name)
	{
		// The first matching name wins among duplicates; on false, the previous selection stays.
		for (int i = 0; i < paths.Length; i++)
		{
			if (paths[i].name == name)
			{
				SetPath(i);
				return true;
			}
		}
		return false;
	}

	private CameraMovePath GetPath()
	{
		return paths[selectedIndex];
	}

	private void MoveByPath(float duration, bool positive)
	{
		// Cancels the previous move's pending completion event; only the timer is cancelled here,
		// not running tweens.
		disposer.Clear();

		var path = GetPath();

		EventSystem.Publish(new CameraMoveStartEvent
		{
			Path = path
		});

		// Completion comes from a timer of equal duration, not from tween callbacks.
		Observable.Timer(TimeSpan.FromSeconds(duration))
			.Subscribe(_ =>
			{
				EventSystem.Publish(new CameraMoveCompletedEvent
				{
					Path = path
				});
			})
			.AddTo(Disposer)
			.AddTo(disposer);

		if (positive)
		{
			// Forward runs the curve from 0 to 1 toward endPoint's rotation; the else branch runs
			// it from 1 to 0 toward startPoint's.
			MoveSystem.DoPath(target, path.curve, orienttopath: false, 
			duration: duration, easetype: Ease.Linear, start: 0f, end: 1f);
			target.DORotateQuaternion(path.endPoint.rotation, duration);
		}
		else
		{
			MoveSystem.DoPath(target, path.curve, orienttopath: false,  
			duration: duration, easetype: Ease.Linear, start: 1f, end: 0f);
			target.DORotateQuaternion(path.startPoint.rotation, duration);
		}

		for (int i = 0; i < cameras.Count; i++)
		{
			cameras[i].DOFieldOfView(path.fieldOfView, duration);
		}
	}
}

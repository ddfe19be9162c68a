/*
 * Opens and closes a blender lid by click or drag, keeping IsOpen, the Animator and a published
 * BlenderLidChangedEvent in step. Each lid entity is wired to toggle IsOpen on click, swap its
 * mesh for a draggable Lid object when a drag starts, and on release tween that object to the
 * closed or open anchor before restoring the mesh. MoveTweener is one field shared by every
 * blender and lid.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;

public class SwitchBlenderLidSystem : SystemBehaviour
{
	public Transform CloseRange;
	public Transform OpenRange;

	private IGroup BlenderEntities;
	private IGroup BlenderLidEntities;

	private Tweener MoveTweener;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		BlenderEntities = CreateGroup(new Type[] { typeof(BlenderComponent), typeof(Animator) });
		BlenderLidEntities = CreateGroup(new Type[] { typeof(BlenderLidComponent), typeof(DragComponent), typeof(MeshRenderer) });
	}

	public override void OnEnable()
	{
		base.OnEnable();

		BlenderEntities
			.OnAdd()
			.Subscribe(entity =>
			{
				BlenderComponent blenderComponent = entity.GetComponent<BlenderComponent>();
				Animator animator = entity.GetComponent<Animator>();

				blenderComponent.IsOpen
					.DistinctUntilChanged()
					.Subscribe(b =>
					{
						// The event carries the negated flag, so it is true when the lid is
						// closed.
						base.EventSystem.Publish<BlenderLidChangedEvent>(new BlenderLidChangedEvent(!b));
						animator.SetBool(AnimatorParameters.IsOpen, b);
					})
					.AddTo(Disposer)
					.AddTo(blenderComponent.Disposer);

				// Nested in the blender handler, so each blender makes its own lid subscriptions
				// and captures its own blenderComponent.
				BlenderLidEntities
					.OnAdd()
					.Subscribe(lidEntity =>
					{
						DragComponent dragComponent = lidEntity.GetComponent<DragComponent>();
						BlenderLidComponent lidComponent = lidEntity.GetComponent<BlenderLidComponent>();
						MeshRenderer meshRenderer = lidEntity.GetComponent<MeshRenderer>();

						lidComponent.Lid.SetActive(false);

						lidComponent
							.OnPointerClickAsObservable()
							.Where(e => !e.dragging)
							.Subscribe(_ =>
							{
								blenderComponent.IsOpen.Value = !blenderComponent.IsOpen.Value;
							})
							.AddTo(Disposer)
							.AddTo(blenderComponent.Disposer)
							.AddTo(lidComponent.Disposer);

						dragComponent.Dragging
							.DistinctUntilChanged()
							.Where(b => b)
							.Subscribe(_ =>
							{
								lidComponent.Lid.SetActive(true);
								meshRenderer.enabled = false;

								dragComponent.Target.Value = lidComponent.Lid;
							})
							.AddTo(Disposer)
							.AddTo(blenderComponent.Disposer)
							.AddTo(lidComponent.Disposer);

						dragComponent.Target
							.DistinctUntilChanged()
							.Where(t => t == null && dragComponent.Release)
							.Subscribe(_ =>
							{
								Vector3 moveTarget = Vector3.zero;

								// Only an open lid dropped within 0.3 units of CloseRange closes;
								// every other drop, a closed lid included, ends open.
								if (
									blenderComponent.IsOpen.Value &&
									Vector3.Distance(lidComponent.Lid.transform.position, CloseRange.position) < 0.3f
								)
								{
									blenderComponent.IsOpen.Value = false;
									moveTarget = CloseRange.position;
								}
								else
								{
									blenderComponent.IsOpen.Value = true;
									moveTarget = OpenRange.position;
								}

								// Killing the running tween keeps an earlier drop from fighting
								// this one or running its completion.
								if (MoveTweener != null)
								{
									MoveTweener.Kill();
									MoveTweener = null;
								}

								MoveTweener = lidComponent.Lid.transform.DOMove(moveTarget, dragComponent.Duration).SetEase(Ease.OutQuad);

								MoveTweener.OnComplete(() =>
								{
									meshRenderer.enabled = true;
									lidComponent.Lid.SetActive(false);
								});
							})
							.AddTo(Disposer)
							.AddTo(blenderComponent.Disposer)
							.AddTo(lidComponent.Disposer);
					})
					.AddTo(Disposer)
					.AddTo(blenderComponent.Disposer);
			})
			.AddTo(this.Disposer);
	}
}

/*
 * Lets the player roll out pizza dough by dragging, then switches the dough to its kneaded look.
 * When a pizza entity is added, the system watches dough entities and keeps each dough's bones,
 * blend-shape weights, dragger and collider in line with the pizza's state. While the state is
 * Raw, drags on the dragger push the four side bones outward, and bone offsets become 0–100
 * weights that drive blend shapes 0–3. When all four weights pass 99, the state moves to
 * KneadDough. Vertex colors are switched by state as well, and every subscription is disposed
 * through the system's, pizza's or dough's disposer.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Ease = DG.Tweening.Ease;

public class KneadDoughSystem : SystemBehaviour
{
	[Inject]
	StreamSystem StreamSystem { get; set; }

	IGroup PizzaEntities;
	IGroup DoughEntities;
	/// <summary>
	/// Doughs needs only a DoughComponent, so it also contains every entity in DoughEntities; it is
	/// used only for vertex colors.
	/// </summary>
	IGroup Doughs;

	Transform selectedBone;
	/// <summary>
	/// Spring-back loop started by the latest drag end; one field serves every dough this system
	/// handles.
	/// </summary>
	IDisposable reboundDisposable;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		PizzaEntities = CreateGroup(typeof(PizzaComponent));
		Doughs = CreateGroup(typeof(DoughComponent));
		DoughEntities = CreateGroup(typeof(SkinnedMeshRenderer), typeof(DoughComponent), typeof(BoxCollider));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		DependenciesLoaded();
	}

	void DependenciesLoaded()
	{
		// Runs once per added pizza; every dough handler below reads this pizza's State.
		PizzaEntities.OnAdd().Subscribe(pizzaEntity =>
			{
				PizzaComponent pizzaComponent = pizzaEntity.GetComponent<PizzaComponent>();

				DoughEntities.OnAdd().Subscribe(doughEntity =>
					{
						ViewComponent viewComponent = doughEntity.GetComponent<ViewComponent>();
						SkinnedMeshRenderer skinnedMeshRenderer = doughEntity.GetComponent<SkinnedMeshRenderer>();
						DoughComponent doughComponent = doughEntity.GetComponent<DoughComponent>();
						BoxCollider boxCollider = doughEntity.GetComponent<BoxCollider>();

						// Only doughs whose first view transform is active and whose skinned mesh
						// has exactly five blend shapes are driven: shapes 0–3 are the four
						// stretch directions and shape 4 is the kneaded shape.
						if (!viewComponent.Transforms[0].gameObject.activeSelf || skinnedMeshRenderer == null ||
						    skinnedMeshRenderer.sharedMesh.blendShapeCount != 5)
						{
							return;
						}

						// Unity's overloaded null check makes the next state change after the
						// renderer is destroyed end this subscription.
						pizzaComponent.State.DistinctUntilChanged().TakeWhile(a => skinnedMeshRenderer != null).Subscribe(state =>
						{
							// In Raw, every bone is at the origin and every weight is zero. The
							// dragger is shown and the collider is off, so only the dragger
							// receives input.
							if (state == PizzaState.Raw)
							{
								doughComponent.UpBoneWeight.Value = 0;
								doughComponent.DownBoneWeight.Value = 0;
								doughComponent.LeftBoneWeight.Value = 0;
								doughComponent.RightBoneWeight.Value = 0;

								skinnedMeshRenderer.SetBlendShapeWeight(4, 0);

								for (int i = 0; i < doughComponent.Bones.Count; i++)
								{
									doughComponent.Bones[i].localPosition = new Vector3(0, 0, 0);
								}

								doughComponent.Dragger.gameObject.SetActive(true);

								boxCollider.enabled = false;
							}
							else if (state < PizzaState.KneadDough)
							{
								doughComponent.UpBoneWeight.Value = 100;
								doughComponent.DownBoneWeight.Value = 100;
								doughComponent.LeftBoneWeight.Value = 100;
								doughComponent.RightBoneWeight.Value = 100;

								skinnedMeshRenderer.SetBlendShapeWeight(4, 0);

								for (int i = 0; i < doughComponent.Bones.Count; i++)
								{
									Transform bone = doughComponent.Bones[i];
									Vector3 targetPosition = new Vector3(0, 0, doughComponent.DragZRangeMax);

									if (i == 4)
									{
										targetPosition = new Vector3(0, 0, 0);
									}

									bone.localPosition = targetPosition;
								}

								doughComponent.Dragger.gameObject.SetActive(false);

								boxCollider.enabled = true;

								EventSystem.Publish(new RollPizzaDoughEndedEvent());
							}
							else
							{
								doughComponent.UpBoneWeight.Value = 0;
								doughComponent.DownBoneWeight.Value = 0;
								doughComponent.LeftBoneWeight.Value = 0;
								doughComponent.RightBoneWeight.Value = 0;

								skinnedMeshRenderer.SetBlendShapeWeight(4, 100);

								for (int i = 0; i < doughComponent.Bones.Count; i++)
								{
									Transform bone = doughComponent.Bones[i];
									Vector3 targetPosition = new Vector3(0, 0, doughComponent.DragZRangeMax);

									if (i == 4)
									{
										targetPosition = new Vector3(0, 0, 0);
									}

									bone.localPosition = targetPosition;
								}

								doughComponent.Dragger.gameObject.SetActive(false);

								boxCollider.enabled = true;
							}
						}).AddTo(Disposer).AddTo(pizzaComponent.Disposer).AddTo(doughComponent.Disposer);

						// A change to any one weight rewrites all four shapes, mapped Left to 0,
						// Down to 1, Right to 2 and Up to 3.
						doughComponent.UpBoneWeight
						              .DistinctUntilChanged()
						              .Merge(doughComponent.DownBoneWeight.DistinctUntilChanged())
						              .Merge(doughComponent.LeftBoneWeight.DistinctUntilChanged())
						              .Merge(doughComponent.RightBoneWeight.DistinctUntilChanged())
						              .Subscribe(a =>
							              {
								              skinnedMeshRenderer.SetBlendShapeWeight(3, doughComponent.UpBoneWeight.Value);
								              skinnedMeshRenderer.SetBlendShapeWeight(1, doughComponent.DownBoneWeight.Value);
								              skinnedMeshRenderer.SetBlendShapeWeight(0, doughComponent.LeftBoneWeight.Value);
								              skinnedMeshRenderer.SetBlendShapeWeight(2, doughComponent.RightBoneWeight.Value);

								              if (pizzaComponent.State.Value == PizzaState.Raw)
								              {
									              Transform dragger = doughComponent.Dragger;
									              // Each axis grows with the sum of two opposite
									              // bones; for example, with DragZRangeMax 2, bones 0
									              // and 2 at z 2 and 1, and DraggerScaleUp S, the x
									              // scale is 1 + 3/4·S, and both bones at the maximum
									              // give 1 + S.
									              dragger.localScale = new Vector3(1.0f + (doughComponent
									                                                       .Bones[
										                                                       0].localPosition.z + doughComponent.Bones[2].localPosition.z) /
									                                               (doughComponent.DragZRangeMax * 2) * doughComponent.DraggerScaleUp, 1,
										              1.0f + (doughComponent.Bones[
											                         1].localPosition.z + doughComponent.Bones[3].localPosition.z) /
										              (doughComponent.DragZRangeMax * 2) * doughComponent.DraggerScaleUp);

									              // Shifts the dragger by half the difference between
									              // opposite bones, so bone 0 at z 2 and bone 2 at z 1
									              // put it at x 0.5.
									              doughComponent.Dragger.localPosition =
										              new Vector3(
											              doughComponent.Bones[0].localPosition.z * 0.5f - doughComponent.Bones[2].localPosition.z * 0.5f, 0,
											              doughComponent.Bones[1].localPosition.z * 0.5f - doughComponent.Bones[3].localPosition.z * 0.5f);
									              // Setting KneadDough runs the state handler above,
									              // whose last branch zeroes the weights; those
									              // changes come back into this handler but skip this
									              // block because the state is no longer Raw.
									              if (doughComponent.UpBoneWeight.Value > 99 && doughComponent.DownBoneWeight.Value > 99 &&
									                  doughComponent.LeftBoneWeight.Value > 99 && doughComponent.RightBoneWeight.Value > 99)
									              {
										              pizzaComponent.State.Value = PizzaState.KneadDough;

										              doughComponent.KneadDoughParticle.Play();
									              }
								              }
							              }).AddTo(Disposer).AddTo(pizzaComponent.Disposer).AddTo(doughComponent.Disposer);

						// Shared by this dough's pointer handlers; each event overwrites it.
						Vector3 Direction = Vector3.zero;

						doughComponent.Dragger
						              .OnBeginDragAsObservable()
						              .Where(a => pizzaComponent.State.Value == PizzaState.Raw)
						              .Subscribe(a =>
						              {
							              // This subscriber was registered before the one that
							              // starts the rebound. On each drag begin the previous
							              // spring-back is disposed first, so only one rebound
							              // loop runs. The field is shared by every dough this
							              // system handles.
							              if (reboundDisposable != null)
							              {
								              reboundDisposable.Dispose();

								              reboundDisposable = null;
							              }

							              EventSystem.Publish(new RollPizzaDoughStartedEvent());
						              }).AddTo(Disposer).AddTo(pizzaComponent.Disposer).AddTo(doughComponent.Disposer);

						doughComponent.Dragger
						              .OnPointerDownAsObservable()
						              .Merge(doughComponent.Dragger.OnBeginDragAsObservable())
						              .Merge(doughComponent.Dragger.OnDragAsObservable())
						              .Merge(doughComponent.Dragger.OnEndDragAsObservable())
						              .Merge(doughComponent.Dragger.OnPointerUpAsObservable())
						              .Where(a => pizzaComponent.State.Value == PizzaState.Raw)
						              .Subscribe(e =>
						              {
							              // Points from the dough's origin to the pointer hit and
							              // is then flattened onto the horizontal plane, so it is
							              // no longer unit length and a hit far above or below the
							              // dough moves bones less.
							              Direction = Vector3.Normalize(e.pointerCurrentRaycast.worldPosition - doughComponent.transform.position);

							              Direction = Vector3.ProjectOnPlane(Direction, Vector3.up);

							              // One bone from each opposite pair is chosen by the side
							              // of the hit: positive along right picks bone 0,
							              // otherwise bone 2 (a zero dot also picks 2); positive
							              // along forward picks bone 1, otherwise bone 3.
							              Transform collisionBone = doughComponent.Bones[Vector3.Dot(Direction, doughComponent.transform.right) > 0 ? 0 : 2];
							              Transform collisionBoneNextTo = doughComponent.Bones[Vector3.Dot(Direction, doughComponent.transform.forward) > 0 ? 1 : 3];

							              // Each pointer event moves the bones by the direction's
							              // component times deltaTime, so the amount depends on
							              // both frame time and how many events arrive.
							              collisionBone.position += Vector3.Project(Direction, doughComponent.transform.right) * Time.deltaTime;

							              collisionBoneNextTo.position += Vector3.Project(Direction, doughComponent.transform.forward) * Time.deltaTime;

							              // Only local z is kept, clamped to 0 through 1.5 ×
							              // DragZRangeMax (0 to 3 when the maximum is 2); the
							              // overshoot past the maximum is what the rebound later
							              // pulls back.
							              collisionBone.localPosition = new Vector3(0, 0,
								              Mathf.Clamp(collisionBone.localPosition.z, 0, 1.5f * doughComponent.DragZRangeMax));

							              collisionBoneNextTo.localPosition = new Vector3(0, 0,
								              Mathf.Clamp(collisionBoneNextTo.localPosition.z, 0, 1.5f * doughComponent.DragZRangeMax));

							              // InverseLerp clamps to 0–1, so with DragZRangeMax 2 a z
							              // of 1 gives 50 and any z from 2 to 3 gives 100; Up
							              // reads bone 3, Down bone 1, Left bone 0 and Right bone
							              // 2.
							              doughComponent.UpBoneWeight.Value = 100 *
							                                           Mathf.InverseLerp(0, doughComponent.DragZRangeMax, doughComponent.Bones[3].localPosition.z);
							              doughComponent.DownBoneWeight.Value = 100 *
							                                             Mathf.InverseLerp(0, doughComponent.DragZRangeMax, doughComponent.Bones[1].localPosition.z);
							              doughComponent.LeftBoneWeight.Value = 100 *
							                                             Mathf.InverseLerp(0, doughComponent.DragZRangeMax, doughComponent.Bones[0].localPosition.z);
							              doughComponent.RightBoneWeight.Value = 100 *
							                                              Mathf.InverseLerp(0, doughComponent.DragZRangeMax, doughComponent.Bones[2].localPosition.z);

							              EventSystem.Publish(new RollPizzaDoughInProgressEvent());
						              }).AddTo(Disposer).AddTo(pizzaComponent.Disposer).AddTo(doughComponent.Disposer);

						doughComponent.Dragger
						              .OnEndDragAsObservable()
						              .Where(a => pizzaComponent.State.Value == PizzaState.Raw)
						              .Subscribe(a =>
						              {
							              // The rebound runs every frame until the next drag begin
							              // disposes it or an owning disposer fires.
							              reboundDisposable = Observable.EveryUpdate().Subscribe(x =>
							              {
								              for (int i = 0; i < doughComponent.Bones.Count; i++)
								              {
									              Transform bone = doughComponent.Bones[i];
									              Vector3 currentPosition = bone.localPosition;
									              // The target is never past DragZRangeMax, so only
									              // overshoot eases back; a bone already below the
									              // maximum has its own position as target and stays
									              // put.
									              Vector3 targetPosition = new Vector3(0, 0, Mathf.Min(currentPosition.z, doughComponent.DragZRangeMax));

									              if (i == 4)
									              {
										              targetPosition = new Vector3(0, 0, 0);
									              }

									              // Slerp between vectors on the same axis changes
									              // length linearly, so z 3 with maximum 2 and t 0.1
									              // becomes 2.9; weights are not recomputed here, and
									              // they would stay 100 because any z at or above the
									              // maximum already maps to 100.
									              bone.localPosition = Vector3.Slerp(currentPosition, targetPosition,
										              Time.deltaTime * doughComponent.RevertSpeed);
								              }
							              }).AddTo(Disposer).AddTo(pizzaComponent.Disposer).AddTo(doughComponent.Disposer);

							              EventSystem.Publish(new RollPizzaDoughEndedEvent());
						              }).AddTo(Disposer).AddTo(pizzaComponent.Disposer).AddTo(doughComponent.Disposer);
					}).AddTo(Disposer).AddTo(pizzaComponent.Disposer);

				Doughs.OnAdd().Subscribe(entity =>
					{
						Transform doughTransform = entity.GetComponent<ViewComponent>().Transforms[0];

						DoughComponent doughComponent = entity.GetComponent<DoughComponent>();

						// The mesh comes from the skinned renderer's sharedMesh, or else from the
						// MeshFilter's mesh; a dough ending with no mesh gets no color handling.
						Mesh mesh = null;

						SkinnedMeshRenderer renderer = doughTransform.GetComponent<SkinnedMeshRenderer>();

						if (renderer == null)
						{
							MeshFilter filter = doughTransform.GetComponent<MeshFilter>();

							mesh = filter.mesh;
						}
						else
						{
							mesh = renderer.sharedMesh;
						}

						if (mesh == null)
						{
							return;
						}

						// Both arrays are built once per dough, with one color per vertex, and are
						// reassigned whenever the state changes.
						Color[] rawColors = new Color[mesh.vertexCount];
						Color[] bakedColors = new Color[mesh.vertexCount];

						for (int i = 0; i < bakedColors.Length; i++)
						{
							rawColors[i] = Color.white;
							bakedColors[i] = Color.red;
						}

						pizzaComponent.State.DistinctUntilChanged().TakeWhile(_ => mesh != null).Subscribe(state =>
						{
							// Vertices are white before KneadDough and red from KneadDough on.
							if (state < PizzaState.KneadDough)
							{
								mesh.colors = rawColors;
							}
							else
							{
								mesh.colors = bakedColors;
							}
						}).AddTo(Disposer).AddTo(pizzaComponent.Disposer).AddTo(doughComponent.Disposer);
					}).AddTo(Disposer).AddTo(pizzaComponent.Disposer);
			}).AddTo(Disposer);
	}
}

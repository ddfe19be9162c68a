/*
 * Moves food objects to an input anchor when a retriever is asked to, either by an
 * ObjectRetrievalEvent that names its camera tag or by a collider entering its trigger area while
 * the camera targets its station. Initialize builds the groups, and OnEnable waits for the first
 * camera entity before wiring anything, because the trigger filter reads Camera. Each retrieval
 * makes the rigidbody kinematic and shrinks it over 0.25 s. It then restores the scale at the
 * anchor, settles the object onto food or sauce below, and lets physics take over again.
 * RetrievingObjects is shared by all retrievers, so an object already being moved is not picked up
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class ObjectRetrievalSystem : SystemBehaviour
{
	[Inject] private StreamSystem StreamSystem { get; set; }
	[Inject] private CameraEntities CameraGroup { get; set; }
	
	private IGroup ObjectRetrievers;
	private IGroup PhysicalFood;
	private Group InputAnchors;

	CameraComponent Camera;
	/// <summary>
	/// Transforms of the InputAnchorComponent entities, appended in the order the group adds them.
	/// Retrievers with no anchor of their own use these as fallback targets.
	/// </summary>
	private List<Transform> InputAnchorTargets = new List<Transform>();
	
	/// <summary>
	/// Shared raycast buffer reused by every completion callback, so it only holds the latest hit.
	/// </summary>
	private RaycastHit HitInfo;

	private const string ObjectRetrieverTag = "ObjectRetriever";

	/// <summary>
	/// Colliders currently being retrieved by any retriever. Both input sources drop colliders
	/// already in this list, and entries leave it on completion or when the collider is disabled.
	/// </summary>
	private List<Collider> RetrievingObjects = new List<Collider>();

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		ObjectRetrievers = CreateGroup(typeof(ObjectRetrieverComponent), typeof(CameraTagComponent), typeof(ViewComponent));
		PhysicalFood = CreateGroup(typeof(FoodTypeComponent), typeof(Rigidbody));
		InputAnchors = CreateGroup(typeof(InputAnchorComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Only the first camera entity is used. Camera has to be set before OnDependenciesLoaded
		// subscribes, because the trigger filter reads Camera.CameraTarget.
		CameraGroup.OnAdd().FirstOrDefault().Subscribe(entity =>
		{
			Camera = entity.GetComponent<CameraComponent>();
			OnDependenciesLoaded();
		}).AddTo(Disposer);
	}

	private void OnDependenciesLoaded()
	{
		// When the camera starts a transition, each retriever's first view transform is shown only
		// if its camera tag matches the new target's type. This leaves only the destination
		// station's retrievers active.
		StreamSystem.CameraStream
			.Where(cc => cc.State.Value == CameraState.Transitioning)
			.Subscribe(cc =>
			{
				ObjectRetrievers.Entities.ForEachRun(e =>
				{
					var viewComponent = e.GetComponent<ViewComponent>();
					var cameraTag     = e.GetComponent<CameraTagComponent>();

					viewComponent.Transforms[0].gameObject.SetActive(cameraTag.Tag == cc.CameraTarget.Value.Type);
				});
			}).AddTo(Disposer);

		ObjectRetrievers.OnAdd()
			.Subscribe(entity =>
			       {
				       var objectRetriever = entity.GetComponent<ObjectRetrieverComponent>();
				       var cameraTag       = entity.GetComponent<CameraTagComponent>();
				       var viewComponent   = entity.GetComponent<ViewComponent>();

				       viewComponent.Transforms[0].tag = ObjectRetrieverTag;
				       objectRetriever.TriggerArea.tag = ObjectRetrieverTag;

				       // The explicit retrieval events and the trigger entries are merged into one
				       // collider stream. Trigger entries count only while the camera is on this
				       // retriever's station.
				       EventSystem.OnEvent<ObjectRetrievalEvent>()
				                  .Where(e => e.CameraTag == cameraTag.Tag)
				                  .Select(e => e.Collider)
				                  .Merge(objectRetriever.TriggerArea.OnTriggerEnterAsObservable()
				                                        .Where(_ => Camera.CameraTarget.Value.Type == cameraTag.Tag))
				                  .Where(collider => !RetrievingObjects.Contains(collider))
				                  .Subscribe(collider =>
				                             {
				                                 // A collider is matched to a food entity by its
				                                 // attached rigidbody, and anything that is not a
				                                 // tracked food entity is ignored. The rigidbody null
				                                 // check guards the transform and isKinematic access
				                                 // below.
				                                 var foodEntity = PhysicalFood.Entities
				                                                              .Where(e => e.GetComponent<Rigidbody>() == collider.attachedRigidbody)
				                                                              .FirstOrDefault();

				                                 if(foodEntity == null) { return; }
				                                 if(collider.attachedRigidbody == null) { return; }
				                                 
				                                 // A retriever without its own InputAnchor sends the
				                                 // object to the nearest active transform in
				                                 // InputAnchorTargets, measured from its view root.
				                                 Transform targetAnchor = 
					                                 objectRetriever.InputAnchor == null 
						                                 ? viewComponent.Transforms[0].FindClosestTransform(InputAnchorTargets.Where(t => t.gameObject.activeInHierarchy).ToArray()) 
						                                 : objectRetriever.InputAnchor.InputAnchor;

				                                 // Kinematic stops physics from fighting the tweens.
				                                 // The body only becomes dynamic again once it has
				                                 // been placed.
				                                 collider.attachedRigidbody.isKinematic = true;
				                                 RetrievingObjects.Add(collider);

				                                 // If the collider is disabled mid-retrieval, it is
				                                 // released once from RetrievingObjects, so a pooled
				                                 // object can be retrieved again later.
				                                 collider.OnDisableAsObservable().TakeWhile(_ => collider != null)
				                                              .Where(_ => RetrievingObjects.Contains(collider))
				                                              .FirstOrDefault()
				                                              .Subscribe(_ => 
				                                               {
					                                               RetrievingObjects.Remove(collider);
				                                               })
				                                              .AddTo(Disposer)
				                                              .AddTo(objectRetriever.Disposer);

				                                 EventSystem.Publish(new ObjectRetrievalStarted(collider));

				                                 var sequence = DOTween.Sequence();
				                                 // The scale is captured before shrinking so it can
				                                 // be restored after the move.
				                                 var originalScale = collider.attachedRigidbody.transform.localScale;
				                                 // The completion callback may run after the collider
				                                 // or rigidbody is gone, which is why it checks both
				                                 // before touching the transform.
				                                 var scale = collider.attachedRigidbody.transform.DOScale(Vector3.zero, 0.25f)
				                                                     .OnComplete(() => 
				                                                     {
					                                                     if (collider != null && collider.attachedRigidbody != null)
					                                                     {
						                                                     collider.attachedRigidbody.transform.localScale = originalScale;
						                                                     
						                                                     // Casts down up to 10 units from the anchor against
						                                                     // the food and sauce layers. With no hit, the object
						                                                     // just appears at the anchor and physics resumes at
						                                                     // once.
						                                                     if (Physics.Raycast(targetAnchor.position, Vector3.down, out HitInfo, 
						                                                                         10f, LayerMaskUtilities.FoodMask | LayerMaskUtilities.SauceMask))
						                                                     {
																				 collider.attachedRigidbody.transform.position = targetAnchor.position;
							                                                     
							                                                     // Projecting onto up keeps only the vertical gap
							                                                     // between the hit point and the collider's nearest
							                                                     // bound point. The 0.2 s move then lowers the object
							                                                     // until it rests on the surface. Example: a hit at y
							                                                     // 1.0 with the nearest point at y 1.3 gives a
							                                                     // translation of (0, -0.3, 0).
							                                                     var translation = Vector3.Project(HitInfo.point - collider.bounds.ClosestPoint(HitInfo.point), Vector3.up);
							                                                     var tween = collider.attachedRigidbody.transform.DOMove(targetAnchor.position + translation, 0.2f);
						                                                     
							                                                     tween.OnComplete(() =>
							                                                     {
								                                                     collider.attachedRigidbody.isKinematic = false;
							                                                     } );
						                                                     }
						                                                     else
						                                                     {
																				 collider.attachedRigidbody.transform.position = targetAnchor.position;
							                                                     collider.attachedRigidbody.isKinematic = false;
						                                                     }
					                                                     }
						                                                     
					                                                     // Completion is published and the collider released
					                                                     // even when the object is gone, so listeners and the
					                                                     // duplicate filter are not left waiting.
					                                                     EventSystem.Publish(new ObjectRetrievalCompleted(collider));
					                                                     RetrievingObjects.Remove(collider);
				                                                     });
				                                 
				                                 sequence.Append(scale);

				                                 // Disabling the rigidbody completes and kills the
				                                 // tween so it never keeps running on a pooled or
				                                 // hidden object; nulling the sequence stops further
				                                 // kills.
				                                 collider.attachedRigidbody.OnDisableAsObservable()
				                                        .TakeWhile(_ => collider != null && sequence != null)
				                                        .Subscribe(_ =>
				                                        {
					                                        sequence.Kill(true);
					                                        sequence = null;
				                                        })
				                                        .AddTo(Disposer)
				                                        .AddTo(objectRetriever.Disposer);
			                                 })
				                  .AddTo(Disposer)
				                  .AddTo(objectRetriever.Disposer);
		       })
			.AddTo(Disposer);
		
		// Appending here keeps InputAnchorTargets in the group's add order.
		InputAnchors.OnAdd().Subscribe(entity =>
		                               {
			                               InputAnchorTargets.Add(entity.GetComponent<InputAnchorComponent>().InputAnchor);
		                               })
		            .AddTo(Disposer);
		
		InputAnchors.OnPreRemove().Subscribe(entity =>
		                                     {
			                                  // The entity's index in the group picks which
			                                  // transform to remove. This works only while
			                                  // InputAnchorTargets keeps the same order as
			                                  // InputAnchors.Entities.
			                                  int index = InputAnchors.Entities.IndexOf(entity);
			                                  InputAnchorTargets.RemoveAt(index);
		                                     })
		            .AddTo(Disposer);
	}
}

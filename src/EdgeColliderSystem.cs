using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;

/// <summary>
/// Rebuilds a ring of invisible box colliders whenever the bottom point, top point, subdivision
/// count, depth or overlap changes.
/// </summary>
public class EdgeColliderSystem : SystemBehaviour
{
	IGroup EdgeColliderEntities;

	public EdgeColliderSystem () {}

	public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);

		EdgeColliderEntities = CreateGroup(
			typeof(EdgeColliderComponent),
			typeof(ViewComponent)
		);
	}

	public override void OnEnable ()
	{
		base.OnEnable();

		// Init group
		EdgeColliderEntities
			.OnAdd()
			.Subscribe(
				entity =>
				{
					EdgeColliderComponent edgeComponent = entity.GetComponent<EdgeColliderComponent>();

					if(edgeComponent == null)
					{
						return;
					}

					Observable.Select<Vector3, bool>(edgeComponent.BottomPoint.DistinctUntilChanged(), _ => true)
						.Merge(
							Observable.Select<Vector3, bool>(edgeComponent.TopPoint.DistinctUntilChanged(), _ => true))
						.Merge(
							Observable.Select<int, bool>(edgeComponent.Subdivisions.DistinctUntilChanged(), _ => true))
						.Merge(
							Observable.Select<float, bool>(edgeComponent.Depth.DistinctUntilChanged(), _ => true))
						.Merge(
							Observable.Select<float, bool>(edgeComponent.Overlap.DistinctUntilChanged(), _ => true))
						.Subscribe(
							_ =>
							{
								// Destroy children if any
								while(edgeComponent.transform.childCount > 0)
								{
									// DestroyImmediate empties the children at once, so the while
									// loop ends; a deferred Destroy would leave childCount
									// unchanged and the loop would never exit.
									UnityEngine.Object.DestroyImmediate(edgeComponent.transform.GetChild(0).gameObject);
								}

								// Calculate angle of rotation (in degrees) for each subdivision in the surface
								float rotationAngle = 360f / edgeComponent.Subdivisions.Value;

								// Get the angle of the collider (rotation around local x-axis) and rotate every subdivision by that angle
								float colliderAngle = Vector3.Angle(Vector3.up, Vector3.Normalize(edgeComponent.TopPoint.Value - edgeComponent.BottomPoint.Value));

								// Compute the radius of the edge collider, using the furthest away point
								Vector3 colliderPosition = Vector3.Max(edgeComponent.BottomPoint.Value, edgeComponent.TopPoint.Value);
								// The horizontal distance from the axis in local units, as the
								// parent's scale is applied to the children.
								float colliderRadius = Vector3
									.ProjectOnPlane(colliderPosition, Vector3.up)
									.magnitude;

								// Compute sidewall width, where 'x' is the length of the subdivisions and 'a' is the angle of the rotation
								// x = 2 * radius * sin(0.5 * a)
								float sidewallX = 2 * colliderRadius * Mathf.Sin(0.5f * rotationAngle * Mathf.Deg2Rad);

								// Compute collider anchor
								Vector3 colliderAnchor = (edgeComponent.BottomPoint.Value + edgeComponent.TopPoint.Value) / 2;

								// Compute height of the collider, which is the distance from the top point to the bottom point
								Vector3 colliderHeight = edgeComponent.TopPoint.Value - edgeComponent.BottomPoint.Value;

								// A note about UnityEngine.PrimitiveType.Cube - An unscaled cube is 1^3 in size with the pivot placed at the center (0.5, 0.5, 0.5) of the cube. At these values the vertices of the cube are ±0.5 in each axis.
								// Compute subdivision scaling, which is the vector consisting of the width, height, and thickness in that order.
								Vector3 scaledSubdivision = new Vector3(sidewallX + edgeComponent.Overlap.Value, colliderHeight.magnitude, edgeComponent.Depth.Value);

								// The new subdivisions will start from the center of the edge collider, by performing 360 / n degree rotations where n is number of subdivisions
								for(int i = 0; i < edgeComponent.Subdivisions.Value; i++)
								{
									// Create cube primitive for the current subdivision
									GameObject sideCollider = GameObject.CreatePrimitive(PrimitiveType.Cube);

									// Set layer and parent
									sideCollider.layer = edgeComponent.gameObject.layer;
									// Parenting is done before the local position and rotation are
									// set, so the pose below is relative to the edge collider.
									sideCollider.transform.SetParent(edgeComponent.transform);
									sideCollider.transform.localPosition = Vector3.zero;

									// Rotate around the local y-axis by the subdivision angle and move the cube out to the anchor
									sideCollider.transform.Rotate(0, rotationAngle * i, 0);
									// The extra half depth pushes the slab outward, so its inner
									// face sits at the anchor distance rather than its centre.
									sideCollider.transform.Translate(0, colliderAnchor.y, colliderAnchor.x + 0.5f * edgeComponent.Depth.Value);

									// Tilts the cube around its local x-axis by the collider's angle
									sideCollider.transform.Rotate(colliderAngle * Vector3.right, Space.Self);

									// Scale the cube to the subdivision's width, the collider's height and the depth
									sideCollider.transform.localScale = scaledSubdivision;

									// Set physic material
									sideCollider.GetComponent<BoxCollider>().sharedMaterial = edgeComponent.PhysicMaterial;

									// Make them invisible
									sideCollider.GetComponent<MeshRenderer>().enabled = false;
								}

							}
						)
						.AddTo(Disposer)
						.AddTo(edgeComponent.Disposer);
				}
			)
			.AddTo(Disposer);
	}
}

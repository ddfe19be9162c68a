/*
 * Prepares container entities that also have a stage toggle. Each container's Min and Max are set
 * from the first and last key times of its Shape curve, and a Plane through its Origin is kept up
 * to date. A helper turns a box or mesh collider into world-space sample points.
 */
using System.Collections.Generic;
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
using System;
public class ContainerSystem : SystemBehaviour
{
	IGroup Containers;

	public ContainerSystem() { }
	
	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		
		Containers = CreateGroup(typeof(ContainerComponent), typeof(StageToggle));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		Containers.OnAdd().Subscribe(entity =>
		{
			ContainerComponent containerComponent = entity.GetComponent<ContainerComponent>();
			StageToggle toggle = entity.GetComponent<StageToggle>();

			// Min and Max come from the first and last keyframe, which AnimationCurve keeps sorted
			// by time. A curve with one key gives Min equal to Max.
			containerComponent.Min = containerComponent.Shape.keys[0].time;
			containerComponent.Max = containerComponent.Shape.keys[containerComponent.Shape.length - 1].time;

			RaycastHit hit;

			// Position and rotation are watched separately, and either change rebuilds the plane
			// through Origin facing its up axis. Changes while the toggle is off are skipped,
			// so the plane can stay stale until the next change with the toggle on.
			containerComponent.Origin.ObserveEveryValueChanged(x => x.position).Where(_ => toggle.IsOn).Subscribe(x =>
			{
				containerComponent.Plane = new Plane(containerComponent.Origin.up, containerComponent.Origin.position);
			}).AddTo(Disposer).AddTo(containerComponent.Disposer);

			containerComponent.Origin.ObserveEveryValueChanged(x => x.rotation).Where(_ => toggle.IsOn).Subscribe(x =>
			{
				containerComponent.Plane = new Plane(containerComponent.Origin.up, containerComponent.Origin.position);
			}).AddTo(Disposer).AddTo(containerComponent.Disposer);
		}).AddTo(Disposer);
	}

	/// <summary>
	/// Returns world-space points for the collider: the eight corners for a BoxCollider, 96 sampled
	/// triangle vertices for a MeshCollider, and an empty array for any other collider type.
	/// </summary>
	Vector3[] GetColliderVertexPositions(Collider col)
	{
		List<Vector3> vertices = new List<Vector3>();
		if (col as BoxCollider != null)
		{
			BoxCollider box = col as BoxCollider;
			// Each corner is center plus half the size with the signs of x, y and z flipped per
			// corner, then transformed by the collider's transform so scale and rotation apply.
			vertices.Add(box.transform.TransformPoint((box.center + box.size * 0.5f)));
			vertices.Add(box.transform.TransformPoint((box.center + new Vector3(box.size.x, box.size.y, -box.size.z) * 0.5f)));
			vertices.Add(box.transform.TransformPoint((box.center + new Vector3(-box.size.x, box.size.y, -box.size.z) * 0.5f)));
			vertices.Add(box.transform.TransformPoint((box.center + new Vector3(-box.size.x, box.size.y, box.size.z) * 0.5f)));
			vertices.Add(box.transform.TransformPoint((box.center + new Vector3(box.size.x, -box.size.y, box.size.z) * 0.5f)));
			vertices.Add(box.transform.TransformPoint((box.center + new Vector3(box.size.x, -box.size.y, -box.size.z) * 0.5f)));
			vertices.Add(box.transform.TransformPoint((box.center - box.size * 0.5f)));
			vertices.Add(box.transform.TransformPoint((box.center + new Vector3(-box.size.x, -box.size.y, box.size.z) * 0.5f)));
		}
		else if (col as MeshCollider != null)
		{
			MeshCollider mesh = col as MeshCollider;
			Vector3[] vert = mesh.sharedMesh.vertices;
			int[] triangles = mesh.sharedMesh.triangles;

			// 32 random triangles are sampled, so points can repeat and the result differs between
			// calls.
			for (int i = 0; i < 32; i++)
			{
				// Random.Range with ints excludes the upper bound, so with 12 triangle indices it
				// picks 0 to 3 and triangleIndex is 0, 3, 6 or 9, always the start of a whole
				// triangle.
				int triangleIndex = UnityEngine.Random.Range(0, triangles.Length / 3) * 3;
				vertices.Add(mesh.transform.TransformPoint(vert[triangles[triangleIndex]]));
				vertices.Add(mesh.transform.TransformPoint(vert[triangles[triangleIndex + 1]]));
				vertices.Add(mesh.transform.TransformPoint(vert[triangles[triangleIndex + 2]]));
			}
		}
		return vertices.ToArray();
	}
}

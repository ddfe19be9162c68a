/*
 * Snapshots a transform's parent, world position, world rotation and local scale alongside a
 * vertex list.
 */
using System.Collections.Generic;

using UnityEngine;

public class VertexsData
{
	public	Transform			Target;
	public	Transform			Parent;
	public	Vector3				Position;
	public	Quaternion			Rotation;
	public	Vector3				LocalScale;
	public	List< Vector3 >		Vertexs;
	
	/// <summary>
	/// Values are read once here, so later changes to the target aren't reflected; a null target
	/// throws at target.parent.
	/// </summary>
	public VertexsData ( Transform target , List< Vector3 > vertexs )
	{
		Target		= target;
		Parent		= target.parent;
		Position	= target.position;
		Rotation	= target.rotation;
		LocalScale	= target.localScale;
		Vertexs		= vertexs;
	}
}

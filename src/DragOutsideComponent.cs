/*
 * Tracks a reactive count, a stack of icon objects under an icon parent, group sizes and a group
 * threshold of 6; carries the NonSerializableData attribute.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AlphaECS.Unity;
using AlphaECS;
using UniRx;

[NonSerializableData]
public class DragOutsideComponent : ComponentBehaviour
{
	public Transform IconParent;
    public List<int> GroupsSize;
    public int GroupThreshold = 6;

	public IntReactiveProperty Count = new IntReactiveProperty();

	public Stack<GameObject> Icons = new Stack<GameObject>();
}

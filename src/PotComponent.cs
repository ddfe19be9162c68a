/*
 * Holds one water transform reference and has no behaviour.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;


/// <summary>
/// 汤锅的组件用于计算水线
/// </summary>
public class PotComponent : ComponentBehaviour
{
	public Transform Water;

}

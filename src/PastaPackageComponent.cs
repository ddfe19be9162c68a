/*
 * Holds a pasta prefab, closed and opened models, a reactive opened flag, a spawn count and a
 * ranged spawn interval.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;

public class PastaPackageComponent : ComponentBehaviour
{
    public GameObject Pasta;

    public Transform ClosedModel;
    public Transform OpenedModel;

    public BoolReactiveProperty IsOpened = new BoolReactiveProperty();

	public int SpawnNum;
	public RangedFloat SpawnInterval;
}

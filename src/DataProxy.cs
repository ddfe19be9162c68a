/*
 * Asset pairing an Id with an observable unlocked flag and references to further DataProxy assets.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

[CreateAssetMenu(menuName = "DataProxy")]
public class DataProxy : ScriptableObject
{
    public Id Id;
    public BoolReactiveProperty HasUnlocked;
    public List<DataProxy> DataProxies = new List<DataProxy>();
}

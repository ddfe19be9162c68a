/*
 * Data-only bread component: a selection flag, the whole and halved bread objects, a cut particle
 * prefab, a white highlight colour and a ranged Z offset.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;

public class BreadComponent : ComponentBehaviour
{
    public BoolReactiveProperty IsSelected;

    public GameObject CutBreadParticlePrefab;
    public GameObject FullBread;
    public GameObject UpperHalfBread;
    public GameObject LowerHalfBread;

    public Color HighlightColor = new Color(1, 1, 1, 1);

    public RangedFloat ZOffset;
}

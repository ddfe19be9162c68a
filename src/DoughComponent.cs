/*
 * Dough data: a dragger transform, a knead particle system, a bone list with five reactive bone
 * weights, and drag limits, drag and revert speeds and a dragger scale.
 */
using UnityEngine;
using AlphaECS.Unity;
using System.Collections.Generic;
using UniRx;
/// <summary>
/// Dough component.
/// </summary>
public class DoughComponent : ComponentBehaviour
{
    //手 摸位置
    public Transform Dragger;
    public ParticleSystem KneadDoughParticle;

    public List<Transform> Bones = new List<Transform>();

    public FloatReactiveProperty UpBoneWeight = new FloatReactiveProperty();
    public FloatReactiveProperty DownBoneWeight = new FloatReactiveProperty();
    public FloatReactiveProperty LeftBoneWeight = new FloatReactiveProperty();
    public FloatReactiveProperty RightBoneWeight = new FloatReactiveProperty();
    public FloatReactiveProperty TopBoneWeight = new FloatReactiveProperty();

    /// <summary>
    /// The limits give a Z span of 0.089, from -0.005 to 0.084, and a symmetric X span of 0.08,
    /// from -0.04 to 0.04.
    /// </summary>
    public float DragZRangeMin = -0.005f;
    public float DragZRangeMax = 0.084f;
    public float DragXRangeMin = -0.04f;
    public float DragXRangeMax = 0.04f;
	public float DragSpeed = 5.0f;
    public float RevertSpeed = 5.0f;

    public float DraggerScaleUp = 0.85f;
}

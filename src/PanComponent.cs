/*
 * Holds a reactive 2D pan position, drag and tap tuning, the grip, absorb component, oil
 * transform, smoke particles and edge collider.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;

public class PanComponent : ComponentBehaviour
{
    public Vector2ReactiveProperty Position;
    public float DragFactor = 0.005f;
    public float TapIntensity = 100f;

    public Transform Grip;

    public AbsorbComponent Absorb;
    public Transform Oil;
    public ParticleSystem OilSmokeParticle;

    /// <summary>
    /// 油炸锅的固定的5条线
    /// </summary>
    public EdgeColliderComponent EdgeCollider;
}

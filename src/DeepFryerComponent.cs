/*
 * Holds deep fryer references: the pot, basket, grip, basket bottom collider and oil smoke
 * particles.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// 油炸锅的组件
/// </summary>
public class DeepFryerComponent : ComponentBehaviour
{
    public Transform Pot;
    public Transform Basket;
    public Transform Grip;
    public Collider BasketBottom;
    public ParticleSystem OilSmokeParticles;
}

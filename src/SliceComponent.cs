/*
 * Holds slicing data: a starting volume, a minimum cuttable size, a density and a reactive current
 * volume. It finds its Rigidbody lazily and hands out its particle systems in rotation.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;

public class SliceComponent : AlphaECS.Unity.ComponentBehaviour
{
    [Tooltip("cm^3")]
    public float StartingVolume;
    [Tooltip("The minimum effective size that can be cut (cm^3)")]
    public float minSize = 128f;
    [Tooltip("g/cm^3")]
    public float density = 0.95f;
    /// <summary>
    /// FormerlySerializedAs loads data saved under the old name volume into Volume.
    /// </summary>
    [FormerlySerializedAs("volume")]
    public FloatReactiveProperty Volume = new FloatReactiveProperty(0);
    public ParticleSystem[] particles;
    [HideInInspector]
    public int particleIndex = 0;
    [NonSerialized]
    public bool IsTweening = false;

    Rigidbody m_Rigidbody;
    public Rigidbody Rigidbody
    {
        get
        {
            // Searches only while the cache is null. It takes the first child Collider, prefers a
            // Rigidbody on that collider's object and otherwise uses attachedRigidbody. With no
            // collider it returns null and searches again on the next read.
            if (m_Rigidbody == null)
            {
                Collider coll = GetComponentInChildren<Collider>();
                if (coll != null)
                {
                    m_Rigidbody = coll.GetComponent<Rigidbody>();
                    if (m_Rigidbody == null)
                    {
                        m_Rigidbody = coll.attachedRigidbody;
                    }
                }
            }
            return m_Rigidbody;
        }

        set
        {
            m_Rigidbody = value;
        }
    }

    /// <summary>
    /// Each read advances the index before returning, so with 3 systems and the index at 0,
    /// successive reads return elements 1, 2, 0, 1. A null or empty array returns null.
    /// </summary>
    public ParticleSystem Particle
    {
        get
        {
            if (particles == null || particles.Length == 0)
            {
                return null;
            }

            particleIndex++;

            if (particleIndex >= particles.Length)
            {
                particleIndex = 0;
            }

            return particles[particleIndex];
        }
    }
}

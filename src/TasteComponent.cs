/*
 * Holds a taste score, good and bad scores marked Range(0,1) for the inspector, a good range and a
 * bad threshold. It also holds a per-Taste dictionary of floats that starts empty.
 */
using AlphaECS;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System;
using AlphaECS.Unity;


public class TasteComponent : AlphaECS.Unity.ComponentBehaviour
{
    public float TasteScore;
    
    [Range(0,1)]
    public float TasteGoodScore;

    [Range(0,1)]
    public float TasteBadScore;

    public RangedFloat TasteGoodRange;
    public float TasteBadThreshold;

    public Dictionary<Taste, float> Taste = new Dictionary<Taste, float>();
}

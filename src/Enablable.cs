/*
 * Serializable pair of an integer layer and an EnablableType, stored inside other assets.
 */
using System;
using UnityEngine;

[Serializable]
public class Enablable
{
    public int EnablableLayer;
    public EnablableType EnablableType;
}

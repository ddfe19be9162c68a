/*
 * Defines a serializable particle colour setting that has either a single-colour or a two-colour
 * mode, and a reactive property type that wraps it. It also defines a component that pairs an
 * array of particle systems with that reactive colour, which is hidden from the inspector.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using UniRx;
using UnityEngine;

[Serializable]
public struct MinMaxGradient
{
    public ParticleSystemGradientMode Mode;
    public Color Color;
    public Color ColorMin;
    public Color ColorMax;
    /// <summary>
    /// Single-colour form: ColorMin and ColorMax both equal the colour, so reading any of the three
    /// fields gives the same value.
    /// </summary>
    public MinMaxGradient(Color color)
    {
        this.Mode = ParticleSystemGradientMode.Color;
        this.Color = color;
        this.ColorMin = color;
        this.ColorMax = color;
    }
    /// <summary>
    /// Two-colour form: Color is set to colorMin, so code that reads only Color still gets a usable
    /// value.
    /// </summary>
    public MinMaxGradient(Color colorMin, Color colorMax)
    {
        this.Mode = ParticleSystemGradientMode.TwoColors;
        this.Color = colorMin;
        this.ColorMin = colorMin;
        this.ColorMax = colorMax;
    }
}

[Serializable]
public class MinMaxGradientReactiveProperty : ReactiveProperty<MinMaxGradient> {
    public MinMaxGradientReactiveProperty() { }
    public MinMaxGradientReactiveProperty(MinMaxGradient initialValue) : base(initialValue) { }
}

public class ParticleColorComponent : AlphaECS.Unity.ComponentBehaviour
{
    public ParticleSystem[] Particles;
    [HideInInspector]
    public MinMaxGradientReactiveProperty Color = new MinMaxGradientReactiveProperty();
}

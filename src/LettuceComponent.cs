/*
 * Lettuce data: a selection flag, leaf transforms, a white highlight colour, a pick force of 100
 * and a rotate degree of 72.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using AlphaECS.Unity;

public class LettuceComponent : ComponentBehaviour
{
    public BoolReactiveProperty IsSelected;

    public List<Transform> Leaves;

    public Color HighlightColor = new Color(1, 1, 1, 1);

    public float PickForce = 100;

    public float RotateDegree = 72;
}

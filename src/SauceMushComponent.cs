/*
 * Holds an integer identity, hidden lists of condiment transforms with their positions, rotations
 * and scales, and a reactive selection flag. It also keeps a selected transform, top and bottom
 * joints, a reactive grey colour and an entry position.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
using System.Collections.Generic;

//选酱碗里的酱
public class SauceMushComponent : ComponentBehaviour
{
    public int Identity;
    /// <summary>
    /// These four lists are kept out of the Inspector and start empty.
    /// </summary>
    [HideInInspector]
    public List<Transform> Condiments = new List<Transform>();
    [HideInInspector]
    public List<Vector3> CondimentPositions = new List<Vector3>();
    [HideInInspector]
    public List<Quaternion> CondimentRotations = new List<Quaternion>();
    [HideInInspector]
    public List<Vector3> CondimentLocalScales = new List<Vector3>();

    public BoolReactiveProperty IsSelected = new BoolReactiveProperty();

    public Transform Selected;

    public Transform TopJoint;
    public Transform BottomJoint;

    public ColorReactiveProperty Color = new ColorReactiveProperty(UnityEngine.Color.gray);

    [HideInInspector]
    public Vector3 EnterPosition = Vector3.zero;
}

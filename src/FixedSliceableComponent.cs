/*
 * Holds the slicing state of one ingredient: cut counts, default and current thickness, slice and
 * grate meshes, length, start and cut points, the knife and a SliceDirection. It also holds two
 * Vector3Curve scale curves, one for slicing and one for grating. Its only computed member turns
 * the chosen direction into a local unit vector.
 */
using AlphaECS;
using UniRx;
using UnityEngine;
using AlphaECS.Unity;
using DG.Tweening;

public class FixedSliceableComponent : AlphaECS.Unity.ComponentBehaviour {
    public bool IsSlice;
    public int DefaultCuts;
	public int TotalCut;
    public int ShredNum;
    public int RemainingCut;
    public float DefaultThickness;
    public float Thickness;

	public Mesh SliceMesh;
	public Mesh GrateMesh;

    public float Length;
    public Vector3 StartPoint;
    public Vector3 CutPoint;

    public KnifeType CutKnife;
    public SliceDirection Direction;

    public Vector3 CurrentCutDirection;
    /// <summary>
    /// Maps Direction to a local unit vector. For example, Left gives (-1,0,0) and Backward gives
    /// (0,0,-1); any enum value that is not listed skips every case and returns the zero vector.
    /// </summary>
    public Vector3 CutLocalDirection {
        get {
            var dir = new Vector3();
            switch (Direction) {
                case SliceDirection.Up:
                    dir = Vector3.up;
                    break;
                case SliceDirection.Down:
                    dir = -Vector3.up;
                    break;
                case SliceDirection.Left:
                    dir = -Vector3.right;
                    break;
                case SliceDirection.Right:
                    dir = Vector3.right;
                    break;
                case SliceDirection.Forward:
                    dir = Vector3.forward;
                    break;
                case SliceDirection.Backward:
                    dir = -Vector3.forward;
                    break;
            }

            return dir;
        }
    }
    public Vector3Curve SliceScaleCurve = new Vector3Curve();
    public Vector3Curve GrateScaleCurve = new Vector3Curve();
}

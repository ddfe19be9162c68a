/*
 * Plain data carrier for one sauce deformation: the target component, hit and vertex positions,
 * range and strength values, a height map and a reactive option.
 */
using UnityEngine;
using UniRx;

public class DeformSauce
{
    public DeformableSauceComponent DeformableSauceComponent;
    public Vector3 HitPoint;
    public Vector3 Vertice;
    public Vector2 HitVector2;
    public float Range;
    public float Coefficient;
    public float Incresement;
    public float Dist;
    public float BumpRange;
    public float[] HeighMap;
    public ReactiveProperty<DeformableSauceSystem.DeformableSauceOption> Option;
    public int VertexCount;

    public DeformSauce() { }
}

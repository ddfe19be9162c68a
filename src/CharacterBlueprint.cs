/*
 * Character blueprint asset whose Apply only runs BlueprintBase.Apply on the given entity.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;


[CreateAssetMenu(menuName = "Blueprint/Character")]
public class CharacterBlueprint : BlueprintBase
{
    public Transform TestTransform;

    public override void Apply(IEntity entity)
    {
        base.Apply(entity);
    }
}

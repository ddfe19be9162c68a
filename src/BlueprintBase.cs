using AlphaECS;
using UnityEngine;

/// <summary>
/// Base of the assets that set up an entity; each kind overrides Apply, and the base adds nothing.
/// </summary>
public abstract class BlueprintBase : ScriptableObject
{
    public virtual void Apply(IEntity entity)
    {
    }
}

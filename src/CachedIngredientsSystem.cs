/*
 * Pools inactive ingredient GameObjects so they can be reused instead of recreated. A
 * DestroyIngredientEvent disables the ingredient and parks it under this object; once the pool has
 * passed Max, the ingredient is destroyed instead. A non-null RecipeStartedAndFaded signal
 * destroys every pooled object and empties the pool. Instantiate takes the first non-null pooled
 * object and renames, reparents and reactivates it to match a prefab. It then copies the prefab's
 * materials and selected entity component data and publishes CachedIngredientInstantiateEvent, or
 * returns null when nothing usable is pooled.
 */
using System;
using System.Collections.Generic;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;
using System.Linq;

public class CachedIngredientsSystem : SystemBehaviour
{
    [Inject]
    StreamSystem StreamSystem { get; set; }

    /// <summary>
    /// Range only limits the Inspector slider to 10–300; code can still set any value.
    /// </summary>
    [Range(10, 300)] 
    public float Max = 99;
    public List<GameObject> Ingredients = new List<GameObject>();

    /// <summary>
    /// Component types whose data is copied from the prefab entity onto a reused entity.
    /// </summary>
    private Type[] IncludeTypes = new[]
    {
        typeof (SliceComponent),
        typeof (FixedSliceableComponent),
        typeof (ShapeComponent),
        typeof (ColorComponent),
        typeof (GlossyComponent),
        typeof (HeatableComponent),
        typeof (TasteComponent),
        typeof (BuoyancyComponent),
        typeof (FoodTypeComponent),
        typeof (VolumeComponent),
        typeof(TransformDataComponent),
        typeof(GravityScaleComponent)
    };

    /// <summary>
    /// Types left out of the serialize and deserialize pass.
    /// </summary>
    private Type[] IgnoreTypes = new[]
    {
        typeof(MeshFilter),
        typeof(MeshRenderer),
        typeof(Sliceable),
        typeof(Rigidbody),
    };

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        StreamSystem.RecipeStartedAndFaded.Where(e => e != null).Subscribe(e =>
        {
            foreach (var ingredient in Ingredients)
            {
                UnityEngine.Object.Destroy(ingredient);
            }
            Ingredients.Clear();
        }).AddTo(Disposer);

        EventSystem.OnEvent<DestroyIngredientEvent>().Where(e => e.Ingredient != null).Subscribe(e =>
        {
            // The count is checked before adding, so the pool can reach one above Max: with Max
            // 99, an ingredient arriving at count 99 is kept and the count becomes 100, and the
            // next one is destroyed.
            if (Ingredients.Count > Max)
            {
                UnityEngine.Object.Destroy(e.Ingredient);
            }
            else
            {
                e.Ingredient.SetActive(false);
                e.Ingredient.transform.SetParent(this.transform);
                Ingredients.Add(e.Ingredient);
            }
        }).AddTo(Disposer);
    }

    public GameObject Instantiate(GameObject prefab, Transform parent)
    {
        if (Ingredients != null && Ingredients.Count > 0)
        {
            foreach (var ingredient in this.Ingredients)
            {
                // Unity's overloaded == treats destroyed objects as null, so pooled entries
                // destroyed elsewhere are skipped.
                if (ingredient != null)
                {
                    ingredient.name = prefab.name;
                    ingredient.transform.SetParent(parent);
                    // The reused object takes the prefab's own activeSelf state.
                    ingredient.SetActive(prefab.activeSelf);

                    var meshRenderer = ingredient.GetComponent<MeshRenderer>();
                    var prefabMeshRenderer = prefab.GetComponent<MeshRenderer>();
                    if (meshRenderer != null && prefabMeshRenderer != null)
                    {
                        meshRenderer.materials = prefabMeshRenderer.materials;
                    }

                    // The loop returns right after this removal, so the enumerator is never
                    // advanced over the changed list.
                    Ingredients.Remove(ingredient);

                    var entityComponent = ingredient.GetComponent<EntityBehaviour>();
                    var entityPrefabComponent = prefab.GetComponent<EntityBehaviour>();
                    if (entityComponent != null && entityPrefabComponent != null)
                    {
                        var entity = entityComponent.Entity;
                        var entityPrefab = entityPrefabComponent.Entity;
                        // The included components of the prefab entity are serialized and applied
                        // to the reused entity, with the ignored types excluded on both sides.
                        var dto = entityPrefab.Serialize(IncludeTypes, IgnoreTypes);
                        entity.Deserialize(dto, IncludeTypes, IgnoreTypes, true);

                        // The event is published only when both objects carry an EntityBehaviour;
                        // the object is returned in either case.
                        EventSystem.Publish(new CachedIngredientInstantiateEvent(entity));
                    }

                    return ingredient;
                }
            }
        }

        return null;
    }
}

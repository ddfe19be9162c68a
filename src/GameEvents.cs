/*
 * Declares plain data classes, most named as events, that carry values in public fields or
 * properties. Constructors only copy their arguments, except OvenHeatingCompleted and
 * SliceProgressEvent, which clamp a fraction into 0 to 1. Several classes have no members, so
 * their type alone is the whole message. SliceData is a mutable bag referenced by two of the slice
 * events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using AlphaECS;


// Scene related
// ------------------------------------------------------

public class LoadSceneEvent
{
    public string SceneName;
    public bool ShouldFade;

    /// <summary>
    /// ShouldFade is true unless the caller passes false explicitly.
    /// </summary>
    public LoadSceneEvent(string sceneName, bool shouldFade = true)
    {
        SceneName = sceneName;
        ShouldFade = shouldFade;
    }
}

public class UnloadSceneEvent
{
    public string SceneName;
    public bool ShouldFade;

    /// <summary>
    /// As with LoadSceneEvent, ShouldFade is true unless the caller passes false.
    /// </summary>
    public UnloadSceneEvent(string sceneName, bool shouldFade = true)
    {
        SceneName = sceneName;
        ShouldFade = shouldFade;
    }
}

/// <summary>
/// Carries no data and is internal, so only this assembly can create or reference it.
/// </summary>
internal class OvenClosedEvent
{
}

internal class OvenOpenedEvent
{
}

public class OvenToolChangedEvent
{
    public OvenToolType Type;

    public OvenToolChangedEvent(OvenToolType type)
    {
        Type = type;
    }
}

internal class OvenButtonClickedEvent
{
    public int Intensity;

    public OvenButtonClickedEvent(int intensity)
    {
        Intensity = intensity;
    }
}

/// <summary>
/// Has no constructor; EventData, Sender and ID stay null or default until an object initializer or
/// setter assigns them.
/// </summary>
public class PointerClickEvent
{
    public PointerEventData EventData { get; set; }
    public GameObject Sender { get; set; }
    public ButtonID ID { get; set; }
}

public class PointerAddedEvent
{
    public ButtonID ID { get; set; }
}

/// <summary>
/// Like PointerClickEvent, built with an object initializer; Recipe and Dish are null until
/// assigned.
/// </summary>
public class RecipeOrderedEvent
{
    public AlphaECS.IEntity Recipe { get; set; }
    public Transform Dish { get; set; }
}

// Undo and Redo Function
public class UndoIngredientEvent
{
    public AlphaECS.IEntity Entity;

    public UndoIngredientEvent(AlphaECS.IEntity entity)
    {
        Entity = entity;
    }
}

public class RecoverIngredientEvent
{
    public AlphaECS.IEntity Entity;

    public RecoverIngredientEvent(AlphaECS.IEntity entity)
    {
        Entity = entity;
    }
}

public class TryCatchFoodEvent
{
    public AlphaECS.IEntity Entity;

    public TryCatchFoodEvent(AlphaECS.IEntity entity)
    {
        Entity = entity;
    }
}

public class UndoPizzaIngredient
{
    public AlphaECS.IEntity Entity;

    public UndoPizzaIngredient(AlphaECS.IEntity entity)
    {
        Entity = entity;
    }
}

/// <summary>
/// The constructor takes container first, then entity, then the GameObject, an order unlike the
/// field declarations, so arguments must follow the parameter list.
/// </summary>
public class RecordIngredientAdd
{
    public AlphaECS.IEntity Entity;
    public GameObject Target;
    /// <summary>
    /// The global:: prefix resolves OutsideFoodComponent from the global namespace, bypassing any
    /// same-named type in a nearer scope.
    /// </summary>
    public global::OutsideFoodComponent Container;

    public RecordIngredientAdd(global::OutsideFoodComponent container, AlphaECS.IEntity entity, GameObject go)
    {
        Entity = entity;
        Target = go;
        Container = container;
    }
}

public class WokCurryAddRecord
{
    public GameObject Target;

    public WokCurryAddRecord(GameObject target)
    {
        Target = target;
    }
}

public class RiceAddRecord
{
    public GameObject Target;

    public RiceAddRecord(GameObject target)
    {
        Target = target;
    }
}

public class UndoInventoryEvent
{
    public InventoryComponent inventoryComponent;

    public UndoInventoryEvent(InventoryComponent inventory)
    {
        this.inventoryComponent = inventory;
    }
}

public class UndoInventoryCanceledEvent
{
}

/// <summary>
/// SelectedRecipe here is a Vector3 value, while RecipeSelectedEvent carries a Transform under the
/// same field name.
/// </summary>
public class RecipeToggledEvent
{
    public Vector3 SelectedRecipe;

    public RecipeToggledEvent(Vector3 selectedRecipe)
    {
        SelectedRecipe = selectedRecipe;
    }
}

public class RecipeSelectedEvent
{
    public Transform SelectedRecipe;

    public RecipeSelectedEvent(Transform selectedRecipe)
    {
        SelectedRecipe = selectedRecipe;
    }
}

public class StepStageChangedEvent
{
    /// <summary>
    /// FormerlySerializedAs makes Unity load values serialized under the name "state" into State;
    /// without it such data would not be read into this field.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("state")]
    public StepStage State;
    /// <summary>
    /// Same mapping for Name: Unity reads data serialized under "name" into this field.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("name")]
    public RecipeType Name;

    /// <summary>
    /// Parameters come name first, then state, the reverse of the field declarations.
    /// </summary>
    public StepStageChangedEvent(RecipeType name, StepStage state)
    {
        Name = name;
        State = state;
    }
}

public class ResetDataEvent
{
}

public class QualityLevelEvent
{
    public int Level;

    public QualityLevelEvent(int level)
    {
        Level = level;
    }
}

// Preference

public class SettingsDataChangedEvent
{
    public DRATEREX.Base.GameSettings.DPGameSettingsModuleType Type;
    public bool Enabled;

    /// <summary>
    /// Pairs a settings module type with an enabled flag; both are copied as given.
    /// </summary>
    public SettingsDataChangedEvent(DRATEREX.Base.GameSettings.DPGameSettingsModuleType type, bool enabled)
    {
        Type = type;
        Enabled = enabled;
    }
}

public class StageNavigationEvent
{
    public StepStage State;
    public RecipeType RecipeName;
    public CameraState CameraState;
    public CameraTarget CameraTarget;
    public CameraTargetTag CameraTargetTag;

    /// <summary>
    /// The body assigns fields in a different order from the parameters; each field is set once
    /// from its own parameter, so the order has no effect.
    /// </summary>
    public StageNavigationEvent(StepStage state, RecipeType recipeName, CameraState cameraState, CameraTarget cameraTarget, CameraTargetTag cameraTargetTag)
    {
        State = state;
        RecipeName = recipeName;
        CameraTarget = cameraTarget;
        CameraTargetTag = cameraTargetTag;
        CameraState = cameraState;
    }
}

public class ObjectRetrievalEvent
{
    public Collider Collider;
    public CameraTargetTag CameraTag;

    /// <summary>
    /// Pairs the hit collider with a camera target tag; both are stored as passed, including null
    /// colliders.
    /// </summary>
    public ObjectRetrievalEvent(Collider col, CameraTargetTag tag)
    {
        Collider = col;
        CameraTag = tag;
    }
}

public class ObjectRetrievalStarted
{
    public Collider Collider;

    public ObjectRetrievalStarted(Collider collider)
    {
        this.Collider = collider;
    }
}

public class ObjectRetrievalCompleted
{
    public Collider Collider;

    public ObjectRetrievalCompleted(Collider collider)
    {
        this.Collider = collider;
    }
}

public class OvenHeatingStarted
{
    public OvenHeatingStarted()
    {
    }
}

public class OvenHeatingCompleted
{
    public GameObject[] Items;
    public float Precent;
    /// <summary>
    /// Because items is params, callers list GameObjects after the fraction, and passing none
    /// yields an empty array. Precent is clamped, so 1.4 becomes 1 and -0.2 becomes 0.
    /// </summary>
    public OvenHeatingCompleted(float precent, params GameObject[] items)
    {
        Items = items;
        Precent = Mathf.Clamp01(precent);
    }
}

public class PizzaReadyAddCondimentsEvent
{

}

/// <summary>
/// Internal like the other stove and oven button events, so they stay inside this assembly.
/// </summary>
internal class StoveButtonClickedEvent
{
    public float Heat;

    public StoveButtonClickedEvent(float heat)
    {
        Heat = heat;
    }
}

internal class StoveHeatChangedEvent
{
    public float HeatStrength;

    public StoveHeatChangedEvent(float heatStrength)
    {
        HeatStrength = heatStrength;
    }
}

public class PulledLettuceLeafEvent
{
    
}

internal class RollPizzaDoughStartedEvent
{
    
}

internal class RollPizzaDoughInProgressEvent
{

}

internal class RollPizzaDoughEndedEvent
{
    
}

/// <summary>
/// Empty marker; its type alone carries the meaning.
/// </summary>
internal class StirrerDraggedEvent
{
    
}

public class PizzaBakedEvent
{
    
}

public class PizzaDoneEvent
{
    public PizzaState State;
    public PizzaDoneEvent(PizzaState state)
    {
        State = state;
    }
}

public class UtilitiesAndModulesLaunchedEvent
{
    public bool Launched;

    public UtilitiesAndModulesLaunchedEvent(bool launched)
    {
        Launched = launched;
    }
}

public class SliceProgressEvent
{
    /// <summary>
    /// Range only bounds the value in Unity's inspector; the constructor's Clamp01 bounds values
    /// set from code, so 1.3 is stored as 1.
    /// </summary>
    [Range(0, 1)]
    public float Progress;
    public Transform Target;
    public SliceData Data;

    public SliceProgressEvent(Transform target, float progress, SliceData data)
    {
        Progress = Mathf.Clamp01(progress);
        Target = target;
        Data = data;
    }
}

/// <summary>
/// A mutable bag with no constructor: Vertices and Camera start null and Release false.
/// SliceProgressEvent and SlicedDataEvent store references to it, so later changes show through
/// every event holding the same instance.
/// </summary>
public class SliceData
{
    public Vector3[] Vertices;
    public Vector3 Start;
    public Vector3 End;
    public bool Release;
    public Camera Camera;
    public Plane Plane;
    public KnifeType KnifeType;
}

public class SliceCompletedEvent
{
    public IEntity[] Entities;

    /// <summary>
    /// The array is stored as passed, without a copy, so later writes to it by the caller are seen
    /// through Entities.
    /// </summary>
    public SliceCompletedEvent(IEntity[] entities)
    {
        Entities = entities;
    }
}

public class SlicedDataEvent
{
    public IEntity Entity;
    public SliceData Data;

    public SlicedDataEvent(IEntity entity, SliceData data)
    {
        Entity = entity;
        Data = data;
    }
}

/// <summary>
/// LockAll and UnlockAll carry no data; each type alone is the message.
/// </summary>
public class LockAll
{
}

public class UnlockAll
{
}

/*
 * Declares enums and Inspector-serializable structs that other scripts use as keys and settings,
 * with no logic of its own. Many enums give explicit values spaced by 100, which leaves room to
 * insert members without renumbering. Unity stores enum fields by their integer value, so
 * renumbering an existing member changes what saved scenes and prefabs read back.
 */
using UnityEngine;

/// <summary>
/// None is 0, so an unset AbsorbType field defaults to None.
/// </summary>
public enum AbsorbType
{
    None = 0,
    Pot = 100,
    Pan = 200,
    DeepFryer = 300,
    Wok = 400,
    Strainer = 500,
    PizzaStone = 600,
    Oven = 700,
    CuttingBoard = 800,
    Blender = 900,
    BBQ = 1000,
    Plate = 1100,
    SandwichPlate = 1200,
    Bowl = 1300,
    TrashCan = 1400
}

public enum AnimatorCommands
{
    None = 0,
    Enabling = 100,
    Disabling = 200,
    Activating = 300,
    Deactivating = 400,
    Maximizing = 500,
    Minimizing = 600,
    Unlocking = 700,
    Locking = 800,
    Interactable = 900,
    NotInteractable = 1000,
    Hinting = 1100
}

/// <summary>
/// No explicit values, so Enter through Update are 0 to 5 in declaration order and a default
/// AnimatorState is Enter.
/// </summary>
public enum AnimatorState
{
    Enter,
    Exit,
    IK,
    Move,
    NormalizedTime,
    Update
}

[System.Serializable]
public struct AnimatorToggleOption
{
    public StageToggle Toggle;
    public bool Opposite;
}

[System.Serializable]
public struct AudioOptions
{
    public PlayType PlayType;
    public float Delay;
    public bool Is3D;
    public bool PlayDuringFade;
}

public enum AwardProgress
{
    None = 0,
    WaitingForTable = 1,
    UIExplosion = 2,
    UpgradingPanda = 3,
    StarHit = 4,
    BackToTable = 5
}

public enum BarbecueToolType
{
    None = 0,
    Plate = 1,
    Grill = 2,
    Skewer = 3
}

public enum BezierPointMode
{
    Free,
    Aligned,
    Mirrored
}

public enum ButtonID
{
    None = 0,
    Reset = 1,
    Accept = 2
}

/// <summary>
/// A default-constructed path has null curve and transforms and a fieldOfView of 0.
/// </summary>
[System.Serializable]
public struct CameraMovePath
{
    public string name;
    public bool positive;
    /// <summary>
    /// Range only limits the Inspector slider to 1–179; values assigned from code are not clamped.
    /// </summary>
    [Range(1, 179)]
    public int fieldOfView;
    public BezierPath curve;
    public Transform startPoint;
    public Transform endPoint;
}

public enum CameraState
{
    None = 0,
    Transitioning = 1,
    Idle = 2
}

/// <summary>
/// None and Any come last rather than at 0, so a default CameraTargetTag is Overview, not None.
/// </summary>
public enum CameraTargetTag
{
    Overview = 0,
    Table = 1,
    Stove = 2,
    Slice = 3,
    Recipe = 4,
    Sink = 5,
    Oven = 6,
    Fridge = 7,
    Blender = 8,
    Feeding = 9,
    Barbecue = 10,
    Cleaning = 11,
    TrashBin = 12,
    MichelinAward = 13,
    None = 14,
    Any = 15
}

public enum CameraVFX
{
    None = 0,
    Shake = 1,
    FadeIn = 2,
    FadeOut = 3
}

public enum CharacterID
{
    None = 0,
    Bip = 100,
    ZenleTix = 200,
    Hoopa = 300,
    Moo = 400,
    Olette = 500
}

public enum CharacterState
{
    None = 0,
    Patrolling = 1,
    Entering = 2,
    Sitting = 3,
    Ordering = 4,
    Waiting = 5,
    Feeding = 6,
    Leaving = 7
}

/// <summary>
/// Without explicit values, Flexible, FixedColumnCount and FixedRowCount are 0, 1 and 2.
/// </summary>
[System.Serializable]
public enum Constraint
{
    Flexible,
    FixedColumnCount,
    FixedRowCount
}

public enum ContainerType
{
    None = 0,
    TinyGlass = 100,
    Glass = 200,
    TinyPlastic = 300,
    Plastic = 400,
    Organic = 500,
    /// <summary>
    /// PastaSauce takes 550 to sit between Organic (500) and PizzaSauce (600) without moving
    /// either.
    /// </summary>
    PastaSauce = 550,
    PizzaSauce = 600,
    Cheese = 700,
    CheeseStick = 800,
    /// <summary>
    /// FlagStick and OliveStick take 833 and 866 to fit between CheeseStick (800) and Rice (900).
    /// </summary>
    FlagStick = 833,
    OliveStick = 866,
    Rice = 900,
    Salt = 1000,
    Pepper = 1100,
    ChiliPowder = 1200,
    SaladDressing = 1300
}

/// <summary>
/// None is 9 and listed last, so a default DecorationItemType is Side, not None.
/// </summary>
public enum DecorationItemType
{
    Side = 0,
    Bread = 1,
    Snack = 2,
    Cutlery = 3,
    Plate = 4,
    Cloth = 5,
    Napkin = 6,
    Drink = 7,
    Candle = 8,
    None = 9
}

public enum DecorationPoint
{
    Left,
    Right
}

public enum DecorationState
{
    Default,
    NormalHint,
    PlaceHint,
    ReplaceHint,
    Released
}

public enum DoughBlendShape
{
    Left = 0,
    Down = 1,
    Right = 2,
    Up = 3,
    Done = 4
}

public enum DragPlane
{
    Horizontal,
    Vertical
}

public enum DrainerType
{
    From,
    To
}

public enum EnablableType
{
    None = 0,
    ShopPanel = 100,
    PurchaseConfirmationPanel = 200,
    /// <summary>
    /// RequiredHint and OptionalHint use 250 and 275 to fit between 200 and 300.
    /// </summary>
    RequiredHint = 250,
    OptionalHint = 275,
    PourPastaHint = 300,
    StoveHeatHint = 400,
    OvenHeatHint = 450,
    CutPizzaHint = 500,
    TapPandaHint = 600,
    PastaStep1Stage1Hint = 650,
    PastaStep1Stage2Hint = 700,
    PastaStep2Stage1Hint = 750,
    PastaStep3Stage1Hint = 800,
    SandwichStep1Stage1Hint = 900,
    SandwichStep1Stage2Hint = 1000,
    SandwichStep2Stage1Hint = 1050,
    SandwichStep3Stage3Hint = 1100,
    PizzaStep1Stage1Hint = 1200,
    PizzaStep1Stage2Hint = 1300,
    PizzaStep1Stage3Hint = 1400,
    PizzaStep2Stage1Hint = 1450,
    PizzaStep3Stage2Hint = 1500,
    PizzaStep3Stage4Hint = 1550,
    WokStep2Stage1Hint = 1575,
    WokStep3Stage1Hint = 1600,
    WokStep3Stage2Hint = 1700,
    WokStep3Stage3Hint = 1800,
    SaladStep1Stage1Hint = 1900,
    SaladStep1Stage2Hint = 2000,
    SaladStep2Stage1Hint = 2050,
    SaladStep3Stage2Hint = 2100,
    TableNoCustomersHint = 2200,
    TableCustomersHint = 2300,
    CharacterPortrait = 2350,
    /// <summary>
    /// These entries reuse CharacterID names but not its values (Bip is 100 there, 2400 here), so
    /// casting one enum to the other by number does not map matching names.
    /// </summary>
    Bip = 2400,
    ZenleTix = 2500,
    Hoopa = 2600,
    Moo = 2700,
    Olette = 2800,
    FoodMenu = 2850,
    PageTurnButtonLeft = 2870,
    PageTurnButtonRight = 2875,
    OpenFoodMenuButton = 2900,
    CloseFoodMenuButton = 3000,
    RecipeButton = 3100,
    RecipeCancelButton = 3200,
    StoveTools = 3300,
    CuttingBoardTools = 3400,
    PastaRecipeProgress = 3500,
    PizzaRecipeProgress = 3600,
    SaladRecipeProgress = 3700,
    SandwichRecipeProgress = 3800,
    WokRecipeProgress = 3900,
    OpenKitchenHint = 4000,
    KnifeSwipeHint = 4100,
    KnifeTapHint = 4200,
    DefaultShop = 4300,
    TableViewShop = 4400,
    FoodMenuShop = 4500,
    FridgeShop = 4600,
    ToolShop = 4700,
    CuttingBoardShop = 4800,
    StoveShop = 4900,
    OvenShop = 5000,
    BBQShop = 5100
}

/// <summary>
/// A default EventMask has tag Overview and a LayerMask of 0, which matches no layer.
/// </summary>
[System.Serializable]
public struct EventMask
{
    public CameraTargetTag TargetName;
    public LayerMask LayerMask;
}

/// <summary>
/// FadedIn is 0, so a default FadeState is FadedIn.
/// </summary>
public enum FadeState
{
    FadedIn,
    FadingOut,
    FadedOut,
    FadingIn
}

public enum FoodType
{
    None = 0,
    Apple = 1,
    Broccoli = 2,
    Eggplant = 3,
    Mushroom = 4,
    Sausage = 5,
    Tomato = 6,
    Carrot = 7,
    Mush = 8,
    Cucumber = 9,
    Avocado = 10,
    Beef = 11,
    Beans = 12,
    Egg = 13,
    Lotus = 14,
    Onion = 15,
    Pumpkin = 16,
    Fish = 17,
    Pineapple = 18,
    Corn = 19,
    Potato = 20,
    Lettuce = 21,
    Tofu = 22,
    Shelf = 23,
    Dumpling = 24,
    ShopVegetable = 25,
    ShopMeat = 26,
    FridgeBasket = 27,
    Empty = 28,
}

public enum HeatType
{
    None = 0,
    Boil = 1,
    Fry = 2,
    Steam = 3,
    Deepfry = 4,
    DeepfryPot = 5,
    Grill = 6
}

/// <summary>
/// Members fall into ranges of 100s, 10000s, 20000s and 30000s, each stepping by 100 inside its
/// range.
/// </summary>
public enum Id
{
    None = 0,
    ingredients01 = 100,
    ingredients02 = 200,
    ingredients03 = 300,
    ingredients04 = 400,
    utensils_stove = 10000,
    utensils_oven = 10100,
    utensils_blender = 10200,
    utensils_cuttingboard = 10300,
    utensils_bbq = 10400,
    recipe_salad = 20000,
    recipe_sandwich = 20100,
    recipe_pizza = 20200,
    utensils_bundle01 = 30000,
    recipe_bundle01 = 30100,
    ingredients_bundle01 = 30200,
    themebundle_all01 = 30300
}

/// <summary>
/// A default InteractiveOperation is off, with Name Overview and state None.
/// </summary>
[System.Serializable]
public struct InteractiveOperation
{
    public bool isOn;
    public CameraTargetTag Name;
    public CameraState state;
}

/// <summary>
/// None is 5, between Slicer and ChefsKnife, so ChefsKnife (6) sorts after None and a default
/// KnifeType is PizzaKnife.
/// </summary>
public enum KnifeType
{
    PizzaKnife = 0,
    Cleaver = 1,
    BreadKnife = 2,
    Slicer = 3,
    Grater = 4,
    None = 5,
    ChefsKnife = 6
}

public enum LanguagePreference
{
    None = 0,
    enUS = 100,
    deDE = 200,
    zhCN = 300
}

/// <summary>
/// Infinite has no explicit value and is 0; the rest jump to 100, 200 and 300.
/// </summary>
[System.Serializable]
public enum MovementType
{
    Infinite,
    Unrestricted = 100,
    Clamped = 200,
    Elastic = 300
}

[System.Serializable]
public struct OvenLight
{
    public MeshRenderer Light;
    public Material CookingOn;
    public Material FinshOn;
    public Material Off;
}

/// <summary>
/// OvenToolType puts None last at 3, while BarbecueToolType uses 0 for None and 1 for Plate, so
/// equal names carry different numbers in the two enums.
/// </summary>
public enum OvenToolType
{
    Grill = 0,
    Plate = 1,
    Skewer = 2,
    None = 3
}

/// <summary>
/// Custom is 0, so an unset PanelTags field reads as Custom.
/// </summary>
public enum PanelTags
{
    Custom = 0,
    InventoryPanel = 1,
    CuttingBoardPanel = 2,
    CondimentPanel = 3,
    SaucePanel = 4,
    PastaPanel = 5,
    StovePanel = 6,
    StagePanel = 7,
    SlicePanel = 8,
    OvenPanel = 9,
    FluidSaucePanel = 10,
    CheesePanel = 11,
    DressingPanel = 12,
    BladePanel = 13,
    StickPanel = 14,
    CurryPanel = 15,
    RicePanel = 16
}

/// <summary>
/// None is 0, so an unset PastaBoxType field defaults to None; the other members step by 100.
/// </summary>
public enum PastaBoxType
{
    None = 0,
    Plastic = 100,
    Paper = 200
}

/*
 * Plays the restaurant's game systems through whole scenarios, such as paying, seating, ordering,
 * decorating, cleaning and the camera moving between targets. Each test composes a game from a
 * data folder and builds its entities inside the Compose callback. It then advances frames with
 * EngineHost.Step and Run and asserts the component, PlayerPrefs and event state that results. The
 * static builders between the tests fill in the fields each system reads, such as prefabs,
 * anchors, tween sequences and paths. Some tests lower EngineHost.SystemMemorySize only while
 * composing and put the saved value back straight after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Scene;

/// <summary>
/// Each Fact composes its own game. The components it checks later are caught in locals assigned
/// inside the Compose lambda, because the entities exist only once that callback has run.
/// </summary>
public class RestaurantTests
{
    // A prefab: an entity kept under an inactive root, so it wakes only as a copy, as an asset does.
    static GameObject Prefab(string name, params Type[] parts)
    {
        var go = Thing(name, parts);
        go.AddComponent<EntityBehaviour>();
        // The new Prefabs root is created per call, so every prefab has its own parent to switch
        // off.
        go.transform.SetParent(new GameObject("Prefabs").transform);
        // Turning off the parent, not the object, leaves the prefab inactive in the hierarchy, so
        // its own components stay asleep.
        go.transform.parent.gameObject.SetActive(false);
        // The object's own activeSelf stays true, so copies made from it start active once they
        // are placed outside the inactive root.
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Shorthand for GetComponent; it is also passed as a method group to Select.
    /// </summary>
    static T Part<T>(GameObject go) => go.GetComponent<T>();

    // The main camera, its nested transforms for the tweens, idle.
    static CameraComponent Camera() => Part<CameraComponent>(Entity("Camera", go =>
    {
        var nested = Part<NestedCamera>(go);
        nested.TranslationTransform = go.transform;
        // Rotation and zoom share a separate Lens transform, so only translation moves the camera
        // object whose position the tests compare with target positions.
        nested.RotationTransform = nested.ZoomTransform = new GameObject("Lens").transform;
        // Starts in Idle, the state the tests expect again after each tween has finished.
        Part<CameraComponent>(go).State.Value = CameraState.Idle;
    }, typeof(Camera), typeof(PhysicsRaycaster), typeof(CameraComponent), typeof(NestedCamera)));

    // A camera target the camera tweens to in half a second.
    static CameraTarget Target(CameraTargetTag type, Vector3 position, params Type[] more) => Part<CameraTarget>(Entity(type + "Target", go =>
    {
        go.transform.position = position;
        var target = Part<CameraTarget>(go);
        target.Type = type;
        target.TargetTransform = go.transform;
        // Every target gets its own sequence instance, so changing one target's options leaves the
        // others alone.
        target.SequenceDelegate = ScriptableObject.CreateInstance<TweenCameraSequence>();
        // Half a second of tween; the tests that switch targets run tens of frames before they
        // check where the camera ended.
        target.SequenceOptions.Duration = 0.5f;
    }, more.Append(typeof(CameraTarget)).Append(typeof(InteractableComponent)).ToArray()));

    /// <summary>
    /// Runs two sessions against one data folder, so the second composition has to load what the
    /// first saved; saved holds the running total expected at the start of each session.
    /// </summary>
    [Fact]
    public void APayingCustomerLeavesCoinsThatTheTapAddsToTheCoinsSavedInTheLastSession()
    {
        // Created once outside the loop, so both sessions read and write the same saved data.
        var folder = StartTests.DataFolder();
        var saved = 0;
        for (var session = 0; session < 2; session++)
        {
            CustomerComponent customer = null;
            CoinComponent player = null;
            GameStart.Compose(folder, container =>
            {
                var coins = GameStart.SystemOf<CoinSystem>();
                // CoinSystem shows the total in this Text, and the counter transform serves as its
                // tween target.
                coins.CoinText = new GameObject("Coins").AddComponent<Text>();
                coins.TweenTarget = new GameObject("Counter").AddComponent<RectTransform>();
                Camera();
                // The player ID "P1" is the prefix of the PlayerPrefs key checked at the end of
                // the session.
                player = Part<CoinComponent>(Entity("Player", go => Part<PlayerDataComponent>(go).PlayerID = "P1",
                    typeof(ViewComponent), typeof(CoinComponent), typeof(PlayerDataComponent)));
                var coin = Prefab("Coin", typeof(ViewComponent), typeof(CoinComponent), typeof(CollectableItemComponent), typeof(Rigidbody));
                // Each dropped coin is worth 1, so the collected amount equals the number of coins
                // dropped.
                Part<CoinComponent>(coin).Amount.Value = 1;
                customer = Part<CustomerComponent>(Entity("Customer", go =>
                {
                    // The customer spawns its payment from this prefab at its own position.
                    Part<CustomerComponent>(go).CoinPrefab = coin;
                    Part<CustomerComponent>(go).CoinAnchor = go.transform;
                }, typeof(ViewComponent), typeof(CustomerComponent), typeof(Animator), typeof(AnimationEvents)));
                Entity("Seat", go =>
                {
                    // The seat holds the customer's transform, so the customer counts as seated.
                    Part<SeatComponent>(go).CustomerTransform = customer.transform;
                    Part<SeatComponent>(go).CoinAnchor = go.transform;
                }, typeof(SeatComponent));
            });
            // One step to wake the systems; the player's amount must already equal the total
            // saved, 0 in the first session.
            EngineHost.Step();
            Assert.Equal(saved, player.Amount.Value);

            // Calls the customer's PublishEvent receiver with a Pay animation event, as an
            // animation clip would, so the customer pays.
            customer.SendMessage("PublishEvent", new AnimationEvent { stringParameter = "Pay" });
            EngineHost.Run(30);
            // Only coins active in the hierarchy count, which leaves out the Coin prefab under its
            // inactive root.
            var dropped = UnityEngine.Object.FindObjectsOfType<CollectableItemComponent>().Where(c => c.gameObject.activeInHierarchy).ToList();
            Assert.True(customer.HasPaid);
            // The number of coins a payment drops is not fixed, so only a range of 2 to 9 is
            // checked.
            Assert.InRange(dropped.Count, 2, 9);

            // Tapping a single coin must collect every dropped coin, because the expected total
            // adds the whole dropped count.
            Click(dropped[0]);
            EngineHost.Run(120);
            // For example, 4 coins in the first session give 4, and 3 in the second give 7 in the
            // counter, PlayerPrefs and the text.
            saved += dropped.Count;
            Assert.Equal(saved, player.Amount.Value);
            Assert.Equal(saved, PlayerPrefs.GetInt("P1" + PlayerKeys.Coins));
            Assert.Equal(saved.ToString(), GameStart.SystemOf<CoinSystem>().CoinText.text);
        }
    }

    /// <summary>
    /// Coins that exist before any camera, and a second camera added after the systems wake, must
    /// not stop a tap from collecting each coin exactly once.
    /// </summary>
    [Fact]
    public void CoinsLyingThereBeforeTheCameraAreEachSavedOnceByATapEvenWhenAnotherCameraComes()
    {
        CollectableItemComponent[] coins = null;
        CoinComponent player = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            var system = GameStart.SystemOf<CoinSystem>();
            system.CoinText = new GameObject("Coins").AddComponent<Text>();
            system.TweenTarget = new GameObject("Counter").AddComponent<RectTransform>();
            player = Part<CoinComponent>(Entity("Player", go => Part<PlayerDataComponent>(go).PlayerID = "P1",
                typeof(ViewComponent), typeof(CoinComponent), typeof(PlayerDataComponent)));
            // Two coins worth 1 and 10, so a double count or a missed coin shows up as a total
            // other than 11.
            coins = new[] { 1, 10 }.Select(amount => Part<CollectableItemComponent>(Entity("Coin", go => Part<CoinComponent>(go).Amount.Value = amount,
                typeof(ViewComponent), typeof(CoinComponent), typeof(CollectableItemComponent), typeof(Rigidbody)))).ToArray();
            Camera();
        });
        EngineHost.Step();
        // A second camera is added after the first step, when the systems are already running.
        Camera();
        EngineHost.Step();

        // Only the 10-coin is tapped; the 1-coin must be collected along with it.
        Click(coins[1]);
        EngineHost.Run(60);
        Assert.All(coins, coin => Assert.True(coin.IsCollected.Value));
        // 1 + 10 = 11. Any coin counted twice would give 12 or 21.
        Assert.Equal(11, player.Amount.Value);
        Assert.Equal(11, PlayerPrefs.GetInt("P1" + PlayerKeys.Coins));
    }

    /// <summary>
    /// Builds a path whose waypoints follow the order of the given points. The waypoints are not
    /// parented to the path, so the path object stays at the origin unless a test moves it.
    /// </summary>
    static PathComponent Path(params Vector3[] points)
    {
        var path = new GameObject("Path").AddComponent<PathComponent>();
        foreach (var point in points)
        {
            var waypoint = new GameObject("Waypoint").AddComponent<WaypointComponent>();
            waypoint.transform.position = point;
            path.Waypoints.Add(waypoint);
        }
        return path;
    }

    [Fact]
    public void APatrollingCustomerIsSentInAlongTheEntryPathAndWalksOutAlongTheExitPath()
    {
        GameObject customer = null;
        PathComponent entry = null, exit = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            var queueing = GameStart.SystemOf<QueueingSystem>();
            // Entry runs from (0,0,5) to (0,0,10), and the exit goes on to (10,0,10), so a walker
            // that has finished stands at the exit's only waypoint.
            queueing.EntryPaths = new() { (entry = Path(new Vector3(0, 0, 5), new Vector3(0, 0, 10))) };
            queueing.ExitPaths = new() { (exit = Path(new Vector3(10, 0, 10))) };
            customer = Entity("Customer", go =>
            {
                Part<CharacterComponent>(go).State.Value = CharacterState.Patrolling;
                // Speed 10 over the 20 units from the origin through both paths, so a 200-frame
                // run is enough for the walk to end.
                Part<WalkerComponent>(go).MovementSpeed = 10;
            }, typeof(ViewComponent), typeof(WalkerComponent), typeof(Animator), typeof(CharacterComponent));
        });

        // After 70 frames the patrolling customer must have been sent in: it is Entering, walks
        // the entry path and occupies it.
        EngineHost.Run(70);
        Assert.Equal(CharacterState.Entering, Part<CharacterComponent>(customer).State.Value);
        Assert.Equal(entry, Part<WalkerComponent>(customer).Path.Value);
        Assert.Equal(customer.transform, entry.CurrentOccupant.Value);

        // Once the walk is over, the customer stands on the exit waypoint with no path, and
        // neither path keeps it as occupant.
        EngineHost.Run(200);
        Assert.Equal(new Vector3(10, 0, 10), customer.transform.position);
        Assert.Null(Part<WalkerComponent>(customer).Path.Value);
        Assert.Null(entry.CurrentOccupant.Value);
        Assert.Null(exit.CurrentOccupant.Value);
    }

    [Fact]
    public void TwoCustomersKnockingAtTheShutDoorBothWalkInWhenItOpens()
    {
        // One knock sequence instance is shared by both customers' waypoints.
        var knock = ScriptableObject.CreateInstance<WaitForDoorSequence>();
        knock.ShouldKnock = true;
        DoorComponent door = null;
        GameObject[] customers = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            // The door starts shut through a fresh reactive property, so the knocking waypoint has
            // to wait.
            door = Part<DoorComponent>(Entity("Door", go => Part<DoorComponent>(go).IsOpen = new UniRx.BoolReactiveProperty(false), typeof(DoorComponent)));
            // The customers stand 4 units apart at x = -2 and x = 2, each with its own path.
            customers = new[] { -2f, 2f }.Select(x => Entity("Customer", go =>
            {
                go.transform.position = new Vector3(x, 0, 0);
                Part<CharacterComponent>(go).State.Value = CharacterState.Entering;
                Part<WalkerComponent>(go).MovementSpeed = 10;
            }, typeof(ViewComponent), typeof(WalkerComponent), typeof(Animator), typeof(CharacterComponent))).ToArray();
        });
        var walkers = customers.Select(Part<WalkerComponent>).ToList();
        foreach (var walker in walkers)
        {
            // A one-waypoint path one unit ahead of each customer, set after Compose and so after
            // the systems have woken.
            walker.Path.Value = Path(walker.transform.position + Vector3.forward);
            walker.Path.Value.Waypoints[0].Sequences.Add(knock);
        }
        // While the door is shut, both customers knock and keep their paths.
        EngineHost.Run(60);
        Assert.All(customers, customer => Assert.True(Part<Animator>(customer).GetBool(AnimatorParameters.Knocking)));
        Assert.All(walkers, walker => Assert.NotNull(walker.Path.Value));

        // No frame is stepped before the check, so opening the door must clear the knocking flag
        // at once.
        door.IsOpen.Value = true;
        Assert.All(customers, customer => Assert.False(Part<Animator>(customer).GetBool(AnimatorParameters.Knocking)));
        EngineHost.Run(90);
        // After the door opens, both customers finish their paths, which leaves them null.
        Assert.All(walkers, walker => Assert.Null(walker.Path.Value));
    }

    [Fact]
    public void SpawnedCustomersKeepTheirPrefabsPatrollingAndTheOneNearestTheEntryIsSentIn()
    {
        CharacterSpawningSystem spawner = null;
        PathComponent entry = null;
        // The real memory size is saved, because the test lowers it only for composition.
        var memory = EngineHost.SystemMemorySize;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            // The cap is read while the systems wake, so the low value has to be in place inside
            // the callback.
            EngineHost.SystemMemorySize = 1000; // a low device: two characters
            spawner = GameStart.SystemOf<CharacterSpawningSystem>();
            foreach (var name in new[] { "A", "B" })
            {
                var prefab = Prefab(name, typeof(ViewComponent), typeof(CharacterComponent), typeof(WalkerComponent), typeof(Animator));
                Part<CharacterComponent>(prefab).State.Value = CharacterState.Patrolling;
                // Registered under a Characters/ prefix, while the spawner is given only the bare
                // names A and B.
                EngineHost.RegisterResource("Characters/" + name, prefab);
            }
            // The spawner's field is set by name, before it spawns anything.
            Set(spawner, "CharacterPrefabPaths", new List<string> { "A", "B" });
            var points = new List<Transform> { Thing("Spawn0").transform, Thing("Spawn1").transform };
            // Spawn1 at (0,0,4) is 1 unit from the entry at (0,0,5), and Spawn0 at the origin is 5
            // units away.
            points[1].position = new Vector3(0, 0, 4);
            Set(spawner, "SpawnPositions", points);
            var queueing = GameStart.SystemOf<QueueingSystem>();
            queueing.EntryPaths = new() { (entry = Path(new Vector3(0, 0, 5), new Vector3(0, 0, 10))) };
            // The path object itself is moved onto its first waypoint, so its own position is
            // (0,0,5) as well.
            entry.transform.position = new Vector3(0, 0, 5);
            queueing.ExitPaths = new() { Path(new Vector3(10, 0, 10)) };
        });
        EngineHost.SystemMemorySize = memory;
        // Children follow the spawn order: child 0 came from Spawn0 (far), and child 1 from Spawn1
        // (near).
        var far = spawner.transform.GetChild(0).gameObject;
        var near = spawner.transform.GetChild(1).gameObject;
        // The spawned copy keeps the prefab's Patrolling state before any frame has run.
        Assert.Equal(CharacterState.Patrolling, Part<CharacterComponent>(near).State.Value);

        // After 70 frames only the nearer customer is sent in and occupies the entry; the far one
        // still patrols.
        EngineHost.Run(70);
        Assert.Equal(CharacterState.Patrolling, Part<CharacterComponent>(far).State.Value);
        Assert.Equal(CharacterState.Entering, Part<CharacterComponent>(near).State.Value);
        Assert.Equal(entry, Part<WalkerComponent>(near).Path.Value);
        Assert.Equal(near.transform, entry.CurrentOccupant.Value);
    }

    [Fact]
    public void CharactersSpawnUpToTheDevicesCapAndOneThatHasLeftIsReplacedByAnother()
    {
        CharacterSpawningSystem spawner = null;
        var memory = EngineHost.SystemMemorySize;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            // With this memory size, two characters spawn, one per spawn point, out of three
            // prefabs.
            EngineHost.SystemMemorySize = 1000;
            spawner = GameStart.SystemOf<CharacterSpawningSystem>();
            foreach (var name in new[] { "A", "B", "C" })
                EngineHost.RegisterResource("Characters/" + name, Prefab(name, typeof(ViewComponent), typeof(CharacterComponent), typeof(WalkerComponent)));
            Set(spawner, "CharacterPrefabPaths", new List<string> { "A", "B", "C" });
            var points = new List<Transform> { Thing("Spawn0").transform, Thing("Spawn1").transform };
            // Spawn1 at (1,0,0) shows which point a spawn used; Spawn0 stays at the origin.
            points[1].position = Vector3.right;
            Set(spawner, "SpawnPositions", points);
        });
        EngineHost.SystemMemorySize = memory; // the device's tier is read as the systems wake
        EngineHost.Step();
        Assert.Equal(2, spawner.transform.childCount);
        var first = spawner.transform.GetChild(0);
        var second = spawner.transform.GetChild(1);
        // The two spawned characters come from different prefabs.
        Assert.NotEqual(first.name, second.name);
        Assert.Equal(Vector3.right, second.position);

        // Leaving followed by Patrolling marks the character as having left; the next step must
        // then destroy it.
        var state = Part<CharacterComponent>(first.gameObject).State;
        state.Value = CharacterState.Leaving;
        state.Value = CharacterState.Patrolling;
        EngineHost.Step();
        // A destroyed UnityEngine.Object compares equal to null.
        Assert.True(first == null);
        Assert.Equal(2, spawner.transform.childCount);
        // The replacement is the new last child; it differs from the survivor and fills Spawn0,
        // the point the destroyed one used.
        Assert.NotEqual(second.name, spawner.transform.GetChild(1).name);
        Assert.Equal(Vector3.zero, spawner.transform.GetChild(1).position);
    }

    [Fact]
    public void OnALowDeviceEachCharacterThatLeavesIsReplacedRoundAfterRound()
    {
        CharacterSpawningSystem spawner = null;
        var memory = EngineHost.SystemMemorySize;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            EngineHost.SystemMemorySize = 1000;
            spawner = GameStart.SystemOf<CharacterSpawningSystem>();
            foreach (var name in new[] { "A", "B", "C" })
                EngineHost.RegisterResource("Characters/" + name, Prefab(name, typeof(ViewComponent), typeof(CharacterComponent), typeof(WalkerComponent)));
            Set(spawner, "CharacterPrefabPaths", new List<string> { "A", "B", "C" });
            // Both spawn points stay at the origin; only the count of characters matters here.
            Set(spawner, "SpawnPositions", new List<Transform> { Thing("Spawn0").transform, Thing("Spawn1").transform });
        });
        EngineHost.SystemMemorySize = memory;
        EngineHost.Step();

        // Six rounds, each removing the last child, check that a replacement keeps coming and the
        // count stays at the cap of 2.
        for (var round = 0; round < 6; round++)
        {
            var last = spawner.transform.GetChild(spawner.transform.childCount - 1);
            var state = Part<CharacterComponent>(last.gameObject).State;
            state.Value = CharacterState.Leaving;
            state.Value = CharacterState.Patrolling;
            EngineHost.Step();
            Assert.True(last == null);
            Assert.Equal(2, spawner.transform.childCount);
        }
    }

    /// <summary>
    /// The components every customer is built with, including Animator and StageToggle, which the
    /// seating, eating and ordering systems read.
    /// </summary>
    static readonly Type[] CustomerParts = { typeof(ViewComponent), typeof(CharacterComponent), typeof(EaterComponent), typeof(WalkerComponent),
        typeof(CustomerComponent), typeof(Animator), typeof(CapsuleCollider), typeof(StageToggle) };

    /// <summary>
    /// setUp runs after the state is set, so a test can add likes, dislikes or eater fields on top.
    /// </summary>
    static GameObject Customer(CharacterState state, Vector3 position, Action<GameObject> setUp = null) => Entity("Customer", go =>
    {
        go.transform.position = position;
        Part<CharacterComponent>(go).State.Value = state;
        setUp?.Invoke(go);
    }, CustomerParts);

    static GameObject Recipe(RecipeType name) => Entity(name.ToString(), go =>
    {
        Part<RecipeTagComponent>(go).RecipeName = name;
        var preference = ScriptableObject.CreateInstance<StagePreference>();
        // The recipe's stage order starts at Step.None and then goes to Step1, both in Stage1; the
        // tests that tap or reset a recipe move between these steps.
        preference.Stages.Add(new StagePreference.StageStep(Step.None, Stage.Stage1));
        preference.Stages.Add(new StagePreference.StageStep(Step.Step1, Stage.Stage1));
        Part<StageNavigationComponent>(go).Preference = preference;
    }, typeof(RecipeTagComponent), typeof(StageNavigationComponent));

    /// <summary>
    /// The customer has to take the nearest free seat, wait on the dish ordered by tapping the
    /// recipe twice, and sit again once that dish is gone.
    /// </summary>
    [Fact]
    public void ASeatedCustomerWaitsOnTheRecipeTappedTwiceAndSitsAgainWhenTheDishIsTakenAway()
    {
        GameObject customer = null, recipe = null;
        SeatComponent near = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            // The order makes dishes from this prefab; the selection system finds it through the
            // field set by name just below.
            var order = Entity("Order", go => Part<FoodOrderComponent>(go).DishPrefab = Prefab("Dish", typeof(ViewComponent), typeof(DishComponent)),
                typeof(FoodOrderComponent));
            Set(GameStart.SystemOf<RecipeSelectionSystem>(), "FoodOrderComponent", Part<FoodOrderComponent>(order));
            recipe = Recipe(RecipeType.Pizza);
            Entity("FarSeat", go => go.transform.position = new Vector3(5, 0, 0), typeof(SeatComponent));
            // Seats at x = 5 and x = 1, with the customer at the origin, so the seat 1 unit away
            // must get it.
            near = Part<SeatComponent>(Entity("NearSeat", go => go.transform.position = new Vector3(1, 0, 0), typeof(SeatComponent)));
            customer = Customer(CharacterState.Sitting, Vector3.zero);
        });
        EngineHost.Step();
        Assert.Equal(customer.transform, near.CustomerTransform);

        // Two taps, 5 frames apart, move the recipe from Step.None to Step1 and produce a pizza
        // dish for the customer.
        Click(Part<RecipeTagComponent>(recipe));
        EngineHost.Run(5);
        Click(Part<RecipeTagComponent>(recipe));
        EngineHost.Run(5);
        var dish = Part<EaterComponent>(customer).CurrentDish;
        Assert.Equal(RecipeType.Pizza, Part<DishComponent>(dish.gameObject).Recipe);
        Assert.Equal(Step.Step1, Part<StageNavigationComponent>(recipe).CurrentStage.Value.Step);
        Assert.Equal(CharacterState.Waiting, Part<CharacterComponent>(customer).State.Value);
        Assert.True(Part<Animator>(customer).GetBool(AnimatorParameters.Ordered));

        // Destroying the dish and stepping once must return the waiting customer to Sitting.
        UnityEngine.Object.Destroy(dish.gameObject);
        EngineHost.Step();
        Assert.Equal(CharacterState.Sitting, Part<CharacterComponent>(customer).State.Value);
    }

    [Fact]
    public void AnOrderingCustomerBringsTheMenuBeforeTheCameraAndWaitingPutsItBack()
    {
        CameraComponent camera = null;
        CameraTarget menuTarget = null;
        FoodMenuComponent menu = null;
        GameObject customer = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            camera = Camera();
            // The camera starts on a Table target at the origin; the menu's target sits at z = 10.
            camera.CameraTarget.Value = Target(CameraTargetTag.Table, Vector3.zero);
            menuTarget = Target(CameraTargetTag.Recipe, new Vector3(0, 0, 10));
            menu = Part<FoodMenuComponent>(Entity("Menu", go =>
            {
                Part<FoodMenuComponent>(go).Root = go.transform;
                // The menu root comes to rest at its camera target plus this offset: (0,0,10) +
                // (0,0,1) = (0,0,11).
                Part<FoodMenuComponent>(go).Offset = Vector3.forward;
                Part<FoodMenuComponent>(go).CameraTargets = new[] { menuTarget };
            }, typeof(FoodMenuComponent)));
            customer = Customer(CharacterState.Sitting, Vector3.zero);
        });
        EngineHost.Run(60);

        // No frame runs before the checks, so Ordering must switch the camera target and open the
        // menu at once.
        Part<CharacterComponent>(customer).State.Value = CharacterState.Ordering;
        Assert.Equal(menuTarget, camera.CameraTarget.Value);
        Assert.True(menu.IsOrdering.Value);
        Assert.False(menu.IsClosed.Value);
        // After 90 frames the menu root is in place and the camera has finished its tween to the
        // menu target.
        EngineHost.Run(90);
        Assert.Equal(new Vector3(0, 0, 11), menu.Root.position);
        Assert.Equal(CameraState.Idle, camera.State.Value);
        Assert.Equal(menuTarget.transform.position, camera.transform.position);

        // Waiting clears IsOrdering at once; after 70 frames the root is back at the origin and
        // the menu is closed.
        Part<CharacterComponent>(customer).State.Value = CharacterState.Waiting;
        Assert.False(menu.IsOrdering.Value);
        EngineHost.Run(70);
        Assert.Equal(Vector3.zero, menu.Root.position);
        Assert.True(menu.IsClosed.Value);
    }

    // The affection bar the scene shows.
    static void AffectionBar()
    {
        var affection = GameStart.SystemOf<AffectionSystem>();
        // The slider and the transform the affection system animates both belong to the same Bar
        // object.
        affection.AffectionSlider = new GameObject("Bar").AddComponent<Slider>();
        affection.AffectionBarTransform = affection.AffectionSlider.gameObject.AddComponent<RectTransform>();
    }

    [Fact]
    public void ASeatedCustomerCatchesTheSelectedPartEatsItAndTheFinishedDishEarnsANewPlayerAStar()
    {
        GameObject customer = null;
        DishPartComponent part = null;
        MichelinStarComponent stars = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            // The affection system needs its bar in place before the systems wake.
            AffectionBar();
            stars = Part<MichelinStarComponent>(Entity("Stars", null, typeof(MichelinStarComponent)));
            var dish = Part<DishComponent>(Entity("Dish", null, typeof(DishComponent)));
            // The part names its dish here, and the dish lists the part just below, so the link
            // holds both ways.
            part = Part<DishPartComponent>(Entity("Part", go => Part<DishPartComponent>(go).ParentDish = dish,
                typeof(DishPartComponent), typeof(BoxCollider)));
            dish.DishParts.Add(part);
            customer = Customer(CharacterState.Sitting, Vector3.zero, go =>
            {
                var eater = Part<EaterComponent>(go);
                eater.MouthPoint = go.transform;
                // The same eat range on both axes, for how the eater handles the caught food.
                eater.XEatRange = eater.YEatRange = new RangedFloat(0.1f, 0.5f);
                eater.BiteParticle = Prefab("Bite", typeof(ParticleColorComponent));
                // A controller with the base layer and a Follow state, which the catch action
                // looks up on the animator.
                var controller = new RuntimeAnimatorController();
                controller.layers.Add(CharacterLayers.BaseLayer);
                controller.states.Add(CharacterLayers.BaseLayer + ".Follow");
                Part<Animator>(go).runtimeAnimatorController = controller;
            });
        });
        Assert.Equal(0, stars.Amount.Value);
        // A Feeding navigation event puts the scene into feeding, so a selected part can be
        // caught.
        Publish(new StageNavigationEvent(default, default, CameraState.Idle, Target(CameraTargetTag.Feeding, Vector3.zero), CameraTargetTag.Feeding));

        part.IsSelected.Value = true;
        // One step after selection, the customer has caught the part and its CatchFood flag is
        // set.
        EngineHost.Step();
        var eater = Part<EaterComponent>(customer);
        Assert.Equal(part, eater.SelectedFood.Value);
        Assert.Equal(part.transform, eater.CaughtFood);
        Assert.True(Part<Animator>(customer).GetBool(AnimatorParameters.CatchFood));

        // The animator's catch state runs its action.
        ScriptableObject.CreateInstance<TryCatchFood>().Execute(new StateMachineActionObject { Animator = Part<Animator>(customer) });
        Assert.False(part.gameObject.activeSelf);
        // A food the customer neither likes nor dislikes rates 6, between the 8 for liked and the
        // 4 for disliked food in the rating test.
        Assert.Equal(6, eater.CurrentAffectionLevel.Value);
        // The next step moves the 6 into the total and the score. At level 1 the new player has
        // earned one star.
        EngineHost.Step();
        var data = GameStart.SystemOf<GameDataSystem>();
        Assert.Equal(6, eater.TotalAffectionLevel.Value);
        Assert.Equal(6, data.Score.Value);
        Assert.Equal(1, data.PlayerLevel.Value);
        Assert.Equal(1, stars.Amount.Value);
    }

    [Fact]
    public void ANewStarIsAwardedAtThePodiumWhenTheMealEndsAndTheChefReturnsToTheTable()
    {
        CameraComponent camera = null;
        GameObject chef = null;
        MichelinStarAwardSystem award = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            // The award system gets the camera, the table and award targets, and the podium
            // transform it works with.
            award = GameStart.SystemOf<MichelinStarAwardSystem>();
            award.MainCamera = camera = Camera();
            camera.CameraTarget.Value = award.TableTarget = Target(CameraTargetTag.Table, Vector3.zero);
            award.MichelinStarAwardTarget = Target(CameraTargetTag.MichelinAward, new Vector3(0, 0, 10));
            award.ZenleTixMichelinStarAwardTransform = Thing("Podium").transform;
            // The podium at (0,0,12) lies beyond the award target at z = 10, so the chef's move
            // can be told apart from the camera's.
            award.ZenleTixMichelinStarAwardTransform.position = new Vector3(0, 0, 12);
            chef = Entity("Chef", go => go.transform.position = Vector3.right, typeof(ViewComponent), typeof(MichelinStarComponent),
                typeof(UniformComponent), typeof(Animator), typeof(AnimationEvents));
        });
        EngineHost.Run(90);
        // With no finished meal, the chef stays at (1,0,0).
        Assert.Equal(Vector3.right, chef.transform.position);

        var data = GameStart.SystemOf<GameDataSystem>();
        data.PlayerLevel.Value = 1;
        var meal = new FinishedEatingMealEvent();
        // The event is checked right after publishing: the award blocks the meal at once.
        Publish(meal);
        Assert.True(meal.IsBlocked.Value);
        EngineHost.Run(60);
        // The camera goes to the award target, the chef stands on the podium, and level 1 is
        // recorded as seen.
        Assert.Equal(award.MichelinStarAwardTarget, camera.CameraTarget.Value);
        Assert.Equal(new Vector3(0, 0, 12), chef.transform.position);
        Assert.Contains(1, data.AwardsSeen);

        // The chef's FinishedUpgrade animation event ends the award, and the camera and chef
        // return to the table.
        chef.SendMessage("PublishEvent", new AnimationEvent { stringParameter = "FinishedUpgrade" });
        EngineHost.Run(30);
        Assert.Equal(award.TableTarget, camera.CameraTarget.Value);
        Assert.Equal(Vector3.right, chef.transform.position);
        Assert.False(meal.IsBlocked.Value);

        // A second meal at the same level is not blocked, since level 1 is already in AwardsSeen.
        Publish(meal = new FinishedEatingMealEvent());
        Assert.False(meal.IsBlocked.Value);
    }

    // A restaurant where the player has fed once, so decorations are on sale: the coins, the
    // decoration panel, a seat on the left taken, and one group holding the given decorations.
    static (CoinComponent, DecorationGroupComponent) DecoratedRestaurant(int coins, params GameObject[] decorations)
    {
        // Set in PlayerPrefs before the systems wake, so the restaurant starts past its first
        // meal.
        PlayerPrefs.SetInt(DecorationParameters.IsFirstEatingMeal, 1);
        Entity("DecorationPanel", null, typeof(StageToggle));
        // The seat's customer transform is its own, which is enough to mark it as taken.
        Entity("Seat", go => Part<SeatComponent>(go).CustomerTransform = go.transform, typeof(SeatComponent));
        return (Part<CoinComponent>(Entity("Player", go => Part<CoinComponent>(go).Amount.Value = coins, typeof(CoinComponent), typeof(PlayerDataComponent))),
            Part<DecorationGroupComponent>(Entity("Group", go => Part<DecorationGroupComponent>(go).ItemPrefabs = decorations, typeof(DecorationGroupComponent))));
    }

    // The shop's entry for a decoration.
    static DragComponent Entry(GameObject decoration, int price) => Part<DragComponent>(Entity(decoration.name + "Entry", go =>
    {
        Part<DecorationItemComponent>(go).ItemPrefab = decoration;
        Part<DecorationItemComponent>(go).Price = price;
        // The entry is its own touch object, so dragging it drags this object.
        Part<DragComponent>(go).TouchObject = go;
    }, typeof(DecorationItemComponent), typeof(DragComponent), typeof(Animator), typeof(DesaturatedShaderComponent)));

    // What the drag system does as the player drags an entry and lets it go at a screen point.
    static GameObject DragAndDrop(DragComponent drag, Vector2 point)
    {
        // Starting a drag makes the shop put the held decoration into Target, or nothing when the
        // player can't afford it.
        drag.Dragging.Value = true;
        // Read before the drop, because the drop and the reset below change Target.
        var held = drag.Target.Value;
        // Sends the end-drag at the given screen point, as a real release would.
        ExecuteEvents.Execute(drag.gameObject, new PointerEventData(null) { position = point }, ExecuteEvents.endDragHandler);
        // Target is cleared before Dragging turns false, in the same order as the drag system; the
        // held object is returned for the test to check.
        drag.Target.Value = null;
        drag.Dragging.Value = false;
        return held;
    }

    /// <summary>
    /// With 100 coins, a vase at 30 and a lamp at 60: placing the vase costs 30, and dropping the
    /// lamp in its place refunds the vase.
    /// </summary>
    [Fact]
    public void ADecorationDroppedBesideASeatedCustomerIsShownAndPaidAndOneReplacingItRefundsIt()
    {
        CoinComponent coins = null;
        DecorationGroupComponent group = null;
        DragComponent vase = null, lamp = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            var decorations = new[] { Prefab("Vase", typeof(DecorationObjectComponent)), Prefab("Lamp", typeof(DecorationObjectComponent)) };
            (coins, group) = DecoratedRestaurant(100, decorations);
            vase = Entry(decorations[0], 30);
            lamp = Entry(decorations[1], 60);
        });
        EngineHost.Step();

        // The drop point (100,500) is the one the tests use for a valid spot next to the taken
        // seat.
        var held = DragAndDrop(vase, new Vector2(100, 500));
        Assert.NotNull(held);
        // The held copy is hidden, and the group's own placed decoration takes its place.
        Assert.False(held.activeSelf);
        var placed = group.ReleasedObject.Value;
        Assert.Equal("Vase", placed.name);
        Assert.True(placed.gameObject.activeSelf);
        Assert.Equal(DecorationState.Released, placed.State.Value);
        // 100 - 30 = 70.
        Assert.Equal(70, coins.Amount.Value);

        // Placing the lamp hides the vase and returns it to NormalHint.
        DragAndDrop(lamp, new Vector2(100, 500));
        Assert.Equal("Lamp", group.ReleasedObject.Value.name);
        Assert.False(placed.gameObject.activeSelf);
        Assert.Equal(DecorationState.NormalHint, placed.State.Value);
        // 70 + 30 refunded - 60 = 40.
        Assert.Equal(40, coins.Amount.Value);
    }

    /// <summary>
    /// With 50 coins, the 60 lamp gives nothing to hold. The 20 vase is held but dropped at two
    /// points that don't place it, so no decoration is placed and no coins are spent.
    /// </summary>
    [Fact]
    public void ADecorationIsPlacedOnlyWhenAffordableAndDroppedAboveThePanelBesideATakenSeat()
    {
        CoinComponent coins = null;
        DecorationGroupComponent group = null;
        DragComponent vase = null, lamp = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            var decorations = new[] { Prefab("Vase", typeof(DecorationObjectComponent)), Prefab("Lamp", typeof(DecorationObjectComponent)) };
            (coins, group) = DecoratedRestaurant(50, decorations);
            vase = Entry(decorations[0], 20);
            lamp = Entry(decorations[1], 60);
        });
        EngineHost.Step();

        Assert.Null(DragAndDrop(lamp, new Vector2(100, 500)));
        // Point (100,100) and, below, point (1500,500) differ from the valid (100,500) in y and in
        // x respectively.
        Assert.NotNull(DragAndDrop(vase, new Vector2(100, 100)));
        Assert.NotNull(DragAndDrop(vase, new Vector2(1500, 500)));
        Assert.Null(group.ReleasedObject.Value);
        Assert.Equal(50, coins.Amount.Value);

        DragAndDrop(vase, new Vector2(100, 500));
        Assert.Equal("Vase", group.ReleasedObject.Value.name);
        // 50 - 20 = 30. The vase stays affordable, so its level is 0; the 60 lamp is now out of
        // reach, so its level is 1.
        Assert.Equal(30, coins.Amount.Value);
        Assert.Equal(0, Part<DesaturatedShaderComponent>(vase.gameObject).DesaturationLevel.Value);
        Assert.Equal(1, Part<DesaturatedShaderComponent>(lamp.gameObject).DesaturationLevel.Value);
    }

    [Fact]
    public void AnInstalledShopEntryShowsItsPriceAndTheStarsOfItsLevelUntilThePlayerReachesIt()
    {
        GameObject installer = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            // A player entity is there for the installed entry to read the player's level from.
            Entity("Player", null, typeof(CoinComponent), typeof(PlayerDataComponent));
            var entry = Prefab("Entry", typeof(DecorationItemComponent));
            var item = Part<DecorationItemComponent>(entry);
            item.ItemIcon = entry.AddComponent<Image>();
            item.CoinPrice = entry.AddComponent<Text>();
            // Three stars laid out at local x = 0, 1 and 2 under the entry, so their moves can be
            // checked.
            item.Stars = Enumerable.Range(0, 3).Select(i => new GameObject("Star")).ToArray();
            for (int i = 0; i < 3; i++)
            {
                item.Stars[i].transform.SetParent(entry.transform);
                item.Stars[i].transform.localPosition = new Vector3(i, 0, 0);
            }
            installer = Entity("Installer", go =>
            {
                Part<InstallDecorationItemComponent>(go).InstallPrefab = entry;
                Part<InstallDecorationItemComponent>(go).ItemLevel = 2;
                Part<InstallDecorationItemComponent>(go).Price = 40;
            }, typeof(InstallDecorationItemComponent));
        });

        // The installer builds its entry as child 0 during composition, with no frame stepped.
        var installed = installer.transform.GetChild(0).GetComponent<DecorationItemComponent>();
        Assert.Equal(2, installed.ItemLevel);
        Assert.Equal("40", installed.CoinPrice.text);
        // A level 2 item shows two stars. The shown stars are re-centred to 0.5 and 1.5, and the
        // hidden third keeps x = 2.
        Assert.Equal(new[] { true, true, false }, installed.Stars.Select(star => star.activeSelf));
        Assert.Equal(new[] { 0.5f, 1.5f, 2f }, installed.Stars.Select(star => star.transform.localPosition.x));

        // Once the player reaches the item's level, all stars hide at once.
        GameStart.SystemOf<GameDataSystem>().PlayerLevel.Value = 2;
        Assert.All(installed.Stars, star => Assert.False(star.activeSelf));
    }

    [Fact]
    public void AStickDecorationLetGoSticksWhereItLandsAndGoingBackAStageTakesItAway()
    {
        DragComponent handle = null;
        GameObject recipe = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            // The stick system takes its collision particle prefab here.
            GameStart.SystemOf<StickDecorationSystem>().BreadCollisonParticlePrefab = Prefab("Crumbs", typeof(ParticleSystem));
            recipe = Recipe(RecipeType.Pizza);
            handle = Part<DragComponent>(Entity("Bread", go =>
            {
                Part<StickDecorationComponent>(go).StickPrefab = Prefab("Slice", typeof(Rigidbody), typeof(BoxCollider));
                Part<DragComponent>(go).TouchObject = go;
            }, typeof(StickDecorationComponent), typeof(DragComponent)));
        });
        // At Step2 the bread can be dragged; going back to Step1 later is what removes the slice.
        Part<StageNavigationComponent>(recipe).CurrentStage.Value = new StepStage(Step.Step2, Stage.Stage1);

        handle.Dragging.Value = true;
        // Starting a drag spawns the slice as the drag target, already active.
        var slice = handle.Target.Value;
        Assert.True(slice.activeSelf);
        // Release is set before dragging stops, so letting go drops the slice: the handle hides
        // and the slice's physics turn on.
        handle.Release = true;
        handle.Dragging.Value = false;
        Assert.False(handle.gameObject.activeSelf);
        Assert.False(Part<Rigidbody>(slice).isKinematic);

        var table = Thing("Table", typeof(BoxCollider));
        table.SetActive(true);
        // A simulated collision of the slice with the table, at contact point zero with an upward
        // normal.
        EngineHost.SendCollision("OnCollisionEnter", Part<BoxCollider>(slice), Part<BoxCollider>(table), Vector3.zero, Vector3.up);
        // The landed slice is parented to the table, so it moves with it.
        Assert.Equal(table.transform, slice.transform.parent);

        Part<StageNavigationComponent>(recipe).CurrentStage.Value = new StepStage(Step.Step1, Stage.Stage1);
        // Going back a stage destroys the slice and shows the handle again.
        EngineHost.Step();
        Assert.True(slice == null);
        Assert.True(handle.gameObject.activeSelf);
    }

    static MovableTargetComponent Anchor(Vector3 position) => Part<MovableTargetComponent>(Entity("Anchor", go =>
    {
        go.transform.position = position;
        Part<MovableTargetComponent>(go).TargetTransform = go.transform;
        Part<MovableTargetComponent>(go).SequenceDelegate = ScriptableObject.CreateInstance<MovableTweenSequence>();
        // A 0.2 s tween for moving the bucket between its anchors.
        Part<MovableTargetComponent>(go).SequenceOptions.Duration = 0.2f;
    }, typeof(MovableTargetComponent)));

    /// <summary>
    /// The Pay state's exit sends the camera to cleaning and brings out the bucket. A dirty plate
    /// put in the bucket is cleaned, after which the bucket returns and the camera goes back to the
    /// table.
    /// </summary>
    [Fact]
    public void AfterTheLastCustomerPaysTheDirtyPlatePutInTheBucketIsCleanedAndTheCameraReturnsToTheTable()
    {
        CameraComponent camera = null;
        CameraTarget table = null, cleaning = null;
        BucketComponent bucket = null;
        GameObject plate = null, customer = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            camera = Camera();
            camera.CameraTarget.Value = table = Target(CameraTargetTag.Table, Vector3.zero);
            cleaning = Target(CameraTargetTag.Cleaning, new Vector3(0, 5, 0));
            bucket = Part<BucketComponent>(Entity("Bucket", go =>
            {
                var parts = Part<BucketComponent>(go);
                // One container, which the plate is parented to once it is in the bucket.
                parts.PlateContainers = new[] { new GameObject("Container").transform };
                parts.Sponge = new GameObject("Sponge").AddComponent<SpongeComponent>();
                parts.OriginAnchor = Anchor(Vector3.zero);
                // The bucket rests at the origin anchor and moves to (0,0,3) when active.
                parts.ActiveAnchor = Anchor(new Vector3(0, 0, 3));
            }, typeof(BucketComponent), typeof(MovableComponent), typeof(ViewComponent)));
            plate = Entity("Plate", go => Part<DirtComponent>(go).IsDirty.Value = true,
                typeof(DirtComponent), typeof(SimplePlateComponent), typeof(ViewComponent), typeof(BoxCollider));
            customer = Entity("Customer", null, typeof(CharacterComponent), typeof(CustomerComponent), typeof(ViewComponent), typeof(Animator));
        });
        // The dirty plate is in the DirtyPlates group from the start.
        var plates = GameStart.Container.Resolve<DirtyPlates>();
        Assert.Single(plates.Entities);
        CleaningEvent cleaned = null;
        // Keeps the latest CleaningEvent, so the test can watch IsFinished change from false to
        // true.
        UniRx.Observable.Subscribe(Events.OnEvent<CleaningEvent>(), e => cleaned = e);
        EngineHost.Run(60);

        // The customer's animator leaves its Pay state.
        ScriptableObject.CreateInstance<PublishState>().Execute(new StateMachineActionObject
            { Animator = Part<Animator>(customer), PathHash = CharacterStates.Pay, State = AnimatorState.Exit });
        Assert.Equal(cleaning, camera.CameraTarget.Value);
        Assert.True(bucket.IsActive.Value);
        Assert.False(cleaned.IsFinished);
        EngineHost.Run(30);
        // After 30 frames the bucket stands at its active anchor.
        Assert.Equal(new Vector3(0, 0, 3), bucket.transform.position);

        // Adding the plate to the bucket list at once drops it from the dirty group and parents it
        // to the container.
        bucket.Plates.Add(plate.transform);
        Assert.Empty(plates.Entities);
        Assert.Equal(bucket.PlateContainers[0], plate.transform.parent);
        // 90 frames later the cleaning is over: the bucket is back at its origin, the camera is at
        // the table and the plate is hidden.
        EngineHost.Run(90);
        Assert.False(bucket.IsActive.Value);
        Assert.Equal(Vector3.zero, bucket.transform.position);
        Assert.Equal(table, camera.CameraTarget.Value);
        Assert.True(cleaned.IsFinished);
        Assert.False(plate.activeSelf);
    }

    [Fact]
    public void FoodEatenStainsTheTableclothFromItsSpotsAndTheClothOnceCleanLosesThem()
    {
        TableclothComponent cloth = null;
        GameObject customer = null;
        DishPartComponent part = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            cloth = Part<TableclothComponent>(Entity("Tablecloth", go =>
            {
                var parts = Part<TableclothComponent>(go);
                parts.ConstrainArea = go.AddComponent<BoxCollider>();
                parts.CleanUpParticle = go.AddComponent<ParticleSystem>();
                parts.DirtySpotPrefabs = new[] { Prefab("Spot", typeof(SpriteRenderer)) };
                // RaycastNum 4 matches the four idle spots the pool holds once the navigation
                // event is published.
                parts.RaycastNum = 4;
                parts.RangeMax = 0.2f;
            }, typeof(TableclothComponent), typeof(DirtComponent), typeof(ViewComponent)));
            // The customer sits 2 units in front of the cloth, at z = -2.
            customer = Customer(CharacterState.Sitting, new Vector3(0, 0, -2));
            part = Part<DishPartComponent>(Entity("Part", go => Part<DishPartComponent>(go).Color = Color.red, typeof(DishPartComponent)));
        });
        var dirty = GameStart.Container.Resolve<DirtyTablecloths>();
        var feeding = new GameObject("Feeding").AddComponent<CameraTarget>();
        // A Step4 Salad navigation event, with an Overview tag, readies the cloth's spot pool.
        Publish(new StageNavigationEvent(new StepStage(Step.Step4, Stage.Stage1), RecipeType.Salad, CameraState.Idle, feeding, CameraTargetTag.Overview));
        Assert.Equal(4, cloth.DirtySpotsPool.Count(spot => !spot.activeSelf));

        // One FoodEatenEvent with a red part turns on two spots, both tinted red, and puts the
        // cloth in the dirty group.
        Publish(new FoodEatenEvent(Part<EntityBehaviour>(customer).Entity, part));
        var stains = cloth.DirtySpotsPool.Where(spot => spot.activeSelf).ToList();
        Assert.Equal(2, stains.Count);
        Assert.All(stains, spot => Assert.Equal(Color.red, Part<SpriteRenderer>(spot).color));
        Assert.Single(dirty.Entities);

        // Cleaning the cloth removes it from the group after a step, plays the clean-up particles
        // and destroys the stains.
        Part<DirtComponent>(cloth.gameObject).IsDirty.Value = false;
        EngineHost.Step();
        Assert.Empty(dirty.Entities);
        Assert.True(cloth.CleanUpParticle.isPlaying);
        Assert.All(stains, spot => Assert.True(spot == null));
    }

    [Fact]
    public void GoingBackToTheFirstStageClearsTheDishesFromTheTable()
    {
        GameObject recipe = null;
        StageToggle clear = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            recipe = Recipe(RecipeType.Salad);
            clear = Part<StageToggle>(Entity("Clear", null, typeof(ClearDishComponent), typeof(StageToggle)));
        });
        // A few frames first, so the stage system is running before the recipe moves.
        EngineHost.Run(5);
        var stage = Part<StageNavigationComponent>(recipe).CurrentStage;
        stage.Value = new StepStage(Step.Step1, Stage.Stage1);
        // The dish is created after composition, when the recipe is already at Step1.
        var dish = Entity("Dish", null, typeof(ViewComponent), typeof(DishComponent));
        EngineHost.Run(5);
        Assert.NotNull(dish);
        Assert.False(clear.IsOn);

        // Going back to Step.None switches the clear toggle on at once; 3 frames later the dish is
        // destroyed and the toggle is off.
        stage.Value = new StepStage(Step.None, Stage.Stage1);
        Assert.True(clear.IsOn);
        EngineHost.Run(3);
        Assert.True(dish == null);
        Assert.False(clear.IsOn);
    }

    /// <summary>
    /// The exit panel shows only at the Table target. The first tap asks for confirmation; the
    /// second unloads Kitchen and Recipe but not Shared, and Intro is loaded afterwards.
    /// </summary>
    [Fact]
    public void TheExitShowsAtTheTableAndASecondTapLeavesTheKitchenAndRecipeScenesForTheIntro()
    {
        ExitRestaurantSystem exit = null;
        CameraComponent camera = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            // The Intro scene is registered with a builder, so loading it can succeed.
            EngineHost.RegisterScene("Intro", () => new GameObject("Door"));
            GameStart.SystemOf<SceneLoadingSystem>().FadeMask = new GameObject("Fade").AddComponent<Image>();
            exit = GameStart.SystemOf<ExitRestaurantSystem>();
            exit.ExitButtonPanelToggle = Thing("ExitPanel", typeof(StageToggle)).GetComponent<StageToggle>();
            exit.ExitButton = ConfirmableButton("Exit");
            // The exit system and the interstitial system share one Intro setup. Every setup also
            // names Shared, which stays out of the unload list.
            exit.IntroSetup = GameStart.SystemOf<InterstitialSystem>().IntroSetup = Setup("Intro", "Shared");
            exit.OpenKitchenSetup = Setup("Kitchen", "Shared");
            exit.RecipeSetup = Setup("Recipe", "Shared");
            camera = Camera();
            camera.CameraTarget.Value = Target(CameraTargetTag.Recipe, Vector3.zero);
        });
        var unloaded = new List<string>();
        // Collects each unloaded scene name in the order the unload events arrive.
        UniRx.Observable.Subscribe(Events.OnEvent<UnloadSceneEvent>(), e => unloaded.Add(e.SceneName));
        EngineHost.Run(60);
        Assert.False(exit.ExitButtonPanelToggle.IsOn);
        camera.CameraTarget.Value = Target(CameraTargetTag.Table, Vector3.zero);
        // Two frames after the target changes to Table, the exit panel is shown.
        EngineHost.Run(2);
        Assert.True(exit.ExitButtonPanelToggle.IsOn);

        Click(exit.ExitButton);
        Assert.True(exit.ExitButton.IsConfirming.Value);
        Assert.Empty(unloaded);
        // The second tap confirms and unloads at once, with no frame in between, in the order
        // Kitchen and then Recipe.
        Click(exit.ExitButton);
        Assert.False(exit.ExitButton.IsConfirming.Value);
        Assert.Equal(new[] { "Kitchen", "Recipe" }, unloaded);
        EngineHost.Run(120);
        Assert.True(SceneManager.GetSceneByName("Intro").isLoaded);
    }

    [Fact]
    public void ARecipeOnTheMenuUnlocksAndBecomesTappableWhenThePlayerReachesItsLevel()
    {
        // The recipe tracks the player's level, and the menu item requires level 2.
        LevelUpComponent recipe = null;
        GameObject item = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            recipe = Part<LevelUpComponent>(Entity("Wok", go => Part<RecipeTagComponent>(go).RecipeName = RecipeType.Wok,
                typeof(LevelUpComponent), typeof(RecipeTagComponent), typeof(PlayerDataComponent)));
            item = Entity("WokItem", go =>
            {
                Part<RecipeTagComponent>(go).RecipeName = RecipeType.Wok;
                Part<LevelRequirementComponent>(go).RequiredLevel = 2;
            }, typeof(ViewComponent), typeof(RecipeTagComponent), typeof(LevelRequirementComponent), typeof(UnlockableComponent), typeof(InteractableComponent));
        });
        EngineHost.Step();
        var level = GameStart.SystemOf<GameDataSystem>().PlayerLevel;
        // Set after the first step; the recipe's level follows, and the item stays locked and
        // can't be tapped.
        level.Value = 1;
        Assert.Equal(1, recipe.Level.Value);
        Assert.False(Part<UnlockableComponent>(item).IsUnlocked.Value);
        Assert.False(Part<InteractableComponent>(item).IsInteractable.Value);

        // Reaching level 2 unlocks the item and makes it tappable with no frame stepped.
        level.Value = 2;
        Assert.Equal(2, recipe.Level.Value);
        Assert.True(Part<UnlockableComponent>(item).IsUnlocked.Value);
        Assert.True(Part<InteractableComponent>(item).IsInteractable.Value);
    }

    // A confirmable button, as the exit and reset buttons are: the button and its toggle.
    static ConfirmableButtonComponent ConfirmableButton(string name)
    {
        var button = Thing(name, typeof(ConfirmableButtonComponent), typeof(StageToggle)).GetComponent<ConfirmableButtonComponent>();
        button.ConfirmableToggle = Part<StageToggle>(button.gameObject);
        // Switched on only after the toggle is assigned, so whatever runs on activation already
        // finds it.
        button.gameObject.SetActive(true);
        return button;
    }

    /// <summary>
    /// The reset panel shows at Overview. A tap that confirms, or the food menu opening, returns
    /// every recipe to Step.None.
    /// </summary>
    [Fact]
    public void TheResetShowsAtTheOverviewWhileARecipeIsCustomisedAndAConfirmedTapOrTheMenuOpeningRestartsEveryRecipe()
    {
        ResetRecipeSystem reset = null;
        CameraComponent camera = null;
        GameObject pizza = null, salad = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            reset = GameStart.SystemOf<ResetRecipeSystem>();
            reset.ResetRecipeButtonPanelToggle = Thing("ResetPanel", typeof(StageToggle)).GetComponent<StageToggle>();
            reset.ResetRecipeButton = ConfirmableButton("Reset");
            // The stove system needs a stove user in place before the systems wake.
            GameStart.SystemOf<StoveUserSystem>().StoveUser = new GameObject("Cook").AddComponent<StoveUserComponent>();
            pizza = Recipe(RecipeType.Pizza);
            salad = Recipe(RecipeType.Salad);
            camera = Camera();
            camera.CameraTarget.Value = Target(CameraTargetTag.Table, Vector3.zero);
        });
        var customised = new StepStage(Step.Step2, Stage.Stage1);
        Part<StageNavigationComponent>(pizza).CurrentStage.Value = customised;
        // Pizza at Step2 and salad at Step1, so both recipes have left Step.None before the reset.
        Part<StageNavigationComponent>(salad).CurrentStage.Value = new StepStage(Step.Step1, Stage.Stage1);
        camera.CameraTarget.Value = Target(CameraTargetTag.Overview, Vector3.zero);
        EngineHost.Run(2);
        Assert.True(reset.ResetRecipeButtonPanelToggle.IsOn);

        Click(reset.ResetRecipeButton);
        // The first tap only asks for confirmation and leaves the pizza customised.
        Assert.Equal(customised, Part<StageNavigationComponent>(pizza).CurrentStage.Value);
        // The confirming tap hides the panel and resets both recipes.
        Click(reset.ResetRecipeButton);
        Assert.False(reset.ResetRecipeButtonPanelToggle.IsOn);
        Assert.Equal(Step.None, Part<StageNavigationComponent>(pizza).CurrentStage.Value.Step);
        Assert.Equal(Step.None, Part<StageNavigationComponent>(salad).CurrentStage.Value.Step);

        Part<StageNavigationComponent>(pizza).CurrentStage.Value = customised;
        var menuOpens = ScriptableObject.CreateInstance<EnablerPreference>();
        // An enabler preference that maximizes the food menu, published as changed, resets the
        // recipes as well.
        menuOpens.Enablables = new() { new EnablableCommand(EnablableType.FoodMenu, AnimatorCommands.Maximizing, Vector2.zero) };
        Publish(new EnablerPreferenceChangedEvent(new UniRx.EnablerPreferenceReactiveProperty(menuOpens)));
        Assert.Equal(Step.None, Part<StageNavigationComponent>(pizza).CurrentStage.Value.Step);
    }

    [Fact]
    public void TheCameraRestingOnALockedStationPreviewsItAndItsUnlockingMovesTheCameraToTheStation()
    {
        // The wok's unlocked flag starts false, and every object below shares this proxy.
        var wok = ScriptableObject.CreateInstance<DataProxy>();
        wok.HasUnlocked = new UniRx.BoolReactiveProperty();
        GameObject canvas = null, station = null;
        CameraComponent camera = null;
        CameraTarget locked = null, unlocked = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            // Registered as a resource under DataProxies/Wok.
            EngineHost.RegisterResource("DataProxies/Wok", wok);
            Set(GameStart.SystemOf<UnlockableTargetSystem>(), "UnlockableTargetCanvas", canvas = new GameObject("Preview"));
            // The preview canvas starts hidden; only resting on the locked target shows it.
            canvas.SetActive(false);
            camera = Camera();
            camera.CameraTarget.Value = Target(CameraTargetTag.Table, Vector3.zero);
            locked = Target(CameraTargetTag.None, new Vector3(0, 0, 5), typeof(DataProxyComponent), typeof(Animator));
            // The unlocked target sits at the same place as the locked one but is tagged Table.
            unlocked = Target(CameraTargetTag.Table, new Vector3(0, 0, 5), typeof(DataProxyComponent));
            station = Entity("Wok", null, typeof(UnlockableComponent), typeof(DataProxyComponent), typeof(Animator));
            foreach (var proxy in new[] { locked.gameObject, unlocked.gameObject, station })
                Part<DataProxyComponent>(proxy).Preference = wok;
        });
        EngineHost.Run(60);
        Assert.False(canvas.activeSelf);

        // Moving to the locked target shows the preview canvas and sets IsPreviewing on the
        // station's animator.
        camera.CameraTarget.Value = locked;
        EngineHost.Run(60);
        Assert.True(canvas.activeSelf);
        Assert.True(Part<Animator>(station).GetBool(UnlockableTargetParameters.IsPreviewing));

        // Unlocking switches the camera to the unlocked target at once; after 60 frames the
        // preview has ended.
        wok.HasUnlocked.Value = true;
        Assert.Equal(unlocked, camera.CameraTarget.Value);
        EngineHost.Run(60);
        Assert.False(canvas.activeSelf);
        Assert.False(Part<Animator>(station).GetBool(UnlockableTargetParameters.IsPreviewing));
    }

    [Fact]
    public void LikedFoodRatesEightAndDislikedFourAndTheRoundsTotalLiftsTheLevelAtFifty()
    {
        GameObject fan = null, critic = null;
        DishPartComponent part = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            AffectionBar();
            var apple = new GameObject("Apple").AddComponent<FoodTypeComponent>();
            apple.Type = FoodType.Apple;
            // The dish's only ingredient is an apple, which the fan likes and the critic dislikes.
            var dish = Part<DishComponent>(Entity("Dish", go => Part<DishComponent>(go).Ingredients.Add(apple.transform), typeof(DishComponent)));
            part = Part<DishPartComponent>(Entity("Part", go => Part<DishPartComponent>(go).ParentDish = dish, typeof(DishPartComponent)));
            fan = Customer(CharacterState.Sitting, Vector3.zero, go => Part<CharacterComponent>(go).FoodLikes.Add(FoodType.Apple));
            critic = Customer(CharacterState.Sitting, Vector3.zero, go => Part<CharacterComponent>(go).FoodDislikes.Add(FoodType.Apple));
        });
        var data = GameStart.SystemOf<GameDataSystem>();
        // A score of 40 starts at level 1, 10 short of the 50 this test needs for level 2.
        data.Score.Value = 40;
        Assert.Equal(1, data.PlayerLevel.Value);

        foreach (var guest in new[] { fan, critic })
            Publish(new FoodEatenEvent(Part<EntityBehaviour>(guest).Entity, part));
        // Liked food rates 8 and disliked food rates 4.
        Assert.Equal(8, Part<EaterComponent>(fan).CurrentAffectionLevel.Value);
        Assert.Equal(4, Part<EaterComponent>(critic).CurrentAffectionLevel.Value);

        // Finishing the dish adds both ratings: 40 + 8 + 4 = 52, which reaches 50 and lifts the
        // level to 2, and the fan's eaten list is cleared.
        Publish(new FinishedEatingDishEvent(part.ParentDish));
        Assert.Equal(52, data.Score.Value);
        Assert.Equal(2, data.PlayerLevel.Value);
        Assert.Empty(Part<EaterComponent>(fan).FoodEaten);
    }

    [Fact]
    public void ACameraMoveTakesTheOverrideForWhereItComesFromAndKeepsTheFartherFarPlaneUntilItSettles()
    {
        CameraComponent camera = null;
        CameraTarget table = null, recipe = null;
        GameStart.Compose(StartTests.DataFolder(), container =>
        {
            camera = Camera();
            camera.CameraTarget.Value = table = Target(CameraTargetTag.Table, Vector3.zero);
            table.FarClipPlane = 200;
            recipe = Target(CameraTargetTag.Recipe, new Vector3(0, 0, 10));
            recipe.FarClipPlane = 50;
            // When the camera comes from the table, the recipe target's own sequence runs with 2 s
            // instead of its 0.5 s default.
            recipe.Overrides.Add(new CameraTargetOverride { Target = table, Delegate = recipe.SequenceDelegate, Options = new SequenceOptions { Duration = 2 } });
        });
        EngineHost.Run(60);
        // Resting at the table, the camera takes that target's far plane of 200.
        Assert.Equal(200, Part<Camera>(camera.gameObject).farClipPlane);

        camera.CameraTarget.Value = recipe;
        // 60 frames into the 2 s move the camera is still transitioning and keeps the larger far
        // plane, 200 rather than 50.
        EngineHost.Run(60);
        Assert.Equal(CameraState.Transitioning, camera.State.Value);
        Assert.Equal(200, Part<Camera>(camera.gameObject).farClipPlane);
        // After 65 more frames the camera has settled at the recipe target and switched to its far
        // plane of 50.
        EngineHost.Run(65);
        Assert.Equal(CameraState.Idle, camera.State.Value);
        Assert.Equal(new Vector3(0, 0, 10), camera.transform.position);
        Assert.Equal(50, Part<Camera>(camera.gameObject).farClipPlane);
    }
}

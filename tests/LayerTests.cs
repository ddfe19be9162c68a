/*
 * Each test composes a fresh start from the test data folder, builds what a scene would hold
 * inside the compose callback, steps the engine host, then drives pointer events straight into
 * touch areas or objects. It checks what the game publishes or changes: slices from knife strokes,
 * spots wiped by the sponge, plates dropped into the bucket, food layers spread or widened, and
 * walkers steering round one another. Shared helpers build boxes, cameras and the repeated knife,
 * plate and walker setups, so every test reads the same way: compose, step, send, assert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using Xunit;
using static Scene;

// The jobs that find things by the project's layers (Sprite, Food.., Kitchenware, Static, Character), each run
// through the start with what a scene holds.
public class LayerTests
{
    /// <summary>
    /// Gives the index of a project layer by name; an unknown name gives -1, so the names used here
    /// must match the project's layer list.
    /// </summary>
    static int Layer(string name) => LayerMask.NameToLayer(name);

    /// <summary>
    /// The Rigidbody is what the lettuce test finds leaves by, through
    /// GetComponentsInChildren&lt;Rigidbody&gt;, and the layer is what the bowl and lettuce code
    /// rewrite.
    /// </summary>
    static GameObject FoodOn(string layer) => new GameObject("Pea", typeof(Rigidbody)) { layer = Layer(layer) };

    // A box of the given size on a layer named as the project names it.
    static GameObject Box(string name, string layer, Vector3 position, float size, params Type[] parts)
    {
        var go = new GameObject(name, parts);
        go.layer = Layer(layer);
        go.transform.position = position;
        // BoxCollider.size is the full edge length, so a size of 0.5 spans 0.25 either side of the
        // position; the collider is what lets physics queries hit the box.
        go.AddComponent<BoxCollider>().size = Vector3.one * size;
        return go;
    }

    // The main camera at the given place and turn.
    static Camera Camera(Vector3 position, Quaternion rotation) => Entity("Camera", go =>
    {
        // Place and turn are set inside the compose callback, so the camera already stands there
        // when the tests project world points with WorldToScreenPoint.
        go.transform.position = position;
        go.transform.rotation = rotation;
    }, typeof(Camera), typeof(PhysicsRaycaster), typeof(CameraComponent)).GetComponent<Camera>();

    /// <summary>
    /// Builds a PointerEventData with no event system and only a screen position, and hands it
    /// straight to the target through ExecuteEvents.Execute. The target gets the event whatever
    /// lies under that position; any handler reading delta or press data sees defaults.
    /// </summary>
    static void Send<T>(GameObject target, ExecuteEvents.EventFunction<T> handler, Vector2 position) where T : IEventSystemHandler
        => ExecuteEvents.Execute(target, new PointerEventData(null) { position = position }, handler);

    [Fact]
    public void TheChefsKnifeSwipeSlicesOnlyWhereItPassesOverFood()
    {
        Camera camera = null;
        GameObject area = null;
        KnifeComponent knife = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // At the origin with no turn the camera looks along +z, so a box at (0, 0, 2) projects
            // to the middle of the screen.
            camera = Camera(Vector3.zero, Quaternion.identity);
            area = new GameObject("TouchArea");
            // The line listens on the separate TouchArea transform, which is why every stroke
            // below is sent to the area and not to the line.
            Entity("Line", go => go.GetComponent<InteractableComponent>().TouchAreas = new[] { area.transform }, typeof(InteractableComponent), typeof(LineComponent));
            knife = Entity("Knife", null, typeof(KnifeComponent), typeof(StageToggle)).GetComponent<KnifeComponent>();
        });
        // The player picks the chef's knife (a tap on its cutting board sets it so).
        knife.Type.Value = KnifeType.ChefsKnife;
        // The list fills as slices are published, which is why later asserts can read slices[1]
        // after more strokes.
        var slices = Published<SliceData>();
        // A carrot 2 ahead, on a food layer, and a board beside it, on no food layer.
        Vector2 carrot = camera.WorldToScreenPoint(Box("Carrot", "Food00", new Vector3(0, 0, 2), 0.5f).transform.position);
        // The board stands 1 to the carrot's right at the same depth, so its screen point lies
        // right of the carrot's on the same row.
        Vector2 board = camera.WorldToScreenPoint(Box("Board", "Default", new Vector3(1, 0, 2), 0.5f).transform.position);
        EngineHost.Step();

        // The stroke runs from 100 px left of the carrot onto it and crosses the carrot. Exactly
        // one slice results, and its Start and End are these two screen points; the Vector2 cast
        // drops z from the slice's points.
        Send(area, ExecuteEvents.beginDragHandler, carrot + Vector2.left * 100);
        Send(area, ExecuteEvents.dragHandler, carrot);
        var slice = Assert.Single(slices);
        Assert.Equal(KnifeType.ChefsKnife, slice.KnifeType);
        Assert.Equal(carrot + Vector2.left * 100, (Vector2)slice.Start);
        Assert.Equal(carrot, (Vector2)slice.End);

        // Over the board nothing is cut, but the next stroke starts from there.
        Send(area, ExecuteEvents.dragHandler, board);
        Assert.Single(slices);
        Send(area, ExecuteEvents.dragHandler, carrot);
        // The stroke from the board back to the carrot crosses food and yields a second slice that
        // starts at the board point, showing the stroke origin moved on even though the board
        // stroke published nothing.
        Assert.Equal(board, (Vector2)slices[1].Start);
    }

    // The camera, a cutting line (drawn when lineParts has a LineRenderer) and two knives, each set to the given type.
    static (Camera, GameObject area) LineAndTwoKnives(KnifeType type, params Type[] lineParts)
    {
        Camera camera = null;
        GameObject area = null;
        var knives = new List<KnifeComponent>();
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            camera = Camera(Vector3.zero, Quaternion.identity);
            area = new GameObject("TouchArea");
            Entity("Line", go => go.GetComponent<InteractableComponent>().TouchAreas = new[] { area.transform },
                lineParts.Concat(new[] { typeof(InteractableComponent), typeof(LineComponent) }).ToArray());
            // Two knives are made, so each test using this helper shows that duplicate knives
            // still give one slice per stroke.
            for (int i = 0; i < 2; i++)
                knives.Add(Entity("Knife", null, typeof(KnifeComponent), typeof(StageToggle)).GetComponent<KnifeComponent>());
        });
        // The player picks the knife (a tap on a cutting board sets every knife so).
        knives.ForEach(knife => knife.Type.Value = type);
        // One step after setting the type, before any stroke is sent.
        EngineHost.Step();
        return (camera, area);
    }

    [Fact]
    public void WithTwoKnivesAboutEachChefsKnifeSwipeOverFoodCutsOnce()
    {
        var (camera, area) = LineAndTwoKnives(KnifeType.ChefsKnife);
        var slices = Published<SliceData>();
        Vector2 carrot = camera.WorldToScreenPoint(Box("Carrot", "Food00", new Vector3(0, 0, 2), 0.5f).transform.position);

        Send(area, ExecuteEvents.beginDragHandler, carrot + Vector2.left * 100);
        // A single slice is expected even though two chef's knives are present.
        Send(area, ExecuteEvents.dragHandler, carrot);
        Assert.Single(slices);
    }

    [Fact]
    public void WithTwoKnivesAboutABreadKnifeStrokeIsDrawnOnceAndCutsOnceOnRelease()
    {
        // With a ViewComponent and a LineRenderer on the line, the stroke is drawn as well as cut.
        var (_, area) = LineAndTwoKnives(KnifeType.BreadKnife, typeof(ViewComponent), typeof(LineRenderer));
        var slices = Published<SliceData>();

        // Press, one step, then lift 200 px to the right. The expected Release flags, false then
        // true, mean one slice while the stroke is drawn and one on release, not one per knife.
        Send(area, ExecuteEvents.pointerDownHandler, new Vector2(100, 100));
        EngineHost.Step();
        Send(area, ExecuteEvents.pointerUpHandler, new Vector2(300, 100));
        Assert.Equal(new[] { false, true }, slices.Select(slice => slice.Release));
    }

    [Fact]
    public void TheSpongeWipesTheSpotsItPassesOverAndTheClothIsCleanOnceAnEighthIsLeft()
    {
        Camera camera = null;
        SpongeComponent sponge = null;
        TableclothComponent cloth = null;
        var spots = new List<GameObject>();
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            // Euler(90, 0, 0) turns the camera's forward from +z to -y, so from 5 up it looks
            // straight down and world x and z map onto screen x and y.
            camera = Camera(new Vector3(0, 5, 0), Quaternion.Euler(90, 0, 0));
            // A cloth of 2 x 2 on the Static layer, and eight spots in a row on it, on the Sprite layer.
            cloth = Entity("Tablecloth", go =>
            {
                go.layer = Layer("Static");
                var parts = go.GetComponent<TableclothComponent>();
                (parts.ConstrainArea = go.AddComponent<BoxCollider>()).size = new Vector3(2, 0.1f, 2);
                parts.CleanUpParticle = go.AddComponent<ParticleSystem>();
                go.GetComponent<DirtComponent>().IsDirty.Value = true;
            }, typeof(TableclothComponent), typeof(DirtComponent), typeof(ViewComponent)).GetComponent<TableclothComponent>();
            for (int i = 0; i < 8; i++)
                spots.Add(Entity("Spot", go =>
                {
                    go.layer = Layer("Sprite");
                    // The spots stand at x = -0.7 + 0.2i, from -0.7 for i = 0 through 0.3 for i =
                    // 5 and 0.5 for i = 6 to 0.7 for i = 7, 0.2 apart.
                    go.transform.position = new Vector3(-0.7f + 0.2f * i, 0.015f, 0);
                    go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
                }, typeof(DirtSpotComponent), typeof(ViewComponent)));
            // The sponge, out of the bucket and at work (as the bucket sets it).
            sponge = Entity("Sponge", go =>
            {
                go.transform.position = new Vector3(0, 0.1f, -0.5f);
                go.GetComponent<SpongeComponent>().IsActive = true;
            }, typeof(SpongeComponent), typeof(ViewComponent)).GetComponent<SpongeComponent>();
        });
        EngineHost.Step();
        // Every screen point is taken at height 0.1, the sponge's starting height, so only x and z
        // of the given point matter.
        Vector2 At(Vector3 world) => camera.WorldToScreenPoint(new Vector3(world.x, 0.1f, world.z));

        Send(sponge.gameObject, ExecuteEvents.pointerDownHandler, At(sponge.transform.position));
        // The drag passes over spots 0 to 5 only, so six are wiped and two of eight, a quarter,
        // are left.
        for (int i = 0; i < 6; i++)
            Send(sponge.gameObject, ExecuteEvents.dragHandler, At(spots[i].transform.position));
        Assert.Equal(new[] { false, false, false, false, false, false, true, true }, spots.ConvertAll(spot => spot.activeSelf));
        // With a quarter of the spots left, the cloth is still dirty.
        Assert.True(cloth.GetComponent<DirtComponent>().IsDirty.Value);
        // Vector3 == compares within a small tolerance. The sponge ends exactly at the last spot
        // it was dragged to, the spot's height of 0.015 included.
        Assert.True(spots[5].transform.position == sponge.transform.position);

        // After spot 6 one spot of eight, an eighth, is left. The cloth counts as clean, and the
        // last spot is switched off as well.
        Send(sponge.gameObject, ExecuteEvents.dragHandler, At(spots[6].transform.position));
        Assert.DoesNotContain(spots, spot => spot.activeSelf);
        Assert.False(cloth.GetComponent<DirtComponent>().IsDirty.Value);

        // Past the cloth's edge the sponge stays on the edge.
        Send(sponge.gameObject, ExecuteEvents.dragHandler, At(new Vector3(3, 0, 0)));
        // x = 3 lies past the cloth, so the sponge stops at x = 1, half the cloth's width of 2.
        Assert.Equal(1f, sponge.transform.position.x);
    }

    // A dirty plate at the middle of the table and the bucket at work 2 to its right, seen from above.
    static (Camera, GameObject plate, BucketComponent) PlateAndBucket()
    {
        Camera camera = null;
        GameObject plate = null;
        BucketComponent bucket = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            camera = Camera(new Vector3(0, 5, 0), Quaternion.Euler(90, 0, 0));
            // The plate is dirty from the start and has no layer or collider set here.
            plate = Entity("Plate", go => go.GetComponent<DirtComponent>().IsDirty.Value = true,
                typeof(SimplePlateComponent), typeof(DirtComponent), typeof(ViewComponent));
            bucket = Entity("Bucket", go =>
            {
                go.layer = Layer("Kitchenware");
                go.transform.position = new Vector3(2, 0, 0);
                // The bucket's collider is on the Kitchenware layer, a cube 0.5 across at x = 2.
                go.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
                var parts = go.GetComponent<BucketComponent>();
                parts.IsActive.Value = true;
                parts.InputAnchor = new GameObject("Input").transform;
                // The anchor stands 0.2 above the bucket and is where an accepted plate ends up.
                parts.InputAnchor.position = new Vector3(2, 0.2f, 0);
            }, typeof(BucketComponent)).GetComponent<BucketComponent>();
        });
        EngineHost.Step();
        return (camera, plate, bucket);
    }

    [Fact]
    public void APlateDroppedOverTheBucketGoesIntoIt()
    {
        var (camera, plate, bucket) = PlateAndBucket();
        Send(plate, ExecuteEvents.pointerDownHandler, camera.WorldToScreenPoint(Vector3.zero));
        Send(plate, ExecuteEvents.dragHandler, camera.WorldToScreenPoint(new Vector3(2, 0, 0)));
        // While held over the bucket, the plate rides at height 0.3 above the dragged point.
        Assert.True(new Vector3(2, 0.3f, 0) == plate.transform.position);
        Send(plate, ExecuteEvents.pointerUpHandler, Vector2.zero);
        // Five frames are enough for the drop to finish: the plate sits on the anchor and is the
        // bucket's only plate.
        EngineHost.Run(5);
        Assert.True(bucket.InputAnchor.position == plate.transform.position);
        Assert.Equal(new[] { plate.transform }, bucket.Plates);
    }

    [Fact]
    public void APlateDroppedBesideTheBucketGoesBackAndWithTheBucketAwayItStaysPut()
    {
        var (camera, plate, bucket) = PlateAndBucket();
        Send(plate, ExecuteEvents.pointerDownHandler, camera.WorldToScreenPoint(Vector3.zero));
        Send(plate, ExecuteEvents.dragHandler, camera.WorldToScreenPoint(new Vector3(-1, 0, 1)));
        Send(plate, ExecuteEvents.pointerUpHandler, Vector2.zero);
        // Sixty frames give the plate time to travel back to where it was picked up, the origin.
        EngineHost.Run(60);
        Assert.True(Vector3.zero == plate.transform.position);
        Assert.Empty(bucket.Plates);

        // With the bucket switched off, dragging over it no longer moves the plate at all, so it
        // stays at the origin.
        bucket.IsActive.Value = false;
        Send(plate, ExecuteEvents.pointerDownHandler, camera.WorldToScreenPoint(Vector3.zero));
        Send(plate, ExecuteEvents.dragHandler, camera.WorldToScreenPoint(new Vector3(2, 0, 0)));
        Assert.True(Vector3.zero == plate.transform.position);
    }

    [Fact]
    public void FoodFallingIntoABowlIsSpreadOverTheSplitFoodLayersFiveToALayer()
    {
        AbsorbComponent bowl = null;
        // GetMask builds a bit set, so the order of the names passed has no weight; the expected
        // layers start at Food00.
        GameStart.Compose(StartTests.DataFolder(), _ => bowl = Entity("Bowl",
            go => go.GetComponent<PhysicsLayerEffectorComponent>().Layers = LayerMask.GetMask("Food01", "Food00"),
            typeof(AbsorbComponent), typeof(PhysicsLayerEffectorComponent)).GetComponent<AbsorbComponent>());
        // Eleven peas on the food layer, as the bowl takes them in, and a spoon on no food layer.
        var peas = new List<GameObject>();
        for (int i = 0; i < 11; i++)
            peas.Add(FoodOn("Food"));
        var spoon = FoodOn("Default");
        foreach (var item in peas.Append(spoon))
            bowl.Items.Add(item);

        int a = Layer("Food00"), b = Layer("Food01");
        // Eleven peas give five on Food00, five on Food01 and the eleventh back on Food00: the
        // layers fill five at a time and wrap round.
        Assert.Equal(new[] { a, a, a, a, a, b, b, b, b, b, a }, peas.ConvertAll(pea => pea.layer));
        // The spoon was not on the food layer and stays on layer 0, Default.
        Assert.Equal(0, spoon.layer);
    }

    [Fact]
    public void LettuceLeavesAlternateOverTheSplitLayersAndMasksThatTakeFoodTakeThemToo()
    {
        GameObject lettuce = null;
        DragComponent tongs = null;
        DragTapComponent tap = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            lettuce = Entity("Lettuce", go =>
            {
                // Three leaves are on Food and one on Default, in that order under the lettuce.
                foreach (var layer in new[] { "Food", "Food", "Default", "Food" })
                    FoodOn(layer).transform.SetParent(go.transform);
            }, typeof(LettuceComponent), typeof(ViewComponent));
            tongs = Entity("Tongs", go =>
            {
                go.GetComponent<DragComponent>().draggerMask = LayerMask.GetMask("Food", "Default");
                go.GetComponent<DragComponent>().releaseMask = LayerMask.GetMask("Kitchenware");
            }, typeof(DragComponent)).GetComponent<DragComponent>();
            tap = Entity("Tap", go => go.GetComponent<DragTapComponent>().LayerMask = LayerMask.GetMask("Food"), typeof(DragTapComponent)).GetComponent<DragTapComponent>();
        });
        // The food leaves go Food00, Food01, Food00 while the Default leaf stays 0, so the
        // alternation skips the non-food leaf instead of counting it.
        Assert.Equal(new[] { Layer("Food00"), Layer("Food01"), 0, Layer("Food00") }, lettuce.GetComponentsInChildren<Rigidbody>().Select(leaf => leaf.gameObject.layer));
        // A mask that takes Food gets Food00, Food01 and FoodBase added; a mask without Food, like
        // the release mask, is left as set.
        Assert.Equal(LayerMask.GetMask("Default", "Food", "Food00", "Food01", "FoodBase"), tongs.draggerMask.value);
        Assert.Equal(LayerMask.GetMask("Kitchenware"), tongs.releaseMask.value);
        // A tap reaches the split layers but not the base one.
        Assert.Equal(LayerMask.GetMask("Food", "Food00", "Food01"), tap.LayerMask.value);
    }

    // A walker at the origin heading for a target 5 ahead, and another agent 1 ahead of it, turned by the given angle.
    static (NavMeshAgent walker, Transform target, GameObject other) Walkers(float otherTurn)
    {
        NavMeshAgent walker = null;
        Transform target = null;
        GameStart.Compose(StartTests.DataFolder(), _ => walker = Entity("Customer", go =>
        {
            // The target stands 5 along +z from the walker at the origin.
            target = new GameObject("Target").transform;
            target.position = new Vector3(0, 0, 5);
            go.layer = Layer("Character");
            go.AddComponent<BoxCollider>();
            go.GetComponent<WalkerComponent>().Target.Value = target;
        }, typeof(ViewComponent), typeof(WalkerComponent), typeof(WalkerAvoidanceComponent), typeof(NavMeshAgent)).GetComponent<NavMeshAgent>());
        // The other agent is a cube 1 across at z = 1, on the Character layer. A turn of 180 makes
        // it face the walker; a turn of 0 makes it face the walker's way.
        var other = Box("Waiter", "Character", new Vector3(0, 0, 1), 1, typeof(NavMeshAgent));
        other.transform.rotation = Quaternion.Euler(0, otherTurn, 0);
        return (walker, target, other);
    }

    [Fact]
    public void AWalkerMeetingAnotherHeadOnStepsAsideUntilTheWayIsClear()
    {
        var (walker, target, other) = Walkers(180);
        // Off the Character and NavMesh layers it is not seen.
        other.layer = 0;
        EngineHost.Step();
        // With the other agent off the watched layers, the walker keeps its target as destination.
        Assert.Equal(target.position, walker.destination);
        other.layer = Layer("Character");
        EngineHost.Step();
        // Once the agent is back on Character, the walker sidesteps to (-1.5, 0, 0), off the line
        // to the target.
        Assert.Equal(new Vector3(-1.5f, 0, 0), walker.destination);

        other.transform.position = new Vector3(5, 0, 1);
        // With the agent moved 5 to the side, two frames bring the destination back to the target.
        EngineHost.Run(2);
        Assert.Equal(target.position, walker.destination);
    }

    [Fact]
    public void AWalkerMeetingAnotherHeadOnStepsAsideThoughSomethingThatIsNoWalkerIsNearer()
    {
        var (walker, _, _) = Walkers(180);
        // A bench on the NavMesh layer, between the two and nearer the walker.
        Box("Bench", "NavMesh", new Vector3(0, 0, 0.4f), 0.3f);
        EngineHost.Step();
        // The bench does not stop the sidestep to (-1.5, 0, 0).
        Assert.Equal(new Vector3(-1.5f, 0, 0), walker.destination);
    }

    [Fact]
    public void AWalkerBehindAnotherGoingItsWayWaitsThenStepsAsideAfterTheStoppingLimit()
    {
        var (walker, _, _) = Walkers(0);
        EngineHost.Step();
        // Facing the same way, the walker first stops instead of sidestepping.
        Assert.True(walker.isStopped);
        // The stopping limit is 2.5 s.
        EngineHost.Run(145);
        Assert.True(walker.isStopped);
        EngineHost.Run(10);
        Assert.False(walker.isStopped);
        // After the wait the walker takes the same sidestep as for a head-on meeting.
        Assert.Equal(new Vector3(-1.5f, 0, 0), walker.destination);
    }
}

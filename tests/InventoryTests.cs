using System;
using System.Collections.Generic;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The fridge, the inventory, dragging, the food menu and the UI panels, each run through the start with
// the entities a kitchen scene holds.
public class InventoryTests
{
    // An entity as a scene holds it: an inactive GameObject with its parts and an EntityBehaviour, woken by Wake.
    static GameObject Entity(string name, params Type[] parts)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        foreach (var part in parts) gameObject.AddComponent(part);
        gameObject.AddComponent<EntityBehaviour>();
        return gameObject;
    }

    static T Wake<T>(GameObject entity) where T : Component
    {
        GameStart.Container.InjectGameObject(entity);
        entity.SetActive(true);
        return entity.GetComponent<T>();
    }

    static void Publish<T>(T e) => GameStart.Container.Resolve<IEventSystem>().Publish(e);

    static List<T> Published<T>()
    {
        var list = new List<T>();
        GameStart.Container.Resolve<IEventSystem>().OnEvent<T>().Subscribe(list.Add);
        return list;
    }

    static void Send<T>(GameObject target, ExecuteEvents.EventFunction<T> handler, PointerEventData data = null) where T : IEventSystemHandler
        => ExecuteEvents.Execute(target, data ?? new PointerEventData(null), handler);

    static CameraTarget Target(CameraTargetTag type)
    {
        var target = new GameObject(type.ToString()).AddComponent<CameraTarget>();
        target.Type = type;
        return target;
    }

    // The main camera, looking at the given target in the given state.
    static CameraComponent Camera(CameraTargetTag type, CameraState state = CameraState.Idle)
    {
        var camera = Entity("Main Camera", typeof(Camera), typeof(PhysicsRaycaster), typeof(CameraComponent)).GetComponent<CameraComponent>();
        camera.CameraTarget.Value = Target(type);
        camera.State.Value = state;
        return Wake<CameraComponent>(camera.gameObject);
    }

    [Fact]
    public void AClickedButtonPublishesItsID()
    {
        Button button = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            button = Entity("Accept", typeof(ButtonComponent), typeof(Button), typeof(ViewComponent)).GetComponent<Button>();
            button.GetComponent<ButtonComponent>().ID = ButtonID.Accept;
            button.GetComponent<ViewComponent>().Transforms.Add(button.transform);
            Wake<Button>(button.gameObject);
        });
        var clicks = Published<PointerClickEvent>();
        EngineHost.Step();
        Send(button.gameObject, ExecuteEvents.pointerClickHandler);
        Assert.Equal(ButtonID.Accept, Assert.Single(clicks).ID);
        Assert.Same(button.gameObject, clicks[0].Sender);
    }

    [Fact]
    public void AConfirmingButtonDropsBackAfterFiveSeconds()
    {
        ConfirmableButtonComponent button = null;
        GameStart.Compose(StartTests.DataFolder(), _ => button = Wake<ConfirmableButtonComponent>(Entity("Reset", typeof(ConfirmableButtonComponent), typeof(Animator))));
        var animator = button.GetComponent<Animator>();
        EngineHost.Step();
        button.IsConfirming.Value = true;
        Assert.True(animator.GetBool(AnimatorParameters.IsConfirming));
        EngineHost.Run(4 * 60);
        Assert.True(button.IsConfirming.Value);
        EngineHost.Run(60);
        Assert.False(button.IsConfirming.Value);
        Assert.False(animator.GetBool(AnimatorParameters.IsConfirming));
    }

    [Fact]
    public void AClickElsewhereHintsTheVisibleHintableButtonsButTheSelectedOne()
    {
        var buttons = new List<Animator>();
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            foreach (var name in new[] { "Next", "Back", "Hidden" })
            {
                var button = Entity(name, typeof(HintableComponent), typeof(Button), typeof(Animator), typeof(ViewComponent));
                button.GetComponent<ViewComponent>().Transforms.Add(button.transform);
                buttons.Add(Wake<Animator>(button));
            }
            buttons[2].transform.SetParent(new GameObject("Closed").transform);
            buttons[2].transform.parent.gameObject.SetActive(false);
        });
        EngineHost.Step();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(buttons[1].gameObject);
        EngineHost.SetMouseButton(0, true);
        EngineHost.Step();
        Assert.Equal(new[] { true, false, false }, buttons.ConvertAll(b => b.GetBool(AnimatorParameters.IsHinting)));
    }

    [Fact]
    public void TurningOnAToggleOfAGroupTurnsTheOthersOff()
    {
        var toggles = new List<StageToggle>();
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            var group = new GameObject("Tabs").AddComponent<StageToggleGroup>();
            for (int i = 0; i < 3; i++)
            {
                var toggle = Entity("Tab" + i, typeof(StageToggle)).GetComponent<StageToggle>();
                toggle.group = group;
                toggles.Add(Wake<StageToggle>(toggle.gameObject));
            }
        });
        EngineHost.Step();
        toggles[0].IsOn = true;
        toggles[2].IsOn = true;
        Assert.Equal(new[] { false, false, true }, toggles.ConvertAll(t => t.IsOn));
    }

    [Fact]
    public void APopupsButtonFlipsItAndTurnsItsArrowAndItsParentClosingClosesIt()
    {
        UITween popup = null;
        StageToggle parent = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            parent = Wake<StageToggle>(Entity("Panel", typeof(StageToggle)));
            parent.IsOn = true;
            popup = Entity("Popup", typeof(UITween), typeof(StageToggle)).GetComponent<UITween>();
            popup.transform.SetParent(parent.transform);
            popup.button = new GameObject("Open").AddComponent<Button>();
            popup.target = new GameObject("Arrow", typeof(RectTransform));
            Wake<UITween>(popup.gameObject);
        });
        var toggle = popup.GetComponent<StageToggle>();
        EngineHost.Step();
        Send(popup.button.gameObject, ExecuteEvents.pointerClickHandler);
        Assert.True(toggle.IsOn);
        EngineHost.Run(40);
        Assert.Equal(180f, Mathf.Abs(Mathf.DeltaAngle(0, popup.target.transform.localEulerAngles.z)), 1);

        parent.IsOn = false;
        Assert.False(toggle.IsOn);
    }

    [Fact]
    public void APanelShowsWhenTheCameraSettlesOnItsTargetAndHidesWhenItLeaves()
    {
        CanvasGroup panel = null;
        CameraComponent camera = null;
        GameStart.Compose(StartTests.DataFolder(), _ =>
        {
            panel = Entity("FridgePanel", typeof(InteractivePanel), typeof(StageToggle), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            panel.alpha = 0;
            panel.GetComponent<InteractivePanel>().operations.Add(new InteractiveOperation { Name = CameraTargetTag.Fridge, state = CameraState.Idle, isOn = true });
            panel.GetComponent<InteractivePanel>().operations.Add(new InteractiveOperation { Name = CameraTargetTag.Table, state = CameraState.Transitioning, isOn = false });
            Wake<CanvasGroup>(panel.gameObject);
            camera = Camera(CameraTargetTag.Fridge, CameraState.Transitioning);
        });
        EngineHost.Run(3);
        camera.State.Value = CameraState.Idle;
        EngineHost.Run(2);
        Assert.True(panel.GetComponent<StageToggle>().IsOn);
        Assert.Equal(1f, panel.alpha);
        Assert.True(panel.interactable);

        camera.CameraTarget.Value = Target(CameraTargetTag.Table);
        camera.State.Value = CameraState.Transitioning;
        Assert.False(panel.interactable);
        EngineHost.Run(2);
        Assert.False(panel.gameObject.activeSelf);
    }
}

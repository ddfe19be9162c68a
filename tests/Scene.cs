using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

// The helpers the test files share: what a scene holds, the game's events, input and inspector fields.
static class Scene
{
    // An inactive GameObject with its parts (a view shows the object itself).
    public static GameObject Thing(string name, params Type[] parts)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var part in parts) go.AddComponent(part);
        go.GetComponent<ViewComponent>()?.Transforms.Add(go.transform);
        return go;
    }

    // An entity as a scene holds it: a Thing set up, injected as the scene context injects, then woken.
    public static GameObject Entity(string name, Action<GameObject> setUp, params Type[] parts)
    {
        var go = Thing(name, parts);
        setUp?.Invoke(go);
        go.AddComponent<EntityBehaviour>();
        GameStart.Container.InjectGameObject(go);
        go.SetActive(true);
        return go;
    }

    // An entity as a scene holds it: a GameObject with its parts and an EntityBehaviour, asleep until Wake.
    public static GameObject Asleep(string name, Transform parent, params Type[] parts)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        gameObject.transform.SetParent(parent, false);
        foreach (var part in parts) gameObject.AddComponent(part);
        gameObject.AddComponent<EntityBehaviour>();
        return gameObject;
    }

    public static GameObject Asleep(string name, params Type[] parts) => Asleep(name, null, parts);

    public static T Wake<T>(GameObject entity) where T : Component
    {
        GameStart.Container.InjectGameObject(entity);
        entity.SetActive(true);
        return entity.GetComponent<T>();
    }

    // A prefab: an entity kept under an inactive holder, so that it sleeps while its copies wake.
    public static GameObject Prefab(string name, params Type[] parts)
    {
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        var prefab = Asleep(name, holder.transform, parts);
        prefab.SetActive(true);
        return prefab;
    }

    public static IEventSystem Events => GameStart.Container.Resolve<IEventSystem>();

    public static void Publish<T>(T e) => Events.Publish(e);

    public static List<T> Published<T>()
    {
        var list = new List<T>();
        Events.OnEvent<T>().Subscribe(list.Add);
        return list;
    }

    public static void Send<T>(GameObject target, ExecuteEvents.EventFunction<T> handler, PointerEventData data = null) where T : IEventSystemHandler
        => ExecuteEvents.Execute(target, data ?? new PointerEventData(null), handler);

    public static void Click(Component target) => Send(target.gameObject, ExecuteEvents.pointerClickHandler);

    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // An inspector field the scene file would set, private ones (of a base class too) as well.
    public static void Set(object owner, string name, object value)
    {
        var type = owner.GetType();
        while (type.GetField(name, Fields) == null)
            type = type.BaseType;
        type.GetField(name, Fields).SetValue(owner, value);
    }

    public static T Wire<T>(T part, params (string name, object value)[] fields)
    {
        foreach (var (name, value) in fields)
            Set(part, name, value);
        return part;
    }

    public static MultiSceneSetup Setup(params string[] scenes)
    {
        var setup = ScriptableObject.CreateInstance<MultiSceneSetup>();
        setup.Setups = scenes.Select(scene => new Utilities.SceneSetup { path = scene }).ToArray();
        return setup;
    }
}

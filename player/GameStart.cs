using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlphaECS;
using AlphaECS.Unity;
using AlphaECS.Unity.Factories;
using UnityEngine;
using Zenject;

/// <summary>
/// Does Unity's part of the start, as the game's scenes and contexts would: resets the engine, builds
/// the project container with what AlphaECS and the game bind, makes one GameObject for each system,
/// injects it (which runs its Initialize) and then wakes it, GameDataSystem first. The player and the tests both start here.
/// </summary>
public static class GameStart
{
    // The project's own layers (Unity keeps them in its tag manager settings), after the built-in
    // ones, as LayerUtilities names them.
    static readonly string[] ProjectLayers = { "Sprite", "Decoration", "IgnorePhysics", "Sauce", "WorldUI", "Food", "Food00", "Food01", "FoodBase", "Kitchenware", "InputAnchor", "Static", "Character", "NavMesh" };

    public static DiContainer Container { get; private set; }
    public static Dictionary<Type, SystemBehaviour> Systems { get; } = new Dictionary<Type, SystemBehaviour>();

    /// <param name="scene">Run before the systems are injected and woken, to build what a scene would hold (entities and inspector fields).</param>
    public static void Compose(string persistentDataPath, Action<DiContainer> scene = null)
    {
        EngineHost.Reset();
        EngineHost.PersistentDataPath = persistentDataPath;
        for (int i = 0; i < ProjectLayers.Length; i++)
            EngineHost.SetLayerName(8 + i, ProjectLayers[i]);
        Systems.Clear();

        var context = ProjectContext.Instance;
        Container = context.Container;
        Container.Bind<IEventSystem>().To<EventSystem>().AsSingle();
        Container.Bind<IPoolManager>().To<PoolManager>().AsSingle();
        Container.Bind<GroupFactory>().AsSingle();
        Container.Bind<PrefabFactory>().AsSingle();
        var gameTypes = Assembly.Load("Game").GetTypes()
            .Where(type => !type.IsAbstract && !type.IsGenericTypeDefinition)
            .OrderBy(type => type.Name).ToList();
        // The game's installers (GroupsInstaller), as the project context runs them.
        var install = typeof(ProjectContext).GetMethod(nameof(ProjectContext.Install));
        foreach (var type in gameTypes.Where(typeof(MonoInstaller).IsAssignableFrom))
            install.MakeGenericMethod(type).Invoke(context, null);

        var systemTypes = gameTypes.Where(typeof(SystemBehaviour).IsAssignableFrom);
        foreach (var type in systemTypes)
        {
            var gameObject = new GameObject(type.Name);
            gameObject.SetActive(false);
            var system = (SystemBehaviour)gameObject.AddComponent(type);
            Container.Bind(type).FromInstance(system);
            Systems[type] = system;
        }
        // A scene's inspector fields are set before its context injects it.
        scene?.Invoke(Container);
        // With no scene content, a system that reads an unset inspector field throws here; that is
        // logged, as the engine logs a failing message, and the start goes on.
        foreach (var system in Systems.Values)
        {
            try { Container.InjectGameObject(system.gameObject); }
            catch (Exception e) { Debug.LogException(e.InnerException ?? e); }
        }
        // GameDataSystem wakes first, as its scene with the game's data is loaded before the
        // restaurant's: the reset it publishes on waking is over before CoinSystem listens.
        foreach (var system in Systems.Values.OrderBy(system => !(system is GameDataSystem)))
            system.gameObject.SetActive(true);
    }

    public static T SystemOf<T>() where T : SystemBehaviour => (T)Systems[typeof(T)];

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
        Compose(global::System.IO.Path.Combine(global::System.IO.Path.GetTempPath(), "restaurant-game"));
        int run = EngineHost.Run(frames);
        Debug.Log("Stopped after " + run + " frames" + (EngineHost.QuitRequested ? " (Application.Quit)" : ""));
        return 0;
    }
}

/*
 * Persists player progress and inventory entities. Initialize loads level, score, seen awards and
 * two session flags from PlayerPrefs. OnEnable subscribes to each of them so later changes are
 * written straight back. It also handles ResetDataEvent by deleting the inventory folder under the
 * persistent data path. Inventory entities are stored as one JSON file per entity id, written by
 * WriteData and read back by LoadData.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using System.IO;
using System.Linq;
using System.Text;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// PlayerPrefs key names used by both the load and save code below.
/// </summary>
public static class PlayerKeys
{
    public static string Level = "Level";
    public static string Score = "Score";
    public static string Coins = "Score";
    public static string Awards = "Awards";

    public static string HasPlayedIntroAnySession = "HasPlayedIntroAnySession";
    public static string HasEnteredKitchenAnySession = "HasEnteredKitchenAnySession";
}

public class GameDataSystem : SystemBehaviour
{
    [SerializeField]
    private string inventoryPath = string.Empty;

    [Inject] private InventoryEntities InventoryEntities {get; set;}

    /// <summary>
    /// Component types passed to Serialize so they are left out of saved entity JSON.
    /// </summary>
    private Type[] IgnoredTypes = new Type[]{
        typeof(AnimationEvents),
        typeof(InteractableComponent),
        typeof(Image),
        typeof(Button),
        typeof(ViewComponent),
        typeof(ObservableTriggerBase),
        typeof(BoxCollider),
        typeof(ShapeComponent),
    };

    public BoolReactiveProperty HasPlayedIntroAnySession = new BoolReactiveProperty();
    /// <summary>
    /// Not read from or written to PlayerPrefs here, unlike the AnySession flags.
    /// </summary>
    public bool HasPlayedIntroCurrentSession = false;

    public BoolReactiveProperty HasEnteredKitchenAnySession = new BoolReactiveProperty();

    public IntReactiveProperty PlayerLevel;
    public ReactiveCollection<int> AwardsSeen = new ReactiveCollection<int>();
    public IntReactiveProperty Score = new IntReactiveProperty();

    public override void Initialize(
        IEventSystem eventSystem,
        IPoolManager poolManager,
        GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // GetInt returns 0 for a missing key, so a first run starts at level 0 and score 0.
        PlayerLevel.Value = PlayerPrefs.GetInt(PlayerKeys.Level);

        Score.Value = PlayerPrefs.GetInt(PlayerKeys.Score);

        var awards = PlayerPrefs.GetString(PlayerKeys.Awards);

        if (!string.IsNullOrEmpty(awards))
        {
            // Awards are stored as a JSON int array. A missing or empty string, or an empty array,
            // keeps the default empty collection.
            var intConvert = JsonHelper.FromJson<int>(awards);

            if (intConvert != null && intConvert.Length > 0)
            {
                // This replaces the collection object, so the OnEnable subscriptions observe
                // whichever instance AwardsSeen holds when they are made.
                AwardsSeen = intConvert.ToReactiveCollection();                
            }
        }

        // Flags are stored as ints, and any nonzero value reads as true.
        HasPlayedIntroAnySession.Value = (PlayerPrefs.GetInt(PlayerKeys.HasPlayedIntroAnySession) != 0 ? true : false);
        HasEnteredKitchenAnySession.Value = (PlayerPrefs.GetInt(PlayerKeys.HasEnteredKitchenAnySession) != 0 ? true : false);
    }

    public override void OnEnable()
    {
        base.OnEnable();

        HasPlayedIntroAnySession.DistinctUntilChanged().Subscribe(value =>
        {
            var intValue = value ? 1 : 0;
            PlayerPrefs.SetInt(PlayerKeys.HasPlayedIntroAnySession, intValue);
        }).AddTo(Disposer);

        HasEnteredKitchenAnySession.DistinctUntilChanged().Subscribe(value =>
        {
            var intValue = value ? 1 : 0;
            PlayerPrefs.SetInt(PlayerKeys.HasEnteredKitchenAnySession, intValue);
        }).AddTo(Disposer);

        // StartWith writes the current value at once, so the key is saved even before the first
        // change.
        PlayerLevel.DistinctUntilChanged().StartWith(PlayerLevel.Value).Subscribe(value =>
        {
            PlayerPrefs.SetInt(PlayerKeys.Level, value);
        }).AddTo(Disposer);

        Score.DistinctUntilChanged().StartWith(Score.Value).Subscribe(value =>
        {
            PlayerPrefs.SetInt(PlayerKeys.Score, value);
        }).AddTo(Disposer);

        // Only additions and removals rewrite the whole array as JSON. Replacing an element does
        // not trigger a save.
        Observable.Merge(
            AwardsSeen.ObserveAdd().Select(_ => true),
            AwardsSeen.ObserveRemove().Select(_ => true)).Subscribe(value =>
            {
                PlayerPrefs.SetString(PlayerKeys.Awards, JsonHelper.ToJson(AwardsSeen.ToArray()));
            }).AddTo(Disposer);

        EventSystem.OnEvent<ResetDataEvent>().Subscribe(e => 
        {
            if (Directory.Exists(Application.persistentDataPath + "/" + inventoryPath))
            {
                Directory.Delete(Application.persistentDataPath + "/" + inventoryPath, true);
            }
        }).AddTo(Disposer);

        // This is published right after the handler above is subscribed, so the inventory folder
        // is deleted each time this system is enabled.
        EventSystem.Publish(new ResetDataEvent());
    }

    private void LoadData(
        string subPath,
        IEntity entity)
    {
        // The folder is created on demand so the file written below has a directory to go into.
        var basePath = Application.persistentDataPath + "/" + subPath + "/";

        if (!Directory.Exists(basePath))
        {
            Directory.CreateDirectory(basePath);
        }

        var fullPath = basePath + entity.Id + ".json";
        var fileInfo = new System.IO.FileInfo(fullPath);

        // A missing file is treated as a first load: the entity's current state is written out as
        // its saved state rather than deserialized.
        if (!File.Exists(fullPath))
        {
            WriteData(fileInfo, entity);
        }
        else
        {
            var reader = fileInfo.OpenText();
            var json = reader.ReadToEnd();

            entity.Deserialize(json);
        }
    }

    private void SaveInventories()
    {
        var basePath = Application.persistentDataPath + "/" + inventoryPath + "/";

        // Existing files are deleted first, so entities no longer in the collection leave no old
        // JSON behind. Each current entity is then written as its id plus .json.
        if (Directory.Exists(basePath))
        {
            foreach (var file in Directory.GetFiles(basePath)) 
            {
                FileInfo fi = new FileInfo(file);
                fi.Delete();
            }
        }
        else
        {
            Directory.CreateDirectory(basePath);
        }

        for (var i = 0; i < InventoryEntities.Entities.Count; i++)
        {
            var entity = InventoryEntities.Entities[i] as Entity;
            var fullPath = basePath + entity.Id + ".json";
            var fileInfo = new System.IO.FileInfo(fullPath);

            WriteData(fileInfo, entity);
        }
    }

    private void WriteData(FileInfo fileInfo, IEntity entity)
    {
        var writer = fileInfo.CreateText();
        // IgnoredTypes keeps the listed component types out of the JSON, and each file holds a
        // single line.
        var json = entity.Serialize(null, IgnoredTypes);

        writer.WriteLine(json);
        writer.Flush();
        writer.Close();
        writer.Dispose();
    }
}

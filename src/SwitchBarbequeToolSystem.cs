/*
 * Swaps the barbecue tool shown on a stove, using a pool of hidden tool instances keyed by prefab.
 * When a recipe starts, tool entities that are untagged or tagged with that recipe get one hidden
 * instance per new prefab. After a camera entity, a stove entity and the move-panel toggle have
 * all arrived, a tool toggle turning on returns the shown tool to its pool, takes a fresh
 * instance, sets the heat type and publishes change events. When the camera becomes idle on a
 * cleaning target, all pooled and shown tools are destroyed.
 */
using AlphaECS;
using AlphaECS.Unity;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class SwitchBarbequeToolSystem : SystemBehaviour
{
   #region MonoBehaviour Fields
   [Inject]
   StreamSystem StreamSystem { get; set; }

   [Inject]
   public CameraEntities CameraEntities { get; set; }

   [Inject]
   public StageToggleEntities StageToggleEntities { get; set; }

   [Inject]
   public StageNavigationEntities StageNavigationEntities { get; set; }
   #endregion

   #region Inner Fields
   /// <summary>
   /// The active instance; it is kept out of the pool while shown and put back when another toggle
   /// turns on.
   /// </summary>
   GameObject BarbequeTool;
   /// <summary>
   /// Key of the list the shown tool came from, so it can be returned to that same list.
   /// </summary>
   GameObject BarbequePrefab;

   IGroup BarbecueToolEntities;
   IGroup BarbecueStoveEntities;

   /// <summary>
   /// Maps each tool prefab to its hidden, reusable instances.
   /// </summary>
   Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
   /// <summary>
   /// Holds only the warm-up subscriptions for the current recipe, so a new recipe or a cleaning
   /// can drop them without disposing everything in Disposer.
   /// </summary>
   CompositeDisposable ToolDisposer = new CompositeDisposable();
   /// <summary>
   /// Instances created for a prefab the first time a tool entity with that prefab appears.
   /// </summary>
   const int WarmUpCount = 1;

   /// <summary>
   /// TryGetValue makes this the pool's own list, so removing entries from it changes Pool
   /// directly.
   /// </summary>
   List<GameObject> SelectedTools = new List<GameObject>();

   /// <summary>
   /// Gathers destroyed entries found during the search; they are removed after the loop because a
   /// list cannot change while foreach walks it.
   /// </summary>
   List<GameObject> RemoveTools = new List<GameObject>();
   #endregion

   #region Initializers
   public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
   {
      base.Initialize(eventSystem, poolManager, groupFactory);

      BarbecueStoveEntities = CreateGroup(typeof(BarbecueComponent), typeof(HeaterComponent), typeof(StageToggle));
      BarbecueToolEntities = CreateGroup(typeof(BarbecueToolComponent), typeof(StageToggle));
   }
   #endregion

   #region Unity Methods
   public override void OnEnable()
   {
      base.OnEnable();

      // Third source of the CombineLatest below, so tool setup waits until this panel toggle is
      // available.
      var isActivated = StageToggleEntities.GetStageToggleAsync("BarbecuePanel/Container", true);

      //Clear ToolPool
      StreamSystem.CameraStream
         .Subscribe(cc =>
         {
            // Acts only once the camera is idle on a cleaning target.
            if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || cc.State.Value != CameraState.Idle) return;
            ToolDisposer.Clear();

            // Pool is cleared right after the coroutine starts; ToList hands the coroutine a
            // separate list of the pooled lists.
            StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList(), 0));
            Pool.Clear();

            // The shown tool is not in the pool, so it is destroyed here as well.
            if (BarbequeTool != null)
            {
               Destroy(BarbequeTool);
               BarbequeTool = null;
            }
         })
         .AddTo(Disposer);

      StreamSystem.RecipeStartedAndFaded
         .Where(e => e != null)
         .Subscribe(e =>
         {
            var recipeTag = e.GetComponent<RecipeTagComponent>();

            // Ends the previous recipe's warm-up so its recipe filter stops applying.
            ToolDisposer.Clear();
            BarbecueToolEntities.OnAdd()
               .Where(entity => !entity.HasComponent<RecipeTagComponent>() || (entity.HasComponent<RecipeTagComponent>() && entity.GetComponent<RecipeTagComponent>().RecipeName == recipeTag.RecipeName))
               .Select(entity => entity.GetComponent<BarbecueToolComponent>())
               .Where(bt => bt.ToolPrefab != null)
               .Subscribe(bt =>
               {
                  // The first time a prefab appears, WarmUpCount hidden instances are created
                  // under this transform. Later appearances only hide the existing instances and
                  // skip destroyed ones.
                  if (!Pool.ContainsKey(bt.ToolPrefab))
                  {
                     var list = !Pool.ContainsKey(bt.ToolPrefab) ? new List<GameObject>() : Pool[bt.ToolPrefab];
                     for (var i = 0; i < WarmUpCount; i++)
                     {
                        var tool = PrefabFactory.Instantiate(bt.ToolPrefab, transform, true);
                        tool.SetActive(false);
                        list.Add(tool);
                     }
                     Pool.Add(bt.ToolPrefab, list);
                  }
                  else
                  {
                     foreach (var target in Pool[bt.ToolPrefab])
                     {
                        if (target == null) continue;

                        target.SetActive(false);
                     }
                  }
               })
               .AddTo(Disposer).AddTo(ToolDisposer);
         })
         .AddTo(Disposer);

      // CombineLatest calls the selector again whenever any source emits once all three have
      // emitted, so a new camera or stove entity sets up the subscriptions below again.
      CameraEntities.OnAdd()
         .CombineLatest(BarbecueStoveEntities.OnAdd(), isActivated, (nestedCameraEntity, stoveEntity, barbecueMovePanel) =>
         {
            var barbecueComponent = stoveEntity.GetComponent<BarbecueComponent>();
            var heaterComponent = stoveEntity.GetComponent<HeaterComponent>();
            var cameraComponent = nestedCameraEntity.GetComponent<CameraComponent>();
            // Captured once per combination so the Skewer boost does not compound: a depth of 0.2
            // becomes 0.6 for Skewer and goes back to 0.2 for any other tool.
            var startingDepth = heaterComponent.HeatDepth;

            var cameraIdle = cameraComponent.State.DistinctUntilChanged().Where(state => state == CameraState.Idle);

            barbecueComponent.CurrentToolType
               .DistinctUntilChanged()
               .Subscribe(currentToolType =>
               {
                  if (currentToolType == BarbecueToolType.Skewer)
                  {
                     heaterComponent.HeatDepth = startingDepth * 3f;
                  }
                  else
                  {
                     heaterComponent.HeatDepth = startingDepth;
                  }
               })
               .AddTo(Disposer);

            BarbecueToolEntities.OnAdd()
               .Subscribe(entity =>
               {
                  var toolComponent = entity.GetComponent<BarbecueToolComponent>();
                  var toggle = entity.GetComponent<StageToggle>();

                  // Emits only when this toggle changes to on, not on repeats or when it turns
                  // off.
                  var isOn = toggle.isOn.DistinctUntilChanged().Where(b => b).Select(_ => true);

                  // Merges the toggle turning on (true) with the tool being disabled during Step2
                  // (false).
                  var meats = Observable.Merge(
                     isOn,

                     toolComponent.OnDisableAsObservable().Where(_ => StageNavigationEntities.CurrentStepStage.Value.Step == Step.Step2).Select(_ => false)
                  );

                  // Clicking a tool whose toggle is off turns it on, which feeds isOn.
                  toolComponent.OnPointerUpAsObservable()
                     .Where(_ => !toggle.IsOn)
                     .Subscribe(_ =>
                     {
                        toggle.IsOn = true;
                     })
                     .AddTo(Disposer).AddTo(toolComponent.Disposer).AddTo(barbecueComponent.Disposer);

                  // This is subscribed before the isOn handler below, so the previous tool goes
                  // back to its pool before the next one is taken.
                  meats
                     .Subscribe(b =>
                     {
                        if (BarbequeTool != null)
                        {
                           BarbequeTool.SetActive(false);
                           //바비큐 도구 Pool에 재사용 대상 추가
                           Pool[BarbequePrefab].Add(BarbequeTool);
                           BarbequeTool = null;
                           // Publishes null so listeners see that no tool is shown.
                           barbecueComponent.CurrentTool.Value = BarbequeTool;
                        }

                        // A false from a Step2 disable turns the toggle off; a true leaves it on.
                        if (toggle.IsOn)
                        {
                           toggle.IsOn = b;
                        }
                     })
                     .AddTo(Disposer).AddTo(barbecueComponent.Disposer).AddTo(heaterComponent.Disposer);

                  isOn.Where(_ => toolComponent.ToolPrefab != null)
                     .Subscribe(_ =>
                     {
                        BarbequePrefab = toolComponent.ToolPrefab;
                        if (Pool.TryGetValue(BarbequePrefab, out SelectedTools))
                        {
                           foreach (var tool in SelectedTools)
                           {
                              if (tool != null)
                              {
                                 BarbequeTool = tool;
                                 break;
                              }

                              // Only destroyed entries reach this line, because the loop stops at
                              // the first live instance.
                              RemoveTools.Add(tool);
                           }

                           foreach (var tool in RemoveTools)
                           {
                              SelectedTools.Remove(tool);
                           }

                           RemoveTools.Clear();

                           // If every instance is in use or destroyed, nothing is changed and no
                           // event is published.
                           if (BarbequeTool != null)
                           {
                              barbecueComponent.CurrentTool.Value = BarbequeTool;
                              // Grill sets grill heat; every other tool type sets fry, and slot 0
                              // of SupportedHeatTypes follows the same choice.
                              if (toolComponent.ToolType == BarbecueToolType.Grill)
                              {
                                 heaterComponent.HeatType.Value = HeatType.Grill;
                                 heaterComponent.SupportedHeatTypes[0] = HeatType.Grill;
                              }
                              else
                              {
                                 heaterComponent.HeatType.Value = HeatType.Fry;
                                 heaterComponent.SupportedHeatTypes[0] = HeatType.Fry;
                              }
                              BarbequeTool.SetActive(true);
                              // Removing the shown instance from the pool list keeps it from being
                              // picked again until it is returned.
                              SelectedTools.Remove(BarbequeTool);
                              Pool[BarbequePrefab] = SelectedTools;

                              EventSystem.Publish(new BBQToolChanged(BarbequeTool.transform));
                              // This assignment also triggers the HeatDepth subscription above.
                              barbecueComponent.CurrentToolType.Value = toolComponent.ToolType;
                              EventSystem.Publish(new BBQToolChangedEvent(barbecueComponent.CurrentToolType.Value));


                           }
                        }

                     })
                     .AddTo(Disposer).AddTo(toolComponent.Disposer).AddTo(heaterComponent.Disposer);

                  cameraIdle
                     .Subscribe(state =>
                     {
                        // Idling away from the barbecue closes it. Idling at the barbecue with no
                        // tool or zero heat intensity turns the move panel on.
                        if (cameraComponent.CameraTarget.Value.Type != CameraTargetTag.Barbecue)
                        {
                           barbecueComponent.IsOpen.Value = false;
                        }
                        else if (barbecueComponent.CurrentTool.Value == null || heaterComponent.HeatIntensity.Value == 0f)
                        {
                           barbecueMovePanel.IsOn = true;
                        }
                  })
                     .AddTo(Disposer).AddTo(barbecueComponent.Disposer).AddTo(cameraComponent.Disposer);
               })
               .AddTo(Disposer).AddTo(barbecueComponent.Disposer).AddTo(cameraComponent.Disposer);

            // The result is discarded; the empty Subscribe only keeps the combined stream running
            // until Disposer is disposed.
            return true;
         })
         .Subscribe()
         .AddTo(Disposer);
   }
   #endregion
}

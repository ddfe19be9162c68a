/*
 * Splits a dish into several parts whenever an entity's stage toggle turns on, then shares the
 * dish's remaining ingredients out among those parts. Entities holding both a DivideDishComponent
 * and a StageToggle are gathered in a group, and each one added gets a subscription to its toggle.
 * When the toggle turns on, the dish from DishEntities has its ingredient list pruned and new part
 * objects are made at the component's Center. Ingredients then go one per part, all to one part,
 * or by angular sector, after which each part in the list is marked ready and either kept, with a
 * color when one can be derived, or destroyed. One frame later the toggle is switched back off.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class DivideDishSystem : SystemBehaviour
{
    /// <summary>
    /// Set in Initialize; OnEnable subscribes to it, so it must be set by then.
    /// </summary>
    private IGroup DivideDishEntities;

    [Inject]
    public DishEntities DishEntities { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        this.DivideDishEntities = base.CreateGroup(typeof(DivideDishComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Every entity added to the group gets its own toggle subscription, disposed with this
        // system or with the entity's DivideDishComponent.
        this.DivideDishEntities.OnAdd().Subscribe(entity =>
        {
            var divideDish = entity.GetComponent<DivideDishComponent>();
            var toggle = entity.GetComponent<StageToggle>();

            // DistinctUntilChanged passes only changes, so a repeated true does nothing until the
            // reset below has set the toggle false again.
            toggle.isOn.DistinctUntilChanged()
                .Subscribe(isOn =>
                {
                    if (isOn)
                    {
                        var dish = this.DishEntities.GetDishAsync();
                        // Null and inactive ingredients are dropped and the filtered list replaces
                        // the dish's own, so later indexes into Ingredients refer only to live,
                        // active ones.
                        dish.Ingredients = dish.Ingredients.Where(x => x != null && x.gameObject.activeSelf).ToList();

                        if (dish.Ingredients.Count > 0)
                        {
                            // Parts already in the list are kept; firstPart marks where this
                            // split's new parts begin.
                            var firstPart = dish.DishParts.Count;
                            for (int i = 0; i < divideDish.Count; i++)
                            {
                                // Each new part is made under Container and moved to Center; the
                                // loop makes Count attempts.
                                var go = this.PrefabFactory.Instantiate(dish.DishPartPrefab, divideDish.Container, true);
                                go.transform.position = divideDish.Center.position;
                                var dishPart = go.GetComponent<DishPartComponent>();
                                // A prefab without DishPartComponent is skipped, leaving fewer new
                                // parts than Count.
                                if (dishPart == null)
                                {
                                    continue;
                                }
                                dishPart.ParentDish = dish;

                                dish.DishParts.Add(dishPart);
                            }

                            // With at least one new part per ingredient, each ingredient gets its
                            // own part moved to its position; for example Count 3 with 3
                            // ingredients fills parts firstPart to firstPart+2, and with 2
                            // ingredients the third part stays empty.
                            if (dish.DishParts.Count - firstPart >= dish.Ingredients.Count)
                            {
                                for (int i = 0; i < dish.Ingredients.Count; i++)
                                {
                                    var ingredient = dish.Ingredients[i];
                                    // Parts made by this split start at firstPart, after any
                                    // parts left in the list by an earlier split.
                                    dish.DishParts[firstPart + i].transform.position = ingredient.position;
                                    dish.DishParts[firstPart + i].Pieces.Add(ingredient);
                                    ingredient.SetParent(dish.DishParts[firstPart + i].transform);
                                }
                            }
                            else
                            {
                                // Sector width in degrees over the new parts: 4 parts made gives
                                // 90, while 3 made out of a Count of 4 gives 120.
                                var angle = 360f / Mathf.Min(dish.DishParts.Count - firstPart, divideDish.Count);
                                // With one part requested, every ingredient goes to that single
                                // part and keeps its world position.
                                if (divideDish.Count == 1)
                                {
                                    for (int i = 0; i < dish.Ingredients.Count; i++)
                                    {
                                        var ingredient = dish.Ingredients[i];
                                        dish.DishParts[firstPart].Pieces.Add(ingredient);
                                        ingredient.SetParent(dish.DishParts[firstPart].transform, true);
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < dish.Ingredients.Count; i++)
                                    {
                                        var ingredient = dish.Ingredients[i];
                                        // The offset from Center is flattened onto the plane
                                        // normal to Center.up, and its forward component then
                                        // picks the half circle.
                                        var vector = Vector3.ProjectOnPlane(ingredient.position - divideDish.Center.position, divideDish.Center.up);
                                        var distance = Vector3.Dot(vector, divideDish.Center.forward);
                                        var targetAngle = Vector3.Angle(divideDish.Center.right, vector);
                                        // Vector3.Angle returns only 0 to 180, so offsets behind
                                        // Center.forward are mirrored; an offset straight along
                                        // -forward reads 90 and becomes 270.
                                        if (distance < 0)
                                        {
                                            targetAngle = 360 - targetAngle;
                                        }

                                        // Each sector spans angle degrees from Center.right, so
                                        // with 4 parts (angle 90) an ingredient at 135 degrees
                                        // gets index 1, counted from firstPart. A skipped part
                                        // prefab leaves fewer parts, and any index at or past
                                        // their count drops the ingredient unassigned.
                                        int index = firstPart + (int) (targetAngle / angle);
                                        if (index < dish.DishParts.Count)
                                        {
                                            dish.DishParts[index].Pieces.Add(ingredient);
                                            ingredient.SetParent(dish.DishParts[index].transform, true);
                                        }
                                    }
                                }
                            }

                            // This pass covers every part in the list, including parts left from
                            // earlier splits, not only the new ones.
                            for (int i = 0; i < dish.DishParts.Count; i++)
                            {
                                dish.DishParts[i].IsReady.Value = true;
                                // A part is kept only if some piece has a Collider in its
                                // children; otherwise its GameObject is destroyed below.
                                if (dish.DishParts[i].Pieces.Any(x => x != null && x.GetComponentInChildren<Collider>() != null))
                                {
                                    // When a kept part is disabled, entries that compare equal to
                                    // null, as destroyed Unity objects do, are pruned from the
                                    // dish's part list; the subscription ends with whichever of
                                    // the three owners is disposed first.
                                    dish.DishParts[i].OnDisableAsObservable()
                                        .Subscribe(_ =>
                                        {
                                            var nulls = dish.DishParts.Where(dp => dp == null).ToArray();
                                            dish.DishParts.RemoveAllFrom(nulls);
                                        })
                                        .AddTo(this.Disposer)
                                        .AddTo(dish.Disposer)
                                        .AddTo(dish.DishParts[i].Disposer);
                                    // Color rule: the ColorComponent blender colors plus one
                                    // average of the particle start colors, unless any
                                    // SauceMushComponent exists, in which case the average of the
                                    // mush colors alone is used.
                                    var colors = dish.DishParts[i].GetComponentsInChildren<ColorComponent>();
                                    var mushes = dish.DishParts[i].GetComponentsInChildren<SauceMushComponent>();
                                    var particleSystems = dish.DishParts[i].GetComponentsInChildren<ParticleSystem>();
                                    var psColors = particleSystems.Select(c => c.main.startColor.color).ToArray();
                                    var colorList = colors.Select(c => c.BlenderColor.Value).ToList();
                                    if (psColors.Length > 0)
                                    {
                                        colorList.Add(new Color(psColors.Average(c => c.r), psColors.Average(c => c.g),
                                            psColors.Average(c => c.b)));
                                    }

                                    var mushColors = mushes.Select(s => s.Color.Value).ToArray();
                                    if (mushColors.Length > 0)
                                    {
                                        colorList.Clear();
                                        colorList.Add(new Color(mushColors.Average(c => c.r), mushColors.Average(c => c.g),
                                            mushColors.Average(c => c.b)));
                                    }

                                    // The final color averages red, green and blue over the list
                                    // with alpha 1; for example red, blue and an averaged green
                                    // give about (0.33, 0.33, 0.33), and an empty list leaves the
                                    // part's color unchanged.
                                    if(colorList.Count() > 0)
                                    dish.DishParts[i].Color = new Color(colorList.Average(c => c.r), colorList.Average(c => c.g),
                                        colorList.Average(c => c.b));
                                }
                                else
                                {
                                    UnityEngine.Object.Destroy(dish.DishParts[i].gameObject);
                                }
                            }
                        }
                    }

                    // Runs for every toggle value, including false; one frame later the toggle is
                    // switched off, so the next switch-on arrives as a fresh change.
                    Observable.TimerFrame(1)
                        .Subscribe(_ => { toggle.IsOn = false; })
                        .AddTo(this.Disposer)
                        .AddTo(divideDish.Disposer)
                        .AddTo(toggle.Disposer);
                })
                .AddTo(this.Disposer)
                .AddTo(divideDish.Disposer);
        }).AddTo(this.Disposer);
    }
}

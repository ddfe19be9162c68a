/*
 * Pools pasta package objects and lets a dragged selector pour from them. Each package prefab maps
 * to a list of inactive holders: a root with an Axis child that parents the package instance. A
 * recipe start destroys what was built before, then builds a holder for each new selector prefab
 * whose recipe tag matches or is absent. When a drag begins, a pooled holder is taken out, placed
 * at the touch point and handed to the drag. Each frame a downward raycast tilts it open over the
 * spawn area and back elsewhere, and a release returns it after the drag duration.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

     public class PourPastaPackageSystem : SystemBehaviour {
  		/// <summary>
  		/// Keyed by package prefab; a holder is in its list only while it is not being dragged.
  		/// </summary>
  		private Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
 		/// <summary>
 		/// Holds only the pool-filling subscription, so a recipe start can drop it without touching
 		/// the drag handlers.
 		/// </summary>
 		private CompositeDisposable PackageDisposer = new CompositeDisposable();
 		private IGroup PastaSelectorEntities;
 		/// <summary>
 		/// TryGetValue overwrites this with the pool's own list, so removals below change the
 		/// pooled list itself.
 		/// </summary>
 		private List<GameObject> SelectedPastaPackages = new List<GameObject>();
 		/// <summary>
 		/// Scratch list of destroyed holders met while picking; emptied after each pick.
 		/// </summary>
 		private List<GameObject> RemovePastaPackages = new List<GameObject>();
		private const int WarmUpCount = 1;
		private const string Axis = "Axis";
 
		[Inject] private StreamSystem StreamSystem { get; set; }
 
 		public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
 			base.Initialize(eventSystem, poolManager, groupFactory);    
			PastaSelectorEntities = CreateGroup(typeof(PastaSelectorComponent), typeof(DragComponent));
 		}
 
 		public override void OnEnable() { 
 			base.OnEnable();
 
        StreamSystem.RecipeStartedAndFaded.Where(e => e != null).Subscribe(e => {
			var recipeTag = e.GetComponent<RecipeTagComponent>();
			var toDestroys = new List<GameObject>();

			for (int i = 0; i < transform.childCount; i++) {
				toDestroys.Add(transform.GetChild(i).gameObject);	
			}

			StartCoroutine(DestroyUtilities.Destroy(toDestroys, 0));
			// Disposes the previous recipe's pool-filling subscription before a new one is made
			// below.
			PackageDisposer.Clear();
			
			StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList(), 0));
			Pool.Clear();
			
			// Untagged selectors are pooled for any recipe; tagged ones only for the recipe that
			// started.
			PastaSelectorEntities.OnAdd()
			.Where(entity => !entity.HasComponent<RecipeTagComponent>() || (entity.HasComponent<RecipeTagComponent>() && entity.GetComponent<RecipeTagComponent>().RecipeName == recipeTag.RecipeName))
                .Select(entity => entity.GetComponent<PastaSelectorComponent>())
                .Where(ps => ps.PastaPackage != null)
                .Subscribe(ps => {
					if (!Pool.ContainsKey(ps.PastaPackage)) {
						var pool = Pool.ContainsKey(ps.PastaPackage) ? Pool[ps.PastaPackage] : new List<GameObject>();

						// WarmUpCount is 1, so each prefab gets one holder: root named after the
						// prefab, Axis child, package under the Axis.
						for (int i = 0; i < WarmUpCount; i++) {
							ps.Target = new GameObject(ps.PastaPackage.name);
							ps.Target.transform.SetParent(transform);
							ps.Axis = new GameObject(Axis).transform;
							ps.Axis.SetParent(ps.Target.transform);

							var pastaPackage = PrefabFactory.Instantiate (ps.PastaPackage, null, true);	
							ps.CurrentPackage.Value = pastaPackage.GetComponent<PastaPackageComponent>();
							ps.CurrentPackage.Value.transform.SetParent(ps.Axis);

							if (ps.CurrentPackage.Value == null) {
								UnityEngine.Object.Destroy(ps.Target);
							} else {
								ps.Target.SetActive(false); 

								pool.Add(ps.Target);
								
								// Destroying the Axis, as happens when the holders under this
								// transform are torn down on the next recipe start, stops any
								// tween still rotating it.
								ps.Axis.OnDestroyAsObservable().Subscribe(_ => {
									if (ps.PourTweener != null) {
										ps.PourTweener.Kill();
										ps.PourTweener = null;
									}

									if (ps.ReplyTweener != null) {
										ps.ReplyTweener.Kill();
										ps.ReplyTweener = null;
									}
								}).AddTo(Disposer);
							}
						}
						Pool.Add(ps.PastaPackage, pool);
					} else {
						// A prefab seen before only has its pooled holders hidden again; no holder
						// is built.
						foreach(var package in Pool[ps.PastaPackage]) {
							if (package != null) {
								package.SetActive(false);
							}
						}
					}
                }).AddTo(Disposer).AddTo(PackageDisposer);
			
			// For RecipeType.None the pool built above is cleared again at once; a named recipe
			// keeps it.
			if (recipeTag.RecipeName == RecipeType.None) {
				StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList(), 0));
				Pool.Clear();
			}
        }).AddTo(Disposer);

        PastaSelectorEntities.OnAdd().Subscribe(entity => {
            var pastaSelector = entity.GetComponent<PastaSelectorComponent>();
			var drag = entity.GetComponent<DragComponent>();

			drag.DestroyTargetAfterReleaseFalse = false;
			drag.RenderTouchObjectWhileDragging = false;

            // A drag target turning null while a holder is still assigned marks a release.
            drag.Target
            .DistinctUntilChanged()
			.Where(t => t == null && pastaSelector.Target != null)
			.Subscribe(_ => {
				var go = pastaSelector.Target;
				// Captured now and restored on return, undoing scaling applied after this point.
				var originScale = go.transform.localScale; 
				Observable.Timer(TimeSpan.FromSeconds(drag.Duration)).Subscribe(__ => {
					go.transform.localScale = originScale;
					go.SetActive(false);
					
					Pool[pastaSelector.PastaPackage].Add(go);
				}).AddTo(Disposer).AddTo(drag.Disposer).AddTo(pastaSelector.Disposer);

				// Cleared at once so the next drag picks a holder afresh, while the timer keeps
				// its own reference in go.
				pastaSelector.Target = null;
			}).AddTo(Disposer).AddTo(drag.Disposer);

            drag.Dragging
            .DistinctUntilChanged()
            .Where(b => b)
			.Where(_ => pastaSelector.PastaPackage != null)
			.Subscribe(_ => {
				// Picks the first live holder; Unity's null check treats destroyed objects as
				// null, and those met before the pick are dropped from the list.
				if (Pool.TryGetValue(pastaSelector.PastaPackage, out SelectedPastaPackages)) {
					foreach (var package in SelectedPastaPackages) {
						if (package != null) {
							pastaSelector.Target = package;
							break;
						} else {
							RemovePastaPackages.Add(package);
						}
					}

					foreach (var removePastaPackage in RemovePastaPackages) {
						SelectedPastaPackages.Remove(removePastaPackage);
					}
					RemovePastaPackages.Clear();

					if (pastaSelector.Target != null) {
						// Axis and package are read again from the holder, child 0 and its child
						// 0, since the holder taken may not be the one last set on this selector.
						pastaSelector.Axis = pastaSelector.Target.transform.GetChild(0);
						pastaSelector.CurrentPackage.Value = pastaSelector.Axis.GetChild(0).GetComponent<PastaPackageComponent>(); 

						// The root goes to the drag position while the Axis and package snap to
						// the touch object, so the tilt pivots at the touch point.
						pastaSelector.Target.transform.position = drag.Position;
						pastaSelector.Axis.position = drag.TouchObject.transform.position;
						pastaSelector.Axis.rotation = Quaternion.identity;
						pastaSelector.CurrentPackage.Value.transform.position = drag.TouchObject.transform.position;
						pastaSelector.CurrentPackage.Value.transform.rotation = drag.TouchObject.transform.rotation;
						drag.Target.Value = pastaSelector.Target;
						pastaSelector.Target.SetActive(true);

						// Left out of the pool while in use; the release handler adds it back.
						SelectedPastaPackages.Remove(pastaSelector.Target);
						Pool[pastaSelector.PastaPackage] = SelectedPastaPackages;

						// Runs every frame until the selector is null or it has no current
						// package.
						Observable.EveryUpdate().TakeWhile(__ => pastaSelector != null && pastaSelector.CurrentPackage.Value != null).Subscribe(__ => {
							var position = pastaSelector.CurrentPackage.Value.transform.position;
							var ray = new Ray(position, Vector3.down);
							// A hit within 10 units below the package on the spawn layer tilts it
							// to pour; a miss turns it upright.
							if (Physics.Raycast (ray, 10.0f, LayerMaskUtilities.SpawnPastaMask)) {
									if (pastaSelector.ReplyTweener != null) {
										pastaSelector.ReplyTweener.Kill();
									pastaSelector.ReplyTweener = null;
								}

								// A running pour tween is not restarted each frame, and IsOpened
								// becomes true only when the tilt completes.
								if (pastaSelector.PourTweener == null || !pastaSelector.PourTweener.IsPlaying()) {
									if (pastaSelector.Axis.eulerAngles != new Vector3(0, 180, 180)) {
										pastaSelector.PourTweener = pastaSelector.Axis.DORotate(new Vector3(0, 0, 180), 0.4f)
											.SetEase(Ease.InQuad)
											.OnComplete(() => {
												pastaSelector.CurrentPackage.Value.IsOpened.Value = true;
											});
									}
								}
							} else {
								if (pastaSelector.PourTweener != null) {
									pastaSelector.PourTweener.Kill();
									pastaSelector.PourTweener = null;
								}

                                // The return tween likewise starts once and closes the package
                                // when it completes.
                                if (pastaSelector.ReplyTweener == null || !pastaSelector.ReplyTweener.IsPlaying()) {
                                    pastaSelector.ReplyTweener = pastaSelector.Axis.DORotateQuaternion(Quaternion.identity, 0.4f)
                                        .SetEase(Ease.InQuad)
                                        .OnComplete(() => {
                                            pastaSelector.CurrentPackage.Value.IsOpened.Value = false;
                                        });
                                }
                            }
						}).AddTo(Disposer).AddTo(pastaSelector.Disposer);
					}
				}
			}).AddTo(Disposer).AddTo(pastaSelector.Disposer);

            drag.Dragging
			.DistinctUntilChanged()
			.Where(b => !b)
			.TakeWhile(_ => pastaSelector.CurrentPackage.Value != null)
			.Subscribe(_ => {
				// Both tweens stop where they are, leaving the package at the angle it reached.
				if (pastaSelector.PourTweener != null) {
					pastaSelector.PourTweener.Kill();
					pastaSelector.PourTweener = null;
				}

				if (pastaSelector.ReplyTweener != null) {
					pastaSelector.ReplyTweener.Kill();
					pastaSelector.ReplyTweener = null;
				}
			}).AddTo(Disposer).AddTo(pastaSelector.Disposer).AddTo(drag.Disposer);
        }).AddTo(Disposer);
 		}
    }

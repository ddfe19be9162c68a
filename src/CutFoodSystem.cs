/*
 * Decides whether a drag line cuts a food object, runs the cut through TurboSlicer and then
 * rebuilds the hierarchy and entity bookkeeping around the resulting pieces. When a sliceable
 * entity is added, OnEnable subscribes to SliceData events; each event is tested with IsHit, and
 * on release OnPreSlice detaches child objects and hands off to AsyncSliceByLine. AsyncSliceByLine
 * slices the detached child meshes first, and OnPostSlicedSubMesh slices the parent after the last
 * child. The parent's Sliced event runs OnPostSliced, which reattaches everything to the nearest
 * pieces and publishes completion. ReadyToCutFoodList blocks a second cut of an object that is
 * still being cut, SliceDatas keeps each cut's data until it completes, and VertexsTable caches
 * world-space vertices per mesh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlphaECS;
using AlphaECS.Unity;
using NobleMuffins.TurboSlicer;
using NobleMuffins.TurboSlicer.Guts;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

public class CutFoodSystem : SystemBehaviour
{
    /// <summary>
    /// Filled by Zenject; the sliced parts created in OnPostSliced and OnPostSlicedSubMesh are
    /// injected through it.
    /// </summary>
    [Inject]
    public DiContainer Container { get; set; }

    /// <summary>
    /// Compared against the distance between SliceData.Start and SliceData.End; shorter drags are
    /// dropped before any hit test, so they publish neither enter nor exit events.
    /// </summary>
    [Tooltip("The minimum effective distance of the drag line")]
    [Range(0f, 0.1f), FormerlySerializedAs("minLength")]
    public float MinLength = 0.01f;

    [FormerlySerializedAs("correction")]
    public AnimationCurve Correction = new AnimationCurve(new Keyframe(1f, 1f), new Keyframe(24f, 1.5f));

    /// <summary>
    /// True while the current knife is Slicer or Grater; OnPostSliced reads it to decide whether to
    /// pick a single falling piece.
    /// </summary>
    private bool IsFixedSlicer = false;
    private IGroup SliceEntities;
    private IGroup IngredientEntities;
    /// <summary>
    /// These fields, together with the dot products below, hold the intermediate values of the most
    /// recent PointinTriangle call.
    /// </summary>
    private Vector3 v0, v1, v2;
    private float dot00, dot01, dot02, dot11, dot12, inverDeno, u, v;
    /// <summary>
    /// Buckets for IsHit that hold mesh vertices projected onto the slice plane, sorted by the sign
    /// of their distance; each call clears them first.
    /// </summary>
    private List<Vector3> OntheSidePoints = new List<Vector3>();
    private List<Vector3> PositiveSidePoints = new List<Vector3>();
    private List<Vector3> NegativeSidePoints = new List<Vector3>();
    /// <summary>
    /// Scratch state for IsHit; each call overwrites it, so nothing here outlives a single test.
    /// </summary>
    private Mesh hitMesh;
    private MeshFilter hitMeshFilter;
    private SkinnedMeshRenderer hitMeshRenderer;
    private float hitDistance;
    private bool isHitPositiveSide;
    private bool isHit;
    /// <summary>
    /// Objects whose cut is in progress; a sliceable already listed falls into the cannot-slice
    /// branch. OnPostSliced removes entries once they are destroyed, or once a cut returns the
    /// object itself as the only part.
    /// </summary>
    private List<GameObject> ReadyToCutFoodList = new List<GameObject>();
    /// <summary>
    /// Staging list so entries can be removed from ReadyToCutFoodList after the foreach, because
    /// removing during enumeration would throw.
    /// </summary>
    private List<GameObject> AlreadyCuttedFoodList = new List<GameObject>();
    /// <summary>
    /// Latest SliceData per sliceable, written in OnPreSlice and read and removed at the end of
    /// OnPostSliced for the final progress event.
    /// </summary>
    private Dictionary<Sliceable, SliceData> SliceDatas = new Dictionary<Sliceable, SliceData>();
    /// <summary>
    /// World-space vertex positions keyed by mesh; an entry is rebuilt whenever SameAs reports that
    /// the stored transform differs. Objects that share one mesh therefore overwrite each other's
    /// entry.
    /// </summary>
    private Dictionary<Mesh, VertexsData> VertexsTable = new Dictionary<Mesh, VertexsData>();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        // OnEnable subscribes to this group, so Initialize must have run before OnEnable or the
        // group is still null.
        SliceEntities = CreateGroup(typeof(SliceComponent), typeof(ViewComponent), typeof(Sliceable));
        // Searched in OnPostSliced to find which ingredient owns the piece that was just cut.
        IngredientEntities = CreateGroup(typeof(OutsideFoodComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Knife changed, set IsFixedSlicer
        EventSystem.OnEvent<KnifeChangedEvent>().Select(e => e.Type).Subscribe(type =>
        {
            // Switching to no knife drops all cached vertices, so the next hit test recomputes
            // them from the current transforms.
            if (type == KnifeType.None)
            {
                VertexsTable.Clear();
            }

            IsFixedSlicer = type == KnifeType.Slicer || type == KnifeType.Grater;
        }).AddTo(Disposer);

        // Sliceable entity was added
        SliceEntities.OnAdd().Subscribe(entity =>
        {
            // The lists created here are captured by the closures below and shared by this
            // entity's OnPreSlice, AsyncSliceByLine and OnPostSliced runs.
            ViewComponent view = entity.GetComponent<ViewComponent>();
            Transform targetTransform = view.Transforms[0];
            SliceComponent sliceComponent = entity.GetComponent<SliceComponent>();
            Sliceable sliceable = entity.GetComponent<Sliceable>();
            List<GameObject[]> subMeshes = new List<GameObject[]>();
            List<Transform> noMeshChilds = new List<Transform>();
            MeshFilter meshFilter = targetTransform.GetComponent<MeshFilter>();
            SkinnedMeshRenderer skinnedMeshRenderer = targetTransform.GetComponent<SkinnedMeshRenderer>();
            List<IEntity> slicedList = new List<IEntity>();

            // Only the first view transform is checked; without a MeshFilter or
            // SkinnedMeshRenderer there, the entity gets no Sliced handler and no line
            // subscription.
            if (meshFilter == null && skinnedMeshRenderer == null)
            {
                return;
            }

            sliceable.Sliced += (sender, e) =>
            {
                // The mesh is read when the event fires, not when the entity is added; in Unity,
                // MeshFilter.mesh returns the filter's own instance while the skinned path uses
                // sharedMesh.
                Mesh parentMesh = meshFilter != null ? meshFilter.mesh : (skinnedMeshRenderer != null ? skinnedMeshRenderer.sharedMesh : null);
                StartCoroutine(OnPostSliced(sender, targetTransform, e, parentMesh, slicedList, subMeshes, noMeshChilds, sliceComponent.particleIndex));
            };

            // Slicer and Grater lines are not handled here. TakeWhile ends the stream once the
            // component is destroyed, and AddTo on both disposers stops it with either the system
            // or the component.
            EventSystem.OnEvent<SliceData>()
                .Where(e => e.KnifeType == KnifeType.ChefsKnife || e.KnifeType == KnifeType.None || e.KnifeType == KnifeType.Cleaver)
                .TakeWhile(_ => sliceComponent != null)
                .Subscribe(data =>
                {
                    if (Vector3.Distance(data.Start, data.End) >= MinLength)
                    {
                        // A tweening object, or a line that misses the mesh, goes to the else
                        // branch and publishes LineExitEvent.
                        if (!sliceComponent.IsTweening && IsHit(sliceComponent.gameObject, data))
                        {
                            bool canSlice = false;
                            float currentVolume = sliceComponent.Volume.Value;
                            // Volume threshold below which nothing is cut; an object under it
                            // always takes the cannot-slice branch.
                            float globalMinCutVolume = SliceUtilities.GetGlobalMinCutVolume(sliceComponent);

                            if (currentVolume < globalMinCutVolume) // 핵심분기 : 잘리지 않는 양
                            {
                                // not sliceable
                            }
                            else if (!ReadyToCutFoodList.Contains(sliceComponent.gameObject))
                            {
                                // A minSize of zero or less turns off the per-object limit. For
                                // example, with minSize 0.2 and Volume 0.15, canSlice stays false
                                // and a release bounces the object instead of cutting it.
                                if (sliceComponent.minSize <= 0f || sliceComponent.Volume.Value >= sliceComponent.minSize)
                                {
                                    canSlice = true;
                                    // While dragging, only a LineEnterEvent is sent; the cut
                                    // itself starts only on release.
                                    if (!data.Release)
                                    {
                                        // slice start
                                        EventSystem.Publish<LineEnterEvent>(new LineEnterEvent
                                        {
                                            Target = targetTransform.gameObject,
                                            CanSlice = canSlice
                                        });
                                    }
                                    else
                                    {
                                        EventSystem.Publish<SlicedDataEvent>(new SlicedDataEvent(entity, data));
                                        // OnPreSlice adds the object to ReadyToCutFoodList first,
                                        // so later releases on it are refused until OnPostSliced
                                        // clears it.
                                        StartCoroutine(OnPreSlice(sliceable, noMeshChilds, data, subMeshes));
                                    }
                                }
                            }

                            // cannot be sliced
                            if (!canSlice)
                            {
                                // 핵심분기 : 잘리지 않는 경우 손을 뗌. 통통 튀는 효과
                                if (data.Release && sliceComponent.Rigidbody != null) // rigidbody 를 통한 반발 설정 - 칼이 멀리 있는 음식의 경우에는 칼에서 멀어지는 방향으로 튐
                                {
                                    Vector3 center = sliceComponent.Rigidbody.worldCenterOfMass;
                                    // The side of the plane that the center of mass lies on sets
                                    // the sign of the push, so the food moves away from the cut
                                    // line.
                                    bool sideBool = data.Plane.GetSide(center);
                                    Vector3 force = Vector3.zero;

                                    if (sliceComponent.Volume.Value < sliceComponent.minSize) // 핵심분기 : 잘리지 않는 조각
                                    {
                                        // The side normal is tilted up by 0.5, normalized and
                                        // scaled by mass. For example, normal (1,0,0) on the
                                        // positive side gives roughly (0.894,0.447,0) times mass
                                        // as an impulse at the center.
                                        force = sliceComponent.Rigidbody.mass * ((sideBool ? data.Plane.normal : -data.Plane.normal) + 0.5f * Vector3.up).normalized;
                                        sliceComponent.Rigidbody.AddForceAtPosition(force, center, ForceMode.Impulse);
                                    }
                                    else // 핵심분기 : 잘리지 않는 경우 손을 뗌. 통통 튀는 효과
                                    {
                                        // This branch is reached when the object is under the
                                        // global minimum but at or above its own minSize, or when
                                        // it is already queued; it spins around the
                                        // camera-to-center axis instead of moving.
                                        Vector3 normal = Vector3.Normalize(center - data.Camera.transform.position);
                                        force = sliceComponent.Rigidbody.mass * (sideBool ? normal : -normal);
                                        sliceComponent.Rigidbody.AddTorque(force, ForceMode.Impulse);
                                    }
                                }

                                // Sent on every uncuttable hit, whether or not the line was
                                // released, so the line shows the object as blocked.
                                EventSystem.Publish<LineEnterEvent>(new LineEnterEvent
                                {
                                    Target = targetTransform.gameObject,
                                    CanSlice = canSlice
                                });
                            }
                        }
                        else
                        {
                            // slice exit
                            EventSystem.Publish<LineExitEvent>(new LineExitEvent { Target = targetTransform.gameObject });
                        }
                    }
                }).AddTo(Disposer)
                .AddTo(sliceComponent.Disposer);
        }).AddTo(Disposer);
    }

    /// <summary>
    /// Barycentric test of P's projection onto the plane of ABC: u weights C-A, v weights B-A, and
    /// P is inside when both lie in 0..1 and u+v ≤ 1, with edges counting as inside. Example:
    /// A=(0,0,0), B=(0,1,0), C=(1,0,0), P=(0.25,0.25,0) gives dot00=1, dot01=0, dot02=0.25,
    /// dot11=1, dot12=0.25, so u=v=0.25, the sum is 0.5, and the result is true.
    /// </summary>
    private bool PointinTriangle(Vector3 A, Vector3 B, Vector3 C, Vector3 P)
    {
        v0 = C - A;
        v1 = B - A;
        v2 = P - A;

        dot00 = Vector3.Dot(v0, v0);
        dot01 = Vector3.Dot(v0, v1);
        dot02 = Vector3.Dot(v0, v2);
        dot11 = Vector3.Dot(v1, v1);
        dot12 = Vector3.Dot(v1, v2);

        inverDeno = 1.0f / (dot00 * dot11 - dot01 * dot01);
        u = (dot11 * dot02 - dot01 * dot12) * inverDeno;
        // u is checked first so v is not computed when u already puts P outside.
        if (u < 0f || u > 1f)
            return false;

        v = (dot00 * dot12 - dot01 * dot02) * inverDeno;
        if (v < 0f || v > 1f)
            return false;

        return u + v <= 1f;
    }

    /// <summary>
    /// True when a vertex lying on the plane falls inside the slice triangle, or when the mesh has
    /// vertices on both sides and at least one projected vertex from each side falls inside it.
    /// Inactive objects and objects without a mesh return false.
    /// </summary>
    private bool IsHit(GameObject go, SliceData e)
    {
        isHit = false;

        if (!go.activeSelf) // false check
        {
            return isHit;
        }

        OntheSidePoints.Clear();
        PositiveSidePoints.Clear();
        NegativeSidePoints.Clear();

        // A MeshFilter wins over a SkinnedMeshRenderer; for skinned meshes, sharedMesh.vertices
        // holds the undeformed vertex positions.
        hitMeshFilter = go.GetComponent<MeshFilter>();
        if (hitMeshFilter != null)
        {
            hitMesh = hitMeshFilter.sharedMesh;
        }
        else
        {
            hitMeshRenderer = go.GetComponent<SkinnedMeshRenderer>();
            if (hitMeshRenderer != null)
            {
                hitMesh = hitMeshRenderer.sharedMesh;
            }
            else
            {
                return isHit;
            }
        }

        // The cached vertices are reused while SameAs holds for this transform; otherwise the
        // existing entry is refilled in place, or a new one is created.
        if (!VertexsTable.ContainsKey(hitMesh) || !VertexsTable[hitMesh].SameAs(go.transform))
        {
            if (VertexsTable.ContainsKey(hitMesh))
            {
                VertexsTable[hitMesh].Target = go.transform;
                VertexsTable[hitMesh].Parent = go.transform.parent;
                VertexsTable[hitMesh].Position = go.transform.position;
                VertexsTable[hitMesh].Rotation = go.transform.rotation;
                VertexsTable[hitMesh].LocalScale = go.transform.localScale;

                int count = 0;

                // Mesh.vertices returns a fresh array on each access, so it is read once per loop.
                foreach (Vector3 vertex in hitMesh.vertices)
                {
                    if (count < VertexsTable[hitMesh].Vertexs.Count)
                    {
                        // Existing slots are overwritten and the list grows only when the mesh has
                        // more vertices than the list already holds.
                        VertexsTable[hitMesh].Vertexs[count] = go.transform.TransformPoint(vertex);
                    }
                    else
                    {
                        VertexsTable[hitMesh].Vertexs.Add(go.transform.TransformPoint(vertex));
                    }

                    count++;
                }
            }
            else
            {
                List<Vector3> newVertexs = new List<Vector3>();

                foreach (Vector3 vertex in hitMesh.vertices)
                {
                    newVertexs.Add(go.transform.TransformPoint(vertex));
                }

                VertexsTable.Add(hitMesh, new VertexsData(go.transform, newVertexs));
            }
        }

        // Each vertex is moved onto the plane by subtracting its signed distance along the normal,
        // so every bucket holds coplanar points for PointinTriangle.
        foreach (Vector3 vertex in VertexsTable[hitMesh].Vertexs)
        {
            hitDistance = e.Plane.GetDistanceToPoint(vertex);

            // Exact zero is rare with floats, so most hits come from the two-sided test below.
            if (hitDistance == 0f)
            {
                OntheSidePoints.Add(vertex - hitDistance * e.Plane.normal);
            }
            else if (hitDistance > 0f)
            {
                PositiveSidePoints.Add(vertex - hitDistance * e.Plane.normal);
            }
            else
            {
                NegativeSidePoints.Add(vertex - hitDistance * e.Plane.normal);
            }
        }

        if (OntheSidePoints.Count > 0)
        {
            for (int i = 0; i < OntheSidePoints.Count; i++)
            {
                if (PointinTriangle(e.Vertices[0], e.Vertices[1], e.Vertices[2], OntheSidePoints[i]))
                {
                    isHit = true;
                    break;
                }
            }
        }

        // Points on both sides alone only show that the infinite plane crosses the mesh; requiring
        // an inside point from each side limits hits to the triangle's area.
        if (!isHit && PositiveSidePoints.Count > 0 && NegativeSidePoints.Count > 0)
        {
            // Reset here because the field keeps its value from the previous call.
            isHitPositiveSide = false;

            for (int i = 0; i < PositiveSidePoints.Count; i++)
            {
                if (PointinTriangle(e.Vertices[0], e.Vertices[1], e.Vertices[2], PositiveSidePoints[i]))
                {
                    isHitPositiveSide = true;
                    break;
                }
            }

            // The negative side is scanned only after a positive-side point is found inside.
            if (isHitPositiveSide)
            {
                for (int i = 0; i < NegativeSidePoints.Count; i++)
                {
                    if (PointinTriangle(e.Vertices[0], e.Vertices[1], e.Vertices[2], NegativeSidePoints[i]))
                    {
                        isHit = true;
                        break;
                    }
                }
            }
        }

        return isHit;
    }

    /// <summary>
    /// Runs the cut in stages, waiting a frame between them. It detaches particle systems and child
    /// objects into noMeshChilds, stores the data, clears the children of the detached child meshes
    /// and starts AsyncSliceByLine.
    /// </summary>
    private IEnumerator OnPreSlice(Sliceable sliceable, List<Transform> noMeshChilds, SliceData data, List<GameObject[]> subMeshes)
    {
        ReadyToCutFoodList.Add(sliceable.gameObject);

        // 자르는 대상 입자 효과는 잠시 뒤로 보냄
        foreach (ParticleSystem ps in sliceable.GetComponentsInChildren<ParticleSystem>())
        {
            // IsChildOf also returns true for the sliceable itself, so a particle system on the
            // root object is moved out as well.
            if (ps.transform.IsChildOf(sliceable.transform))
            {
                // Moved to the sliceable's parent so the mesh cut does not affect them;
                // OnPostSliced reparents them to the nearest piece.
                ps.transform.SetParent(sliceable.transform.parent);
                noMeshChilds.Add(ps.transform);
            }
        }

        yield return null;

        // The children are collected after the particles have been moved, so moved particles are
        // not seen again. A child mesh without its own Sliceable is detached to be cut on its own;
        // other children without a BoxCollider go to noMeshChilds. Once an ancestor has been
        // moved, IsChildOf fails for its descendants, so they stay under that ancestor.
        List<GameObject> subMeshFilters = new List<GameObject>();

        // 자르는 대상의 하위 오브젝트 설정
        foreach (Transform t in sliceable.GetComponentsInChildren<Transform>())
        {
            // Slice대상에 달린 메시 필터만 나누어 하위로 보내기
            if (t == sliceable.transform)
            {
                continue;
            }

            MeshFilter mf = t.GetComponent<MeshFilter>();
            if (mf != null && t.GetComponent<Sliceable>() == null)
            {
                t.SetParent(sliceable.transform.parent);
                subMeshFilters.Add(mf.gameObject);
            }
            else
            {
                if (t.GetComponent<BoxCollider>() != null) // Raycasting용 콜라이더 불필요
                {
                    continue;
                }

                if (t.IsChildOf(sliceable.transform))
                {
                    t.SetParent(sliceable.transform.parent); // 상위로 보냄
                    noMeshChilds.Add(t);
                }
            }
        }

        // The data is stored or replaced for this sliceable, and the detached child meshes are
        // also queued in ReadyToCutFoodList so they cannot start their own cut meanwhile.
        yield return null;

        // 자를 정보 더블체크
        if (!SliceDatas.ContainsKey(sliceable))
        {
            SliceDatas.Add(sliceable, data);
        }
        else
        {
            SliceDatas[sliceable] = data;
        }

        // 하위 오브젝트도 자를 수 있는지 확인을 위해 리스트에 추가
        ReadyToCutFoodList.AddRange(subMeshFilters);

        // Clear all meshes
        foreach (GameObject go in subMeshFilters)
        {
            // The children of each detached child mesh are destroyed with no delay before that
            // mesh is cut.
            List<GameObject> children = new List<GameObject>();

            for (int i = 0; i < go.transform.childCount; i++)
            {
                children.Add(go.transform.GetChild(i).gameObject);
            }

            StartCoroutine(DestroyUtilities.Destroy(children, 0f));
        }

        yield return null;
        // With no knife, the cut waits 0.6 seconds; every other knife cuts at once.
        yield return StartCoroutine(AsyncSliceByLine(sliceable, subMeshFilters, data, subMeshes, data.KnifeType == KnifeType.None ? .6f : 0f));
    }

    /// <summary>
    /// Publishes progress 0, waits for the delay, then cuts each child mesh one per frame. The
    /// parent object is cut either directly, when there are no child meshes, or by the handler of
    /// the last child mesh.
    /// </summary>
    private IEnumerator AsyncSliceByLine(Sliceable slicer, List<GameObject> targets, SliceData e, List<GameObject[]> slicedMeshes, float delay = 0f)
    {
        EventSystem.Publish<SliceProgressEvent>(new SliceProgressEvent(null, 0f, e));

        yield return new WaitForSeconds(delay);

        Vector3[] triangleInWorldSpace = e.Vertices;

        // With no knife, the line is rebuilt on a horizontal plane at the slicer's height. The
        // triangle start, start+up, end spans a vertical cutting plane through both ground points.
        // If either ray misses, e.Vertices is kept.
        if (e.KnifeType == KnifeType.None)
        {
            float distance = 0f;
            Ray ray = e.Camera.ScreenPointToRay(e.Start);
            Plane plane = new Plane(Vector3.up, slicer.transform.position);
            if (plane.Raycast(ray, out distance))
            {
                Vector3 startPosition = ray.origin + ray.direction * distance;
                ray = e.Camera.ScreenPointToRay(e.End);
                if (plane.Raycast(ray, out distance))
                {
                    Vector3 endPosition = ray.origin + ray.direction * distance;
                    triangleInWorldSpace = new Vector3[] { startPosition, startPosition + Vector3.up, endPosition };
                }
            }
        }

        slicedMeshes.Clear();
        // The parent counts as one more step, so child i reports (i+1)/count. For example, 3 child
        // meshes give 0.25, 0.5 and 0.75, and OnPostSliced publishes 1 for the parent.
        float count = 1 + targets.Count;

        for (int i = 0; i < targets.Count; i += 1)
        {
            GameObject go = targets[i];

            if (go == null)
            {
                continue;
            }

            // Each child mesh gets a Sliceable both as a Unity component and as an entity
            // component, so its Sliced event can be handled here.
            IEntity entity = go.GetComponent<EntityBehaviour>().Entity;
            Sliceable s = go.AddComponent<Sliceable>();
            entity.AddComponent(s);
            s.Sliced += (sender, x) =>
            {
                // The last child's handler receives isLastOne and uses it to start the parent's
                // cut.
                StartCoroutine(OnPostSlicedSubMesh(sender, x.Parts, slicedMeshes, s.transform.parent, slicer.transform, i, count, e, triangleInWorldSpace, i == targets.Count - 1));
            };

            TurboSlicerSingleton.Instance.SliceByTriangle(go, triangleInWorldSpace, true);
            yield return null;
        }

        // last
        if (slicer != null)
        {
            // With no child meshes, no handler would start the parent's cut, so it is started
            // here.
            if ((targets == null || targets.Count == 0) && slicer.gameObject != null)
            {
                TurboSlicerSingleton.Instance.SliceByTriangle(slicer.gameObject, triangleInWorldSpace, false);
            }
        }
    }

    /// <summary>
    /// Handles the parent's cut. It picks one falling piece in fixed mode, swaps the cut piece for
    /// the new parts in its owning ingredient, fixes the entity components and attaches the
    /// child-mesh pieces and noMeshChilds to the nearest parts. It then clears the queue and
    /// publishes progress 1 and SliceCompletedEvent.
    /// </summary>
    private IEnumerator OnPostSliced(object sender, Transform targetTransform, SliceEventArgs e, Mesh parentMesh, List<IEntity> slicedList, List<GameObject[]> subMeshes, List<Transform> noMeshChilds, int particleIndex = 0)
    {
        Sliceable slicable = sender as Sliceable;
        GameObject target = slicable.gameObject;
        GameObject[] slicedMeshParts = e.Parts;

        // When the cut yields no parts, the object itself is treated as the only part and is not
        // destroyed.
        if (slicedMeshParts == null || slicedMeshParts.Length == 0)
        {
            if (target != null)
            {
                slicedMeshParts = new GameObject[] { target };
            }
            else
            {
                yield break;
            }
        }
        else
        {
            EventSystem.Publish(new DestroyIngredientEvent(target));
        }

        // 썰려지는 칼의 방향을 고려 Fixed류의 경우 임의로 한번만 자르기
        GameObject CutIngredient;
        GameObject FallIngredient = null;

        // allFixed is true only if every part has a FixedSliceableComponent whose CutKnife is
        // Slicer or Grater.
        bool allFixed = true;
        for (int i = 0; i < slicedMeshParts.Length; i++)
        {
            FixedSliceableComponent fsc = slicedMeshParts[i].GetComponent<FixedSliceableComponent>();
            if (fsc != null && (fsc.CutKnife == KnifeType.Slicer || fsc.CutKnife == KnifeType.Grater))
            {
                continue;
            }
            allFixed = false;
            break;
        }

        if (IsFixedSlicer && allFixed)
        {
            // Picks the part whose mesh-bounds center lies farthest from its pivot along
            // CurrentCutDirection. For example, values -0.1 and 0.3 choose the second part. A part
            // without a MeshFilter or component scores 0, but only if no other score has been
            // recorded yet.
            float CutDirectionValue = float.NegativeInfinity;
            for (int i = 0; i < slicedMeshParts.Length; i++)
            {
                MeshFilter mf = slicedMeshParts[i].GetComponent<MeshFilter>();
                FixedSliceableComponent fsc = slicedMeshParts[i].GetComponent<FixedSliceableComponent>();
                // 드문 경우 sliced pieces 에서 고정된 썰기로 결정되었으나 잇을 수 있음
                if (mf == null || fsc == null)
                {
                    if (CutDirectionValue < 0f)
                    {
                        CutDirectionValue = 0f;
                        FallIngredient = slicedMeshParts[i];
                    }
                    continue;
                }
                float value = Vector3.Dot(slicedMeshParts[i].transform.TransformPoint(mf.mesh.bounds.center) - slicedMeshParts[i].transform.position, fsc.CurrentCutDirection);
                if (CutDirectionValue < value)
                {
                    CutDirectionValue = value;
                    FallIngredient = slicedMeshParts[i];
                }
            }

            // Only the chosen part is marked as cut; the last part is marked uncut unless it is
            // the chosen one, and all other parts keep their flag.
            FixedSliceableComponent headFsc = FallIngredient.GetComponent<FixedSliceableComponent>();
            headFsc.IsSlice = true;

            CutIngredient = slicedMeshParts[slicedMeshParts.Length - 1];
            if (CutIngredient != FallIngredient)
            {
                CutIngredient.GetComponent<FixedSliceableComponent>().IsSlice = false;
            }
        }

        // Only active ingredients are searched, and the first piece whose view transform equals
        // the cut transform is taken.
        OutsideFoodComponent parentIngredient = null;
        IEntity piece = null;
        foreach (IEntity entity in IngredientEntities.Entities)
        {
            ViewComponent view = entity.GetComponent<ViewComponent>();
            OutsideFoodComponent getParentIngredient = entity.GetComponent<OutsideFoodComponent>();
            if (view != null)
            {
                if (view.Transforms[0] != null && view.Transforms[0].gameObject.activeSelf)
                {
                    for (int i = 0; i < getParentIngredient.Pieces.Count; i++)
                    {
                        if (getParentIngredient.Pieces[i] == null)
                        {
                            continue;
                        }

                        ViewComponent pieceView = getParentIngredient.Pieces[i].GetComponent<ViewComponent>();
                        if (pieceView == null)
                        {
                            continue;
                        }

                        if (pieceView.Transforms[0] == null)
                        {
                            continue;
                        }

                        if (pieceView.Transforms[0].Equals(targetTransform))
                        {
                            parentIngredient = getParentIngredient;
                            piece = getParentIngredient.Pieces[i];
                            break;
                        }
                    }
                }
            }

            if (parentIngredient != null)
            {
                break;
            }
        }

        // The cut piece is replaced by its parts. Fixed-knife parts not marked as cut and with no
        // RemainingCut are destroyed instead of being added.
        if (parentIngredient != null)
        {
            parentIngredient.Pieces.Remove(piece);

            foreach (GameObject sliced in slicedMeshParts)
            {
                IEntity slicedEntity = sliced.GetComponent<EntityBehaviour>().Entity;
                SliceComponent slicedSliceComponent = sliced.GetComponent<SliceComponent>();
                FixedSliceableComponent fsc = sliced.GetComponent<FixedSliceableComponent>();
                if (fsc != null && !fsc.IsSlice)
                {
                    if (fsc.CutKnife == KnifeType.Slicer || fsc.CutKnife == KnifeType.Grater)
                    {
                        if (fsc.RemainingCut <= 0)
                        {
                            parentIngredient.Pieces.Remove(slicedEntity);
                            EventSystem.Publish<DestroyIngredientEvent>(new DestroyIngredientEvent(sliced));
                            continue;
                        }
                    }
                }
                // Passes the parent's particle index on to each new part.
                slicedSliceComponent.particleIndex = particleIndex; // 입자 효과 전달
                parentIngredient.Pieces.Add(slicedEntity);
            }
        }

        // 썰려지는 칼의 방향을 고려 Fixed류의 경우 임의로 한번만 자르기
        if (FallIngredient != null)
        {
            EventSystem.Publish<FixedSliceStart>(new FixedSliceStart(FallIngredient.GetComponent<EntityBehaviour>().Entity));
        }

        // Each part is injected, and MeshFilter or SkinnedMeshRenderer entity components are
        // removed when the GameObject no longer has them. Destroyed entities have no view or a
        // null transform and are skipped.
        for (int i = 0; i < slicedMeshParts.Length; i++)
        {
            Container.InjectGameObject(slicedMeshParts[i]);

            IEntity entity = slicedMeshParts[i].GetComponent<EntityBehaviour>().Entity;

            // 해당 엔티티가 삭제한 엔티티의 경우 뷰 컴포넌트가 없는 상태
            if (entity.GetComponent<ViewComponent>() == null)
            {
                continue;
            }

            // 해당 엔티티가 삭제한 엔티티의 경우 Transform 이 NULL 인 상태
            Transform fixedTargetTransform = entity.GetComponent<ViewComponent>().Transforms[0]; 
            if (fixedTargetTransform == null)
            {
                continue;
            }

            if (entity.HasComponent<MeshFilter>() && fixedTargetTransform.GetComponent<MeshFilter>() == null)
            {
                entity.RemoveComponent<MeshFilter>();
            }

            if (entity.HasComponent<SkinnedMeshRenderer>() && fixedTargetTransform.GetComponent<SkinnedMeshRenderer>() == null)
            {
                entity.RemoveComponent<SkinnedMeshRenderer>();
            }

            slicedList.Add(entity);
            EventSystem.Publish<IngredientSliced>(new IngredientSliced(entity));
        }

        yield return null;

        int hullAmount = 0;
        // Non-null parts are packed to the front with their renderer bounds center, and Resize
        // trims the unused slots.
        SlicePart[] targetArray = new SlicePart[slicedMeshParts.Length];
        for (int i = 0; i < slicedMeshParts.Length; i++)
        {
            if (slicedMeshParts[i] != null)
            {
                targetArray[hullAmount] = new SlicePart(slicedMeshParts[i].GetComponent<Renderer>().bounds.center, slicedMeshParts[i].transform);
                hullAmount++;
            }
        }

        Array.Resize(ref targetArray, hullAmount);
        // Sub-mesh pieces are attached to the parent's parts. With equal counts they are paired by
        // index; with fewer they go to the nearest part center; with more they are left where
        // OnPostSlicedSubMesh put them.
        for (int sub = 0; sub < subMeshes.Count; sub++)
        {
            if (slicedMeshParts.Length == subMeshes[sub].Length)
            {
                for (int i = 0; i < slicedMeshParts.Length; i++)
                {
                    IEntity subEntity = subMeshes[sub][i].GetComponent<EntityBehaviour>().Entity;
                    ForwardPassAgent cloneForwardAgent = subMeshes[sub][i].GetComponent<ForwardPassAgent>();
                    Sliceable cloneSliceObject = subMeshes[sub][i].GetComponent<Sliceable>();

                    // The attached piece loses its ForwardPassAgent and Sliceable so it no longer
                    // reacts as a separate cut target.
                    subMeshes[sub][i].transform.SetParent(slicedMeshParts[i].transform);

                    if (cloneForwardAgent != null)
                    {
                        subEntity.RemoveComponent(cloneForwardAgent);
                        Destroy(cloneForwardAgent);
                    }

                    if (cloneSliceObject != null)
                    {
                        subEntity.RemoveComponent(cloneSliceObject);
                        Destroy(cloneSliceObject);
                    }
                }
            }
            else
            {
                // For example, with 2 parent parts and 1 uncut child, the child goes under
                // whichever part center is closer.
                if (subMeshes[sub].Length < slicedMeshParts.Length)
                {
                    for (int i = 0; i < subMeshes[sub].Length; i++)
                    {
                        float minDistance = float.PositiveInfinity;
                        Transform closestTransform = null;
                        for (int j = 0; j < targetArray.Length; j++)
                        {
                            float distance = Vector3.Distance(subMeshes[sub][i].transform.position, targetArray[j].Center);
                            if (minDistance > distance)
                            {
                                minDistance = distance;
                                closestTransform = targetArray[j].Target;
                            }
                        }

                        IEntity subEntity = subMeshes[sub][i].GetComponent<EntityBehaviour>().Entity;
                        ForwardPassAgent cloneForwardAgent = subMeshes[sub][i].GetComponent<ForwardPassAgent>();
                        Sliceable cloneSliceObject = subMeshes[sub][i].GetComponent<Sliceable>();

                        subMeshes[sub][i].transform.SetParent(closestTransform);

                        if (cloneForwardAgent != null)
                        {
                            subEntity.RemoveComponent(cloneForwardAgent);
                            Destroy(cloneForwardAgent);
                        }

                        if (cloneSliceObject != null)
                        {
                            subEntity.RemoveComponent(cloneSliceObject);
                            Destroy(cloneSliceObject);
                        }
                    }
                }
            }

            yield return null;
        }

        // Detached particles and children go to the nearest part. If no part survived,
        // closestTransform stays null and SetParent(null) moves them to the scene root.
        for (int j = 0; j < noMeshChilds.Count; j++)
        {
            float minDistance = float.PositiveInfinity;
            Transform closestTransform = null;
            for (int i = 0; i < targetArray.Length; i++)
            {
                float distance = Vector3.Distance(noMeshChilds[j].position, targetArray[i].Center);
                if (minDistance > distance)
                {
                    minDistance = distance;
                    closestTransform = targetArray[i].Target;
                }
            }
            noMeshChilds[j].SetParent(closestTransform);
        }

        yield return null;

        // Destroyed objects compare equal to null in Unity, so finished cuts drop out here, as
        // does an object returned as its own single part.
        foreach (GameObject food in ReadyToCutFoodList)
        {
            if (food == null)
            {
                AlreadyCuttedFoodList.Add(food);
            }
            else if (slicedMeshParts.Length == 1 && slicedMeshParts[0] == food)
            {
                AlreadyCuttedFoodList.Add(food);
            }
        }

        foreach (GameObject food in AlreadyCuttedFoodList)
        {
            ReadyToCutFoodList.Remove(food);
        }

        yield return null;
        // The final progress uses the stored data when there is one, or null otherwise.
        EventSystem.Publish<SliceProgressEvent>(new SliceProgressEvent(targetTransform, 1f, !SliceDatas.ContainsKey(slicable) ? null : SliceDatas[slicable]));
        EventSystem.Publish<SliceCompletedEvent>(new SliceCompletedEvent(slicedList.ToArray()));

        if (SliceDatas.ContainsKey(slicable))
        {
            SliceDatas.Remove(slicable);
        }

        // Cleared because the same list is captured for this entity's next cut.
        slicedList.Clear();
    }

    /// <summary>
    /// Handles one child mesh's cut. The parts, or the original object when there are none, are
    /// added to the shared slicedMeshes list, moved under the given parent, injected and announced.
    /// Progress is then reported, and after the last child the parent is cut, so that OnPostSliced
    /// finds every child's parts already recorded.
    /// </summary>
    private IEnumerator OnPostSlicedSubMesh(object sender, GameObject[] parts, List<GameObject[]> slicedMeshes, Transform parent, Transform target, int index, float count, SliceData data, Vector3[] triangleInWorldSpace, bool isLastOne)
    {
        GameObject origin = ((Sliceable)sender).gameObject;
        if (parts != null)
        {
            slicedMeshes.Add(parts);
            var noMesh = (sender as Sliceable).gameObject;
            var parentMesh = origin.GetComponent<MeshFilter>().mesh;

            for (int i = 0; i < parts.Length; i++)
            {
                Container.InjectGameObject(parts[i]);

                IEntity entity = parts[i].GetComponent<EntityBehaviour>().Entity;

                Transform fixedTargetTransform = entity.GetComponent<ViewComponent>().Transforms[0];
                if (entity.HasComponent<MeshFilter>() && fixedTargetTransform.GetComponent<MeshFilter>() == null)
                {
                    entity.RemoveComponent<MeshFilter>();
                }

                if (entity.HasComponent<SkinnedMeshRenderer>() && fixedTargetTransform.GetComponent<SkinnedMeshRenderer>() == null)
                {
                    entity.RemoveComponent<SkinnedMeshRenderer>();
                }

                // Set parent
                parts[i].transform.SetParent(parent);
                EventSystem.Publish<IngredientSliced>(new IngredientSliced(entity));
            }
        }
        else
        {
            slicedMeshes.Add(new GameObject[] { origin });
            origin.transform.SetParent(parent);
        }


        // index was fixed when the handler was added, so each child reports its own step of count.
        EventSystem.Publish<SliceProgressEvent>(new SliceProgressEvent(target, (index + 1) / count, data));

        if (isLastOne)
        {
            // Waits one frame after the last child before cutting the parent object with the same
            // triangle.
            yield return null;
            TurboSlicerSingleton.Instance.SliceByTriangle(target.gameObject, triangleInWorldSpace, false);
        }
    }
}

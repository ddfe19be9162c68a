/*
 * Simulates liquid in a tilting container by reshaping the water entity's mesh. On add it computes
 * a starting volume from the mesh extents. When the water has a container with a mesh, it also
 * wires reactive chains: container motion updates the spill point, tilt and height, and those,
 * together with volume, feed a solver that sets curL, curH1 and curH2, which in turn lift the
 * mesh's top vertices. A per-frame drain lowers the volume while the surface reaches the spill
 * point, and separate interval loops animate waves and spin the water with drag. All chains share
 * one working vertices array, with verticesBackup kept as the rest shape.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;

public class WaterSystem : SystemBehaviour
{
    IGroup waters;

    public WaterSystem() { }
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        waters = CreateGroup(typeof(WaterComponent), typeof(MeshFilter));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        waters.OnAdd().Subscribe(entity =>
        {
            var water = entity.GetComponent<WaterComponent>();
            var waterMeshFilter = entity.GetComponent<MeshFilter>();

            // Mesh.vertices returns a fresh copy on each read, so vertices can be edited as the
            // working shape while verticesBackup keeps the rest shape that every reshape starts
            // from.
            var vertices = waterMeshFilter.mesh.vertices;
            var verticesBackup = waterMeshFilter.mesh.vertices;

            // width is the x extent and length the y extent of the rest mesh; the starting volume
            // equals baseArea times length, e.g. width 4 and length 2 give baseArea 2π and volume
            // 4π, about 12.57.
            var width = verticesBackup.Max(v => v.x) - verticesBackup.Min(v => v.x);
            var length = verticesBackup.Max(v => v.y) - verticesBackup.Min(v => v.y);
            var radius = Mathf.Sqrt(width);
            var baseArea = Mathf.PI * radius;

            water.Volume.Value = Mathf.PI * Mathf.Sqrt(width) * length;

            // Without a container, or with a container that has no mesh, only the starting volume
            // is set and none of the chains below are subscribed.
            if (water.Container == null) return;
            var containerMeshFilter = water.Container.GetComponent<MeshFilter>();
            if (containerMeshFilter == null) return;
            var containerMesh = containerMeshFilter.mesh;

            var flowPointLocal = Vector3.zero;
            var topPointLocal = Vector3.zero;
            var topHeight = verticesBackup.Select(v => v.y).Max();
            var bottomHeight = verticesBackup.Select(v => v.y).Min();
            // The factor lifts the cut slightly above the lowest y whatever its sign, so
            // bottomHeight -0.5 keeps vertices at or below -0.495, while a bottom of exactly 0
            // keeps only vertices at 0.
            var bottomVertices = verticesBackup.Where(v => v.y <= bottomHeight * (bottomHeight > 0 ? 1.01f : 0.99f)).ToArray();
            var bottomVerticesWorld = new Vector3[bottomVertices.Length];
            // Both points start at zero, so flowOffset starts at 0 and passes the drain check
            // below until the solver first sets it.
            var flowOffset = topPointLocal.y - flowPointLocal.y;

            // Start as a flat, full shape: span 2·width with equal depths at both ends.
            FloatReactiveProperty curL = new FloatReactiveProperty(2 * width);
            FloatReactiveProperty curH2 = new FloatReactiveProperty(length);
            FloatReactiveProperty curH1 = new FloatReactiveProperty(length);

            FloatReactiveProperty waterHeight = new FloatReactiveProperty();

            // BatchFrame folds position and rotation changes seen in the same frame into one
            // callback.
            water.Container.ObserveEveryValueChanged(t => t.position).Merge(water.Container.ObserveEveryValueChanged(t => t.eulerAngles)).BatchFrame().Subscribe(_ =>
            {
                water.LevelHeight = water.transform.TransformPoint(topPointLocal).y;

                if (water.ShapeChangeAvailable)
                {
                    var containerTop = containerMesh.vertices.Select(v => v.y).Max();
                    // The factor lowers the cut slightly below the container's top y whatever its
                    // sign, keeping the rim vertices.
                    var containerTopVertices = containerMesh.vertices.Where(v => v.y >= containerTop * (containerTop > 0 ? 0.99f : 1.01f)).ToArray();
                    // Distance to (0, v.y, 0) is the horizontal distance from the container's
                    // local y axis, so this keeps the inner rim ring, within 1% of its smallest
                    // radius.
                    var containerTopInner = containerTopVertices.Select(v => Vector3.Distance(v, new Vector3(0, v.y, 0))).Min();
                    var containerTopInnerVertices = containerTopVertices.Where(v => Vector3.Distance(v, new Vector3(0, v.y, 0)) <= containerTopInner * 1.01f).ToArray();

                    for (int i = 0; i < containerTopInnerVertices.Length; i++)
                    {
                        containerTopInnerVertices[i] = water.Container.TransformPoint(containerTopInnerVertices[i]);
                    }
                    // The lowest inner rim point in world space becomes the spill point;
                    // waterHeight only serves to wake the solver when the container moves up or
                    // down.
                    water.FlowPoint.Value = containerTopInnerVertices.OrderBy(v => v.y).FirstOrDefault();
                    water.DipAngle.Value = Vector3.Angle(water.transform.up, Vector3.up);
                    waterHeight.Value = water.Container.position.y;
                }
            }).AddTo(Disposer).AddTo(water.Disposer);

            // Reruns at most once per frame when tilt, volume or container height changes; since
            // the drain writes Volume every frame, the solver keeps rerunning while water drains.
            water.DipAngle.DistinctUntilChanged().Merge(water.Volume.DistinctUntilChanged()).Merge(waterHeight.DistinctUntilChanged()).Where(_ => water.ShapeChangeAvailable).BatchFrame().Subscribe(f =>
            {
                if (water.DipAngle.Value > 89 || water.Volume.Value < 0.0001f)
                {
                    water.Volume.Value = 0;
                }

                flowPointLocal = water.transform.InverseTransformPoint(water.FlowPoint.Value);
                // topPointLocal is read from the working vertices, so the highest current point,
                // as lifted by reshaping or waves, sets the level.
                topPointLocal = vertices.OrderByDescending(v => v.y).FirstOrDefault();
                water.LevelHeight = water.transform.TransformPoint(topPointLocal).y;
                flowOffset = topPointLocal.y - flowPointLocal.y;
                // IsFlowing turns false only when the top sits more than 0.005 below the spill
                // point, e.g. top 0.1 and spill 0.104 give 0.001 and still count as flowing.
                if (flowOffset + 0.005f < 0f)
                {
                    water.IsFlowing.Value = false;
                }
                else
                {
                    water.IsFlowing.Value = true;
                }

                var dipAngle = water.DipAngle.Value * Mathf.Deg2Rad;//角度
                var volume = water.Volume.Value;
                var tan = Mathf.Tan(dipAngle);
                // Vector3.Angle lies between 0 and 180, so tan turns negative past 90 degrees;
                // clamping sends those angles to the flat branch.
                tan = Mathf.Max(0, tan);

                // Level water: depth is the volume spread over baseArea, the same at both ends.
                if (tan == 0)
                {
                    curL.Value = 2 * width;
                    curH1.Value = volume / baseArea;
                    curH2.Value = curH1.Value;
                }
                else
                {
                    // The outer bound equals thetaLToVolume at L = 2·width and the inner one
                    // equals it at L = width, so the search runs in [0, width] or [width,
                    // 2·width]; e.g. width 1, tan 1 and volume 2 exceed the inner bound π/4 and
                    // search [1, 2].
                    if (0.5f * baseArea * (tan * 2 * width) > volume)
                    {
                        //h >0
                        if (0.25f * baseArea * (tan * width) > volume)
                        {
                            //l<r
                            curL.Value = volumeAngleToL(volume, tan, 0f, width, width, 1000);
                        }
                        else
                        {
                            //l>=r
                            curL.Value = volumeAngleToL(volume, tan, width, 2 * width, width, 1000);
                        }
                    }
                    else
                    {
                        //h ==0
                        curL.Value = 2 * width;
                    }

                    if (curL.Value < 2 * width)
                    {
                        curH1.Value = 0;
                    }
                    else
                    {
                        // Volume left after the wedge is spread as uniform depth, e.g. width 1
                        // (baseArea π), tan 0.5 and volume 5 give a wedge of π and h1 about 0.59,
                        // so curH2 is 1 + 0.59 = 1.59.
                        var h1 = (volume - 0.5f * baseArea * curL.Value * tan) / baseArea;
                        curH1.Value = Mathf.Max(h1, 0);
                    }

                    curH2.Value = curL.Value * tan + curH1.Value;
                }
            }).AddTo(Disposer).AddTo(water.Disposer);

            // Drains while the surface is within 0.005 of the spill point; Mathf.SmoothStep clamps
            // t to 0..1 and eases it, so CalculateInterval 0.02 and flowOffset 0.005 give t 0.04,
            // a factor near 0.0047, about 0.47% of the volume per frame.
            Observable.EveryUpdate()
                      .Where(_ => water.ShapeChangeAvailable)
                      .Where(_ => water.gameObject.activeInHierarchy && flowOffset + 0.005f > 0)
                      .Subscribe(_ =>
            {
                var volume = water.Volume.Value;

                volume = Mathf.SmoothStep(volume, 0, water.CalculateInterval * (1f + ((flowOffset + 0.005f) * 100f)));

                water.Volume.Value = volume;

            }).AddTo(Disposer).AddTo(water.Disposer);

            // Each of the three properties triggers its own pass, so one solver run can rebuild
            // the mesh up to three times.
            curL.DistinctUntilChanged().Merge(curH2.DistinctUntilChanged()).Merge(curH1.DistinctUntilChanged()).Subscribe(f =>
            {
                // Empty or fully tipped water collapses every vertex onto the bottom height,
                // keeping its x and z.
                if (water.Volume.Value == 0 || water.DipAngle.Value >= 90)
                {
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        vertices[i] = new Vector3(verticesBackup[i].x, bottomHeight, verticesBackup[i].z);
                    }
                    waterMeshFilter.mesh.vertices = vertices;
                    return;
                }

                for (int i = 0; i < bottomVerticesWorld.Length; i++)
                {
                    bottomVerticesWorld[i] = water.transform.TransformPoint(bottomVertices[i]);
                }
                // nearLocal holds the world-highest bottom vertex and nearLocalVertical the
                // world-lowest, both in local space, so dir points from the low side toward the
                // high side.
                var far = bottomVerticesWorld.OrderByDescending(v => v.y).FirstOrDefault();
                var nearLocal = water.transform.InverseTransformPoint(far);
                var near = bottomVerticesWorld.OrderBy(v => v.y).FirstOrDefault();
                var nearLocalVertical = water.transform.InverseTransformPoint(near);

                var dir = (nearLocal - nearLocalVertical).normalized;

                for (int i = 0; i < vertices.Length; i++)
                {
                    // Only vertices on the rest top, within 1% of topHeight, are moved.
                    if (verticesBackup[i].y < topHeight * (topHeight > 0 ? 0.99f : 1.01f)) continue;

                    var h1 = curH1.Value;
                    var h2 = 0f;

                    var dirToPoint = vertices[i] - new Vector3(nearLocalVertical.x, vertices[i].y, nearLocalVertical.z);

                    // diff ends as curL minus the distance along dir from the lowest bottom point,
                    // so depth is curH2 at the low side and falls linearly to curH1 at distance
                    // curL; e.g. curL 2, curH1 0, curH2 1 and a vertex 0.5 along give h 0.75.
                    var diff = Vector3.Dot(dirToPoint, dir);

                    diff = curL.Value - diff;

                    if (diff > 0)
                    {
                        h2 = diff / curL.Value * (curH2.Value - curH1.Value);
                    }

                    h1 = h1 > 0 ? h1 : 0;
                    h2 = h2 > 0 ? h2 : 0;
                    var h = h1 + h2;
                    var flowHeight = flowPointLocal.y - bottomHeight;
                    // Depth is capped so the surface stays at or below the spill point in local
                    // space.
                    h = h < flowHeight ? h : flowHeight;
                    vertices[i] = new Vector3(verticesBackup[i].x, bottomHeight + h, verticesBackup[i].z);
                }

                waterMeshFilter.mesh.vertices = vertices;
            }).AddTo(Disposer).AddTo(water.Disposer);

            // Places WavePointNum sources evenly on a circle of half the mesh's largest horizontal
            // radius, e.g. 4 points and distance 2 give radius 1 at 0, 90, 180 and 270 degrees.
            var wavePoints = new Vector2[water.WavePointNum];
            var distance = verticesBackup.Select(v => Vector2.Distance(new Vector2(v.x, v.z), Vector2.zero)).Max();
            var angle = 0f;
            for (int i = 0; i < wavePoints.Length; i++)
            {
                var x = 0.5f * distance * Mathf.Cos(angle);
                var z = 0.5f * distance * Mathf.Sin(angle);
                wavePoints[i] = new Vector2(x, z);
                angle += (Mathf.PI * 2) / wavePoints.Length;
            }

            // isFlat gates the wave loop: the first height above 0.005 starts one interval loop,
            // and TakeWhile ends it on the tick after the height drops and the rest shape is
            // restored.
            var isFlat = true;
            water.WaveHeight.DistinctUntilChanged().Where(_ => water.gameObject.activeInHierarchy).Subscribe(wave =>
            {
                if (wave > 0.005f)
                {
                    if (isFlat)
                    {
                        var timer = 0f;
                        isFlat = false;
                        Observable.Interval(TimeSpan.FromSeconds(water.CalculateInterval)).Where(_ => water.gameObject.activeInHierarchy).TakeWhile(_ => !isFlat).Subscribe(x =>
                        {
                            timer += water.CalculateInterval;

                            for (int i = 0; i < vertices.Length; i++)
                            {
                                for (int j = 0; j < wavePoints.Length; j++)
                                {
                                    var dis = Vector2.Distance(wavePoints[j], new Vector2(verticesBackup[i].x, verticesBackup[i].z));
                                    // Only rest vertices at y exactly 0 within WaveRadius of a
                                    // source move; when several sources reach a vertex, the last
                                    // one in the array sets it rather than the heights adding up.
                                    if (dis > water.WaveRadius || verticesBackup[i].y != 0) continue;

                                    // angle2 maps distance 0..WaveRadius to 0..π, a phase offset
                                    // across each ripple that timer advances.
                                    var angle2 = (dis / water.WaveRadius) * Mathf.PI;

                                    vertices[i] = verticesBackup[i] + new Vector3(0, Mathf.Sin((angle2 + timer) * water.WaveSpeed) * water.WaveHeight.Value, 0);
                                }
                            }
                            waterMeshFilter.mesh.vertices = vertices;

                        }).AddTo(Disposer).AddTo(water.Disposer);
                    }
                }
                else
                {
                    if (!isFlat)
                    {
                        isFlat = true;
                        waterMeshFilter.mesh.vertices = verticesBackup;
                    }
                }
            }).AddTo(Disposer).AddTo(water.Disposer);

            // isRotating keeps a single spin loop alive; each tick eases RotateSpeed toward 0 and
            // writes it back, which re-enters the handler below, and once it is at most 0.1 the
            // flag drops and TakeWhile ends the loop.
            var isRotating = false;
            water.RotateSpeed.DistinctUntilChanged().Where(_ => water.gameObject.activeInHierarchy).Subscribe(speed =>
            {
                if (Mathf.Abs(speed) > 0.1f)
                {
                    if (!isRotating)
                    {
                        isRotating = true;
                        Observable.Interval(TimeSpan.FromSeconds(water.CalculateInterval)).Where(_ => water.gameObject.activeInHierarchy).TakeWhile(_ => isRotating).Subscribe(x =>
                        {
                            var speed2 = water.RotateSpeed.Value;
                            speed2 = Mathf.SmoothStep(speed2, 0, Time.deltaTime * water.RotateDrag);
                            speed2 = Mathf.Clamp(speed2, -water.MaxRotateSpeed, water.MaxRotateSpeed);
                            if (Mathf.Abs(speed2) > 0.01f)
                            {
                                // Transform.Rotate with a Vector3 turns about the local y axis by
                                // speed2 degrees each tick.
                                water.transform.Rotate(new Vector3(0, speed2, 0));
                            }
                            water.RotateSpeed.Value = speed2;

                        }).AddTo(Disposer).AddTo(water.Disposer);
                    }
                }
                else
                {
                    if (isRotating)
                    {
                        isRotating = false;
                    }
                }

            }).AddTo(Disposer).AddTo(water.Disposer);

        }).AddTo(Disposer);
    }

    /// <summary>
    /// Linear scan from min in (max - min)/iterations steps, returning the first L whose volume is
    /// within accuracy of the target, or about max when none is, e.g. [1, 2] with 1000 iterations
    /// steps by 0.001.
    /// </summary>
    private float volumeAngleToL(float volume, float tan, float min, float max, float r, int iterations = 100, float accuracy = 0.0001f)
    {
        float theta = 0;
        float needVolume = 0;
        float value = min;            // L
        float amount = (max - min) / iterations;
        for (int i = 0; i < iterations; i++)
        {
            theta = lToTheta(value, r);
            needVolume = thetaLToVolume(value, theta, r, tan);
            if (Mathf.Abs(volume - needVolume) < accuracy)
                return value;
            value += amount;
        }
        return value;
    }

    /// <summary>
    /// Central angle of the circle segment cut at distance |l - r| from the centre: l = 0 gives 0,
    /// l = r gives π; callers keep l within [0, 2r], so the Acos argument stays within 1.
    /// </summary>
    private float lToTheta(float l, float r)
    {
        return 2 * Mathf.Acos(Mathf.Abs(l - r) / r);
    }

    private float thetaLToVolume(float l, float theta, float r, float tan)
    {
        var S = 1.0f;

        // Past the centre, the larger part of the circle is used, so l = 2r, where theta is 0,
        // gives π·sqrt(r).
        if (l > r)
        {
            S = 0.5f * Mathf.Sqrt(r) * (2 * Mathf.PI - theta + Mathf.Sin(theta));
        }
        else
        {
            S = 0.5f * Mathf.Sqrt(r) * (theta - Mathf.Sin(theta));
        }

        // Volume is half the section area times l times the rise per unit length, e.g. r 1, l 1,
        // tan 1 give theta π, S π/2 and volume about 0.785.
        return 0.5f * S * l * tan;
    }
}

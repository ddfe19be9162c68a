/*
 * Replaces Unity's built-in gravity with a scaled gravity for each body. Entities with both a
 * GravityScaleComponent and a Rigidbody get built-in gravity turned off on entry, and their
 * components are appended to two parallel lists. FixedUpdate pushes each body by Physics.gravity
 * times its scale. OnDisable turns built-in gravity back on and clears the lists.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class GravitySystem : SystemBehaviour
{
    private Group ScaledBodies;

    /// <summary>
    /// Kept at the same indices as ScaledBodies.Entities, so the i-th entries belong to the i-th
    /// entity.
    /// </summary>
    private List<GravityScaleComponent> gravityScaleComponents = new List<GravityScaleComponent>();
    private List<Rigidbody> rigidbodies = new List<Rigidbody>();

    public override void Initialize(
        IEventSystem eventSystem,
        IPoolManager poolManager,
        GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        ScaledBodies = CreateGroup(typeof(GravityScaleComponent), typeof(Rigidbody));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Pre-remove runs while the entity is still in the group, so IndexOf finds the slot to
        // drop from both lists.
        ScaledBodies.OnPreRemove().Subscribe(entity =>
        {
            var index = ScaledBodies.Entities.IndexOf(entity);
            gravityScaleComponents.RemoveAt(index);
            rigidbodies.RemoveAt(index);
        }).AddTo(Disposer);

        ScaledBodies.OnAdd().Subscribe(entity =>
        {
            var gravityScale = entity.GetComponent<GravityScaleComponent>();
            var body = entity.GetComponent<Rigidbody>();

            gravityScaleComponents.Add(gravityScale);
            rigidbodies.Add(body);

            // Turned off so the body is not pulled twice, once by Unity and once by FixedUpdate
            // below.
            body.useGravity = false;
        }).AddTo(Disposer);
    }

    void FixedUpdate()
    {
        for (var i = 0; i < ScaledBodies.Entities.Count; i++)
        {
            if (rigidbodies[i] != null)
            {
                // Acceleration mode ignores mass. A scale of 0.5 gives half of Physics.gravity, 0
                // gives none, and -1 pushes the body upward.
                rigidbodies[i].AddForce(Physics.gravity * gravityScaleComponents[i].Scale.Value, ForceMode.Acceleration);
            }
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();

        for (var i = 0; i < ScaledBodies.Entities.Count; i++)
        {
            if (rigidbodies[i] != null)
            {
                rigidbodies[i].useGravity = true;
            }
        }

        gravityScaleComponents.Clear();
        rigidbodies.Clear();
    }
}

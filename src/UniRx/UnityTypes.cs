/*
 * Declares closed, non-generic ReactiveProperty subclasses for specific value types, each marked
 * Serializable so it can be declared as a serialized field. Every class follows one pattern: a
 * parameterless constructor that leaves Value at its type's default, null for reference types, and
 * one that passes an initial value to the base. Subscribers get the current value on subscribe and
 * are notified again only when a new value differs.
 */
using System;
using AlphaECS;
using UnityEngine;
#pragma warning disable 1591

namespace UniRx
{
    /// <summary>
    /// Setting Value to the GameObject it already holds raises no notification, because
    /// ReactiveProperty skips values equal to the current one.
    /// </summary>
    [Serializable] public class GameObjectReactiveProperty : ReactiveProperty<GameObject> { public GameObjectReactiveProperty() {} public GameObjectReactiveProperty(GameObject initialValue) : base(initialValue) {} }
    [Serializable] public class TransformReactiveProperty : ReactiveProperty<Transform> { public TransformReactiveProperty() {} public TransformReactiveProperty(Transform initialValue) : base(initialValue) {} }
    /// <summary>
    /// Holds an IEntity reference; two different entity instances count as different values unless
    /// the entity type defines equality otherwise.
    /// </summary>
    [Serializable] public class EntityReactiveProperty : ReactiveProperty<IEntity> { public EntityReactiveProperty() {} public EntityReactiveProperty(IEntity initialValue) : base(initialValue) {} }
    [Serializable] public class CameraTargetReactiveProperty : ReactiveProperty<CameraTarget> { public CameraTargetReactiveProperty() {} public CameraTargetReactiveProperty(CameraTarget initialValue) : base(initialValue) {} }
    /// <summary>
    /// Carries a component reference, so subscribers hear only when a different
    /// MovableTargetComponent instance is assigned, not when the held component's own fields
    /// change.
    /// </summary>
    [Serializable] public class MovableTargetReactiveProperty : ReactiveProperty<MovableTargetComponent> { public MovableTargetReactiveProperty() {} public MovableTargetReactiveProperty(MovableTargetComponent initialValue) : base(initialValue) {} }
    [Serializable] public class HeaterComponentReactiveProperty : ReactiveProperty<HeaterComponent> { public HeaterComponentReactiveProperty() {} public HeaterComponentReactiveProperty(HeaterComponent initialValue) : base(initialValue) {} }
    [Serializable] public class GlobalInventoryReactiveProperty : ReactiveProperty<GlobalInventoryPreference> { public GlobalInventoryReactiveProperty() { } public GlobalInventoryReactiveProperty(GlobalInventoryPreference initialValue) : base(initialValue) { } }
    [Serializable] public class LanguageReactiveProperty : ReactiveProperty<LanguagePreference> { public LanguageReactiveProperty() { } public LanguageReactiveProperty(LanguagePreference initialValue) : base(initialValue) { } }
    [Serializable] public class DataProxyPreferenceReactiveProperty : ReactiveProperty<DataProxy> { public DataProxyPreferenceReactiveProperty() { } public DataProxyPreferenceReactiveProperty(DataProxy initialValue) : base(initialValue) { } }

    /// <summary>
    /// Same two-constructor pattern; a new type added here needs both constructors to allow empty
    /// and seeded creation.
    /// </summary>
    [Serializable] public class EnablerPreferenceReactiveProperty : ReactiveProperty<EnablerPreference> { public EnablerPreferenceReactiveProperty() { } public EnablerPreferenceReactiveProperty(EnablerPreference initialValue) : base(initialValue) { } }

    [Serializable] public class ConstraintReactiveProperty : ReactiveProperty<Constraint> { public ConstraintReactiveProperty() { } public ConstraintReactiveProperty(Constraint initialValue) : base(initialValue) { } }

    [Serializable] public class BarbecueToolTypeReactiveProperty : ReactiveProperty<BarbecueToolType> { public BarbecueToolTypeReactiveProperty() { } public BarbecueToolTypeReactiveProperty(BarbecueToolType initialValue) : base(initialValue) { } }
}

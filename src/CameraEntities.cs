/*
 * Groups camera entities that have a PhysicsRaycaster, a CameraComponent and a Unity Camera. No
 * predicate is added, only the three required component types.
 */
using System;
using System.Collections.Generic;
using AlphaECS;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraEntities : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(PhysicsRaycaster),
            typeof(CameraComponent),
            typeof(Camera)
        };
        
        base.Initialize(eventSystem, poolManager);
    }
}

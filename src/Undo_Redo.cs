/*
 * Serializable records that pair a step and stage with a game object and a destroy flag, or with a
 * list of inventory names.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System;

[Serializable]
public class UndoObject
{
    public StepStage State;
    public GameObject Target;
    public bool IsDestroy;

    public UndoObject(StepStage state, GameObject target, bool isDestroy = true)
    {
        this.State = state;
        this.Target = target;
        this.IsDestroy = isDestroy;
    }
}

[Serializable]
public class UndoInventories
{
    public StepStage State;
    public List<string> Inventories = new List<string>();

    public UndoInventories(StepStage state, List<string> inventories)
    {
        this.State = state;
        // Stores the passed list itself, replacing the initializer's empty list.
        this.Inventories = inventories;
    }
}

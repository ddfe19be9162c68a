/*
 * Asset listing EnablableCommand entries, each of which names an EnablableType, the animator
 * command to send it and a delay range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SubjectNerd.Utilities;

[CreateAssetMenu(menuName = "EnablerPreference")]
public class EnablerPreference : ScriptableObject
{
    [Reorderable]
    public List<EnablableCommand> Enablables;
}

[Serializable]
public class EnablableCommand
{
    public EnablableType Type;
    public AnimatorCommands Command;
    /// <summary>
    /// Stored exactly as the constructor receives it; nothing here reads it or checks that x is no
    /// greater than y.
    /// </summary>
    public Vector2 DelayMinMax;

    public EnablableCommand(EnablableType type, AnimatorCommands command, Vector2 delayMinMax)
    {
        Type = type;
        Command = command;
        DelayMinMax = delayMinMax;
    }
}

/*
 * Carries one flag, set at construction, reporting whether the cleaning is finished.
 */
using UnityEngine;

public class CleaningEvent
{
    public bool IsFinished;

    public CleaningEvent(bool isFinished)
    {
        IsFinished = isFinished;
    }
}

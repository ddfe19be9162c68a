/*
 * Carries one flag, set at construction, telling whether customers remain.
 */
using UnityEngine;

public class FinishedFeedingCycleEvent
{
    public bool CustomersRemaining;

    public FinishedFeedingCycleEvent(bool customersRemaining)
    {
        CustomersRemaining = customersRemaining;
    }
}

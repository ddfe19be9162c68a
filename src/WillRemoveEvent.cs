/*
 * Event payloads: WillRemoveEvent carries GameObject arrays to remove and to keep;
 * RemoveCacheEvent carries nothing.
 */
using UnityEngine;

public class WillRemoveEvent
{
    public WillRemoveEvent
    (
        GameObject[] willRemove,
        GameObject[] willStay
    )
    {
        this.WillRemove = willRemove;
        this.WillStay = willStay;
    }

    public GameObject[] WillRemove;
    public GameObject[] WillStay;
}

public class RemoveCacheEvent
{
}

/*
 * Every frame, copies the target's world position and rotation onto this transform; it does
 * nothing while Target is null or destroyed.
 */
using UnityEngine;

public class FollowerComponent : MonoBehaviour
{
    public GameObject Target;

    void Update()
    {
        if (Target != null)
        {
            transform.position = Target.transform.position;
            transform.rotation = Target.transform.rotation;
        }
    }
}

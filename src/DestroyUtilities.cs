using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class DestroyUtilities
{
    /// <summary>
    /// Destroys the objects one a frame, or one every interval seconds, so a large pool does not
    /// stall a single frame. Run it as a coroutine; objects already destroyed are skipped.
    /// </summary>
    public static IEnumerator Destroy(this List<GameObject> gameObjects, float interval = 0f)
    {
        foreach (var gameObject in gameObjects)
        {
            if (gameObject != null)
            {
                Object.Destroy(gameObject);
            }
            yield return interval > 0f ? new WaitForSeconds(interval) : null;
        }
    }

    public static IEnumerator Destroy(this List<List<GameObject>> pools, float interval = 0f)
    {
        return Destroy(pools.SelectMany(pool => pool).ToList(), interval);
    }
}

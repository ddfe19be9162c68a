using System.Collections.Generic;
using System.Linq;

public static class SceneUtilities
{
    /// <summary>
    /// Paths of the scenes in current that next does not hold, so moving from one setup to the
    /// other leaves the shared scenes loaded.
    /// </summary>
    public static IEnumerable<string> GetScenesToUnload(MultiSceneSetup current, MultiSceneSetup next)
    {
        return current.Setups.Select(s => s.path).Except(next.Setups.Select(s => s.path));
    }
}

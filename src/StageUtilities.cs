/*
 * Extension method that turns a Stage value into a string through a fixed lookup table.
 */
using System.Collections.Generic;

public static class StageUtilities {
    private static Dictionary<Stage, string> IDStringTable = new Dictionary<Stage, string> {
        { Stage.Stage1, "Stage1" },
        { Stage.Stage2, "Stage2" },
        { Stage.Stage3, "Stage3" },
        { Stage.Stage4, "Stage4" },
        { Stage.Stage5, "Stage5" },
        { Stage.Any, "Any" },
    };

    /// <summary>
    /// The Dictionary indexer throws KeyNotFoundException for any Stage value that is not in the
    /// table.
    /// </summary>
    public static string AsString(this Stage value) {
        return IDStringTable[value];
    }
}

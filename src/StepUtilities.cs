/*
 * Extension method that turns a Step value into a string through a fixed lookup table.
 */
using System.Collections.Generic;

public static class StepUtilities {
    private static Dictionary<Step, string> IDStringTable = new Dictionary<Step, string> {
        { Step.None, "None" },
        { Step.Step1, "Step1" },
        { Step.Step2, "Step2" },
        { Step.Step3, "Step3" },
        { Step.Step4, "Step4" },
        { Step.Any, "Any" },
    };

    /// <summary>
    /// The indexer throws KeyNotFoundException if the Step value has no entry in the table.
    /// </summary>
    public static string AsString(this Step value) {
        return IDStringTable[value];
    }
}

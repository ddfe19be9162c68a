using DRATEREX.Base.Data;
using DRATEREX.Deploy.Runtime;
using UnityEngine;

/// <summary>
/// The SDK's log. It writes only in test mode, which the build's runtime settings turn on with
/// baseForceTestModeOn=true.
/// </summary>
public static class DPLogger
{
    public static void Log(string message)
    {
        if (IsTestModeOn())
        {
            Debug.Log(message);
        }
    }

    private static bool IsTestModeOn()
    {
        string value;
        return new RuntimeSettingsLoader().GetValue(DPBaseRuntimeKeysData.baseForceTestModeOn, out value) && value == "true";
    }
}

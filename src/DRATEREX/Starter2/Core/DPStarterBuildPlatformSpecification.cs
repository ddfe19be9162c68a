using System;
using DRATEREX.Deploy.Platforms;
using UnityEngine;

namespace DRATEREX.Starter2.Core
{
    /// <summary>
    /// Runs the steps the build's platform needs before the intro plays, then raises
    /// OnProcessBuildPlatformPostSteps. No platform of this build has such a step.
    /// </summary>
    public class DPStarterBuildPlatformSpecification : MonoBehaviour
    {
        public event Action OnProcessBuildPlatformPostSteps;

        public void Initialize()
        {
            DPStarterLogHelper.Log("Build platform: " + BuildChecker.GetPlatform().Name);
            OnProcessBuildPlatformPostSteps?.Invoke();
        }
    }
}

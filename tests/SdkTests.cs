using System.Collections.Generic;
using AlphaECS;
using DRATEREX.Base;
using DRATEREX.Base.GameSettings;
using DRATEREX.IAP;
using UniRx;
using UnityEngine;
using Xunit;

public class SdkTests
{
    [Fact]
    public void TheStartLaunchesTheSdkAndTheGameHearsIt()
    {
        var launched = new List<int>();
        GameStart.Compose(StartTests.DataFolder(), container =>
            GameStart.SystemOf<StreamSystem>().UtilitiesAndModulesStream.Subscribe(_ => launched.Add(Time.frameCount)));
        EngineHost.Run(10);

        Assert.NotNull(GameObject.Find("DPBase"));
        Assert.Single(launched);
        Assert.IsType<IAPListener>(IAP.Listener);
        Assert.Equal("Vegetarian", DPGameSettingsController.CustomToggleText);
    }
}

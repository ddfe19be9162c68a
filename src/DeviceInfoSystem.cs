/*
 * Shows device hardware facts and the current quality performance setting in messageText. The text
 * is built at Initialize and rebuilt whenever Performance changes to a new value. A single
 * StringBuilder is reused, cleared before each build, then copied into the text field.
 */
using System;
using System.Linq;
using System.Text;
using AlphaECS;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class DeviceInfoSystem : AlphaECS.Unity.SystemBehaviour
{
    [Inject]
    QualitySettingsSystem QualitySettingsSystem { get; set; }

    public Text messageText;

    StringBuilder info = new StringBuilder();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        SetTexts();
    }

    public override void OnEnable()
    {
        base.OnEnable();

        QualitySettingsSystem.Performance.DistinctUntilChanged().Subscribe(_ => {
            SetTexts();
        }).AddTo(Disposer);
    }

    /// <summary>
    /// Appends a "label:value" line only when given exactly two strings; any other count appends
    /// nothing.
    /// </summary>
    void GetMessage(params string[] str)
    {
        if (str.Count() == 2) {
            info.AppendLine(str[0] + ":" + str[1]);
        }
    }

    void SetTexts()
    {
        messageText.text = string.Empty;

        // Empties the shared builder so repeated calls do not stack up old lines.
        info.Remove(0, info.Length);

        GetMessage("Device Model", UnityEngine.SystemInfo.deviceModel);
        GetMessage("System Memory Size", UnityEngine.SystemInfo.systemMemorySize.ToString());
        GetMessage("Graphics Device Name", UnityEngine.SystemInfo.graphicsDeviceName);
        GetMessage("Graphics Device Type", UnityEngine.SystemInfo.graphicsDeviceType.ToString());
        GetMessage("Graphics Device Version", UnityEngine.SystemInfo.graphicsDeviceVersion);
        GetMessage("Graphics Memory Size", UnityEngine.SystemInfo.graphicsMemorySize.ToString());
        GetMessage("Processor Count", UnityEngine.SystemInfo.processorCount.ToString());
        // Reads the injected QualitySettingsSystem, so it must already be injected when Initialize
        // calls SetTexts.
        GetMessage("Quality Settings", this.QualitySettingsSystem.Performance.Value.ToString());

        messageText.text = info.ToString();
    }
}

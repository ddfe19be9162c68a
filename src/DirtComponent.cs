using UnityEngine;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// 油渍使用的组件
/// </summary>
public class DirtComponent : ComponentBehaviour
{
    /// <summary>
    /// 是否变脏
    /// </summary>
    public BoolReactiveProperty IsDirty;
}

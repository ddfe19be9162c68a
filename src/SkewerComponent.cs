using AlphaECS.Unity;
using UniRx;

/// <summary>
/// 烧烤区域翻炒组件
/// </summary>
public class SkewerComponent : ComponentBehaviour
{

}

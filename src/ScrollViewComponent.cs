/*
 * Holds the grid layout group that arranges the scroll view's items.
 */
using UnityEngine;
using UnityEngine.UI;
using AlphaECS.Unity;

public class ScrollViewComponent : ComponentBehaviour
{
    // 排列方式定义[一行几个、高度、宽度]
    public GridLayoutGroup GridLayoutGroup;
}

/*
 * Holds reactive blender and overlay colours, a fixed overlay tint for each cooking method and a
 * slice colour.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

/// <summary>
/// 用于存放食物被粉碎后的颜色
/// 用于存放食物被加工后的颜色
/// </summary>
public class ColorComponent : ComponentBehaviour
{
    public ColorReactiveProperty BlenderColor = new ColorReactiveProperty();

    public ColorReactiveProperty OverlayColor = new ColorReactiveProperty();

    // 加工后的颜色值
    public Color BoiledOverlayColor = new Color(0.7f, 0.7f, 0.7f);

    public Color SteamedOverlayColor = new Color(0.7f, 0.7f, 0.7f);

    /// <summary>
    /// Grilled and fried tints (0.4) are darker than boiled and steamed (0.7), and burnt is darkest
    /// (0.3). The three-argument Color constructor sets alpha to 1.
    /// </summary>
    public Color GrilledOverlayColor = new Color(0.4f, 0.4f, 0.4f);

    public Color FriedOverlayColor = new Color(0.4f, 0.4f, 0.4f);

    public Color BurntOverlayColor = new Color(0.3f, 0.3f, 0.3f);

    /// <summary>
    /// 切片颜色值
    /// </summary>
    public Color SliceColor;
}

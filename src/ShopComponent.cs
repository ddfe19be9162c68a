/*
 * Holds one DataProxy reference named ShopItem.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class ShopComponent : AlphaECS.Unity.ComponentBehaviour
{
    public DataProxy ShopItem;
}

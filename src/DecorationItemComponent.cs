/*
 * Item data for a decoration: level, a price defaulting to zero, prefab, icon, price text and star
 * objects.
 */
using UnityEngine;
using UnityEngine.UI;

using AlphaECS;
using AlphaECS.Unity;

public class DecorationItemComponent : ComponentBehaviour
{
	public	int					ItemLevel;
	public	int					Price			= 0;
	public	GameObject			ItemPrefab;
	public	Image				ItemIcon;
	public	Text				CoinPrice;
	public	GameObject[]		Stars;
}

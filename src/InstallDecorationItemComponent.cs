/*
 * Data for installing a decoration: an install prefab, item level, a price defaulting to zero,
 * item prefab, and icon sprite.
 */
using UnityEngine;
using UnityEngine.UI;

using AlphaECS;
using AlphaECS.Unity;

public class InstallDecorationItemComponent : ComponentBehaviour
{
	public 	GameObject			InstallPrefab;

	public	int					ItemLevel;
	public	int					Price		= 0;
	public	GameObject			ItemPrefab;
	public	Sprite				IconSprite;
}

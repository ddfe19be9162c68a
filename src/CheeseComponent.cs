/*
 * Holds cheese prefabs, sprite prefab choices, an added flag and a count.
 */
using AlphaECS.Unity;
using UnityEngine;

public class CheeseComponent : ComponentBehaviour
{
	public GameObject CheesePrefab;
	
	public GameObject[] CheeseSpritePrefabs;

	public bool IsAdded;

	public int CheeseCount;
}

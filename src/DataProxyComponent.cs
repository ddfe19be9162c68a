/*
 * Attaches a DataProxy reference, named Preference, to an entity.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

public class DataProxyComponent : ComponentBehaviour
{
	public	DataProxy	Preference;
}

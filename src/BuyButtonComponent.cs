/*
 * Empty marker component; its presence alone tags an entity.
 */
using UnityEngine;
using UnityEngine.UI;

using AlphaECS;
using AlphaECS.Unity;

public class BuyButtonComponent : ComponentBehaviour
{
}

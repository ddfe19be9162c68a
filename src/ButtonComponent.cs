/*
 * Tags a UI button entity with the ButtonID it represents.
 */
using UnityEngine;
using UnityEngine.UI;

using AlphaECS;
using AlphaECS.Unity;

public class ButtonComponent : ComponentBehaviour
{
	public ButtonID		ID;
}

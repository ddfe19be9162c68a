/*
 * Empty marker component with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

using AlphaECS;
using AlphaECS.Unity;

public class ConfirmBuyButtonComponent : ComponentBehaviour
{
}

using UnityEngine;
using AlphaECS.Unity;


/// <summary>
/// IAP confirmation panel.
/// </summary>
public class IAPConfirmationPanel : ComponentBehaviour
{

}

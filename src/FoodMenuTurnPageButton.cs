using UnityEngine;
using AlphaECS.Unity;
using UnityEngine.EventSystems;
using UniRx;
/// <summary>
/// Food menu turn page button.
/// </summary>
public class FoodMenuTurnPageButton : ComponentBehaviour
{
    /// <summary>
    /// Number of pages turned per press. The sign gives the direction.
    /// </summary>
    public int PagesToTurn;
}

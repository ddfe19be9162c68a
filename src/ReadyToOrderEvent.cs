using AlphaECS.Unity;
using Inertia;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Marker event with no data.
/// </summary>
public class ReadyToOrderEvent
{

}

/*
 * Empty event type that carries no data beyond its type.
 */
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class ReadyToOrderEvent
{

}

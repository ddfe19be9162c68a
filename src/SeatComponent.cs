/*
 * Gives a seat its index, anchors for the customer, portrait camera, plate and coin, and heart
 * particles.
 */
using AlphaECS;
using AlphaECS.Unity;

using UnityEngine;

using UniRx;

public class SeatComponent : ComponentBehaviour
{
	public	int				Index;
	public	Transform		CustomerTransform;
	public	Transform		PortraitCameraAnchor;
	public	Transform		PlateAnchor;
	public	Transform		CoinAnchor;
	public ParticleSystem HeartParticles;
}

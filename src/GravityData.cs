/*
 * Pairs a gravity scale component with a stored original scale and a disposable.
 */
using System;
using UnityEngine;

public class GravityData
{
	public GravityScaleComponent GravityScale;
	public float OriginGravityScale;
	public IDisposable Disposer;

	public GravityData(GravityScaleComponent gravityScale)
	{
		GravityScale = gravityScale;
	}
}

/*
 * Delayed callbacks: WaitSeconds returns an int, the same type Stop takes.
 */
using System;

namespace DRATEREX.IAP.Overlay
{
	public interface IScheduler
	{
		int WaitSeconds(float seconds, Action onTimeOver);

		void Stop(int id);
	}
}

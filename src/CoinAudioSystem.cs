using System;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// Plays the coin sound for as long as the collected coins are flying.
/// </summary>
public class CoinAudioSystem : SystemBehaviour
{
	public override void OnEnable()
	{
		base.OnEnable();

		EventSystem.OnEvent<CoinsCollectedEvent>().Subscribe(e => {

			// Play coin sound
			EventSystem.Publish(new AudioEvent {
				EventName = "coins",
				Options = new AudioOptions() {
					PlayType = PlayType.Play,
					PlayDuringFade = true
				}
			});

			// Calculate the duration of coin sound to play
			var timeToStop = e.TweenDuration + ((e.Amount - 1) * e.TweenInterval);
			
			// Stop coin sound after duration
			Observable.Timer(TimeSpan.FromSeconds(timeToStop)).Subscribe(_ => {
				EventSystem.Publish(new AudioEvent { EventName = "coins", Options = new AudioOptions { PlayType = PlayType.Stop } });
			}).AddTo(Disposer);

		}).AddTo(Disposer);
	}
}

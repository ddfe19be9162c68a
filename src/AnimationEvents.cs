/*
 * Receives animation event callbacks on an animated object. Named groups of particle systems are
 * restarted or stopped, and audio or raw animation events are republished through the event system
 * with the object's Animator attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AlphaECS.Unity;

[Serializable]
public class ParticleEvent
{
    public string ParticleName;
    public List<ParticleSystem> ParticleSystems;
}

public class AnimationEvents : ComponentBehaviour
{
	public List<ParticleEvent> ParticleEvents = new List<ParticleEvent>();
	public string AudioPrefix;
	public string AudioSuffix;


	public void PlayParticles(string particles)
	{
		// Only the first group with a matching name is used; an unknown name does nothing.
		var match = ParticleEvents.ToList().FirstOrDefault(n => n.ParticleName == particles);
		if (match != null) {
			match.ParticleSystems.ForEach(p => {
				// Activates the object and stops it before playing, so the effect restarts from
				// the beginning even if it is already running.
				p.gameObject.SetActive(true);
	            p.Stop();
				p.Play();
			});
			
		}
	}


	public void StopParticles (string particles)
	{
	    var match = ParticleEvents.ToList().FirstOrDefault(n => n.ParticleName == particles);
	    if (match != null)
	    {
	        match.ParticleSystems.ForEach(p => { p.Stop(); });
        }
	}

	public void PlayAudio(AnimationEvent animationEvent)
	{
		var proxy = animationEvent.objectReferenceParameter as AudioOptionsProxy;
		// The event name is prefix + string parameter + suffix; default options are used when the
		// object parameter is not an AudioOptionsProxy.
		EventSystem.Publish(new AudioEvent {
			EventName = AudioPrefix + animationEvent.stringParameter + AudioSuffix,
			Options = proxy != null ? proxy.AudioOptions : new AudioOptions(),
			Target = GetComponent<Animator>()
		});
	}

	public void PublishEvent(AnimationEvent animationEvent)
	{
		var animator = GetComponent<Animator>();
		EventSystem.Publish(new AnimationEventProxy(animator, animationEvent));
	}
}

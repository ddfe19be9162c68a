/*
 * Carries an event name, audio options and a target Animator through plain settable properties,
 * with no constructor logic.
 */
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;

public class AudioEvent {
    public string EventName { get; set; }
    public AudioOptions Options { get; set; }
    public Animator Target { get; set; }
}

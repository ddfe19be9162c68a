/*
 * Holds a CameraTargetTag marked EnumMask so it is edited as a set of flags, plus a sequence
 * delegate and its options.
 */
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;
using DG.Tweening;

public class LightTarget : AlphaECS.Unity.ComponentBehaviour
{
    [EnumMask]
    public CameraTargetTag CameraTargetTag;
    public SequenceDelegate SequenceDelegate;
    public SequenceOptions SequenceOptions;
}

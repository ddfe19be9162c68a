/*
 * Abstract base for camera sequence assets, adding nothing to SequenceDelegate.
 */
using AlphaECS;
using DG.Tweening;

public abstract class CameraSequence : SequenceDelegate
{

}

/*
 * Wraps an AudioOptions value in an asset created from the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Audio Options")]
public class AudioOptionsProxy : ScriptableObject
{
    public AudioOptions AudioOptions;
}

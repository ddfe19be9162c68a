/*
 * Asset holding an ordered list of Enablable entries that can be reordered in the editor.
 */
using System.Collections.Generic;
using UnityEngine;
using SubjectNerd.Utilities;

[CreateAssetMenu(menuName = "EnablablePreference")]
public class EnablablePreference : ScriptableObject
{
    [Reorderable]
    public List<Enablable> Types;
}

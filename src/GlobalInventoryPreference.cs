/*
 * Asset holding an editor-reorderable list of FoodType values, empty unless filled in the
 * inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using SubjectNerd.Utilities;

[CreateAssetMenu(menuName = "GlobalInventoryPreference")]
public class GlobalInventoryPreference : ScriptableObject {
    [Reorderable]
    public List<FoodType> FoodTypes = new List<FoodType>();
}

/*
 * Asset holding a single prefab reference that is set in the editor.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "CustomPreferences/InventoryPreference")]
public class InventoryPreference : ScriptableObject {
    public GameObject Prefab;
}

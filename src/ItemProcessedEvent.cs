/*
 * Empty class with no members; only its type carries meaning.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class ItemProcessedEvent {
}

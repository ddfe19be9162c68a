/*
 * Empty MonoBehaviour with no fields or methods; its presence is its only data.
 */
using UnityEngine;
public class DraggableComponent : MonoBehaviour
{

}

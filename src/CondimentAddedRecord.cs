/*
 * Plain record holding one GameObject target, set by its constructor.
 */
using UnityEngine;

public class CondimentAddedRecord
{
	public GameObject Target;
	public CondimentAddedRecord(GameObject target) { this.Target = target; }
}

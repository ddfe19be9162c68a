/*
 * Empty event type whose constructor takes no data and sets nothing.
 */
using UnityEngine;

public class CheckInContainerEvent {
	public CheckInContainerEvent() {
	}
}

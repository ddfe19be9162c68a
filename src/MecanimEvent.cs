/*
 * A StateMachineBehaviour with no members or overrides of its own.
 */
using UnityEngine;

public class MecanimEvent : StateMachineBehaviour
{
}

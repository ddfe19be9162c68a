/*
 * Declares a pot system with no behavior beyond its base class.
 */
using AlphaECS.Unity;

public class PotSystem : SystemBehaviour
{
}

/*
 * Marks an entity as a pot and holds no data of its own.
 */
using AlphaECS.Unity;

public class PotComponent : ComponentBase
{

}

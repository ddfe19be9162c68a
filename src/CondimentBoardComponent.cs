/*
 * Empty marker component; having it is all that distinguishes the entity.
 */
using AlphaECS;
using AlphaECS.Unity;

public class CondimentBoardComponent : ComponentBehaviour 
{

}

// Stand-in for AlphaECS's ISystem: what every system is, as the game's sequences receive it.
namespace AlphaECS
{
    public interface ISystem
    {
    }
}

/*
 * Enumerates the behavior states named for fighters.
 */
namespace TentacleUprising
{
    public enum FighterState
    {
        Patrol,
        Swoop,
        Tailgate,
        Evade
    }
}

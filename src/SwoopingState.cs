/*
 * Two stages of a swoop: diving in, then retreating.
 */
namespace TentacleUprising
{
    public enum SwoopingState
    {
        Diving,
        Retreat
    }
}

/*
 * Three quality levels, low to high, used by renderer settings.
 */
namespace TentacleUprising
{
    public enum DetailLevel
    {
        Low,
        Medium,
        High
    }
}

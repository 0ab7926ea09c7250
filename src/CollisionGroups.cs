namespace TentacleUprising
{
    /// <summary>
    /// Collision groups of the ship: it sits in group 3, which landmasses and enemy bullets test,
    /// and tests group 1, the enemy bullets.
    /// </summary>
    public static class CollisionGroupHandle
    {
        public const int Player = 3;
        public const int Enemy = 1;
    }

    /// <summary>
    /// Collision group of the enemies, the one Enemy.cs sets and player bullets test.
    /// </summary>
    public enum CollisionHandles
    {
        Enemy = 2
    }
}

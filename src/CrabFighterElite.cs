/*
 * Fighter subtype with CrabFighter's speed but 600 health, and with the inherited m_fireRate and
 * m_fireChance halved.
 */
namespace TentacleUprising
{
    using Microsoft.Xna.Framework.Graphics;

    public class CrabFighterElite : Fighter
    {
        public CrabFighterElite(Model[] Models, Texture[] textures, string[] effects) : base(Models, textures, effects)
        {
            this.m_fireRate /= 2;
            this.m_fireChance /= 2;
            this.MaxSpeed = 0.4f;
            this.Health = 600;
        }
    }
}

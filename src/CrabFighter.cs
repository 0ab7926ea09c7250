/*
 * Fighter subtype that sets MaxSpeed to 0.4 and Health to 300 on construction.
 */
namespace TentacleUprising
{
    using Microsoft.Xna.Framework.Graphics;

    public class CrabFighter : Fighter
    {
        public CrabFighter(Model[] Models, Texture[] textures, string[] effects) : base(Models, textures, effects)
        {
            this.MaxSpeed = 0.4f;
            this.Health = 300;
        }
    }
}

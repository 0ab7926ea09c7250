/*
 * Defines a renderable entity that skips orientation calculation and takes no part in collision;
 * everything else comes from RenderableEntity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    public class Cockpit : RenderableEntity
    {
        public Cockpit(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            CalculateOrientation = false;
            EnableCollision = false;
        }
    }
}

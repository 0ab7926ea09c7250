/*
 * Renderable entity that turns off orientation calculation and collision at construction, so it is
 * drawn without taking part in collisions.
 */
namespace TentacleUprising
{
    using Microsoft.Xna.Framework.Graphics;

    public class TentacleStick : RenderableEntity
    {
        public TentacleStick(Model[] Models, Texture[] textures, string[] effects) : base(Models, textures, effects)
        {
            CalculateOrientation = false;
            EnableCollision = false;
        }
    }
}

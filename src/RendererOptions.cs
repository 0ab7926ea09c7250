/*
 * Renderer settings: detail levels for shadows, lighting and toon shading, plus glow, fullscreen
 * and display mode.
 */
namespace TentacleUprising
{
    using Microsoft.Xna.Framework.Graphics;

    public struct RendererOptions
    {
        public DetailLevel ShadowDetail;
        public bool Glow;
        public DetailLevel LightingDetail;
        public DetailLevel ToonDetail;
        public bool Fullscreen;
        public DisplayMode DisplayMode;
    }
}

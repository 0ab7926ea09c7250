/*
 * Contract for objects that hand the renderer a RenderEntry to draw.
 */
namespace TentacleUprising
{
    public interface IRenderable
    {
        RenderEntry Render();
    }
}

/*
 * An empty class whose only member is a parameterless constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    public class Resource
    {
        public Resource()
        {
        }
    }
}

/*
 * Declares an Octree type with an empty constructor and no state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TentacleUprising
{
    public class Octree
    {

        public Octree()
        {

        }
    }
}

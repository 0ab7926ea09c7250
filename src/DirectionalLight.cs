using Microsoft.Xna.Framework;

namespace TentacleUprising {
    /// <summary>
    /// A light shining uniformly in a single direction.
    /// </summary>
    public class DirectionalLight : Light {

        /// <summary>
        /// The direction this light shines in.
        /// </summary>
        protected Vector4 m_lightDirection;

        /// <summary>
        /// Gets or sets the direction this light shines in.
        /// </summary>
        public Vector4 LightDirection {
            // Stored as a Vector4 and kept apart from the inherited camera Direction; setting one
            // does not change the other.
            get { return m_lightDirection; }
            set { m_lightDirection = value; }
        }
    }
}

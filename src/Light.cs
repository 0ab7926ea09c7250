using Microsoft.Xna.Framework;

namespace TentacleUprising {
    /// <summary>
    /// An in-world light source which uses a basic Camera to represent its position/direction/properties.
    /// </summary>
    public class Light : Camera {

        /// <summary>
        /// The diffuse color of this light.
        /// </summary>
        protected Vector4 m_diffuseColor = Vector4.One;

        /// <summary>
        /// The specular color of this light.
        /// </summary>
        protected Vector4 m_specularColor = Vector4.One;

        /// <summary>
        /// The specular power of this light (shininess exponent).
        /// </summary>
        protected float m_specularPower;

        /// <summary>
        /// The ambient color of this light.
        /// </summary>
        protected Vector4 m_ambientColor = Vector4.Zero;

        /// <summary>
        /// Whether this light is on.
        /// </summary>
        protected bool m_enabled = true;

        /// <summary>
        /// The alias of this light.
        /// </summary>
        protected string m_name = "<unnamed>";

        /// <summary>
        /// Gets or sets the diffuse color of this light.
        /// </summary>
        public Vector4 DiffuseColor {
            get { return m_diffuseColor; }
            set { m_diffuseColor = value; }
        }

        /// <summary>
        /// Gets or sets the specular color of this light.
        /// </summary>
        public Vector4 SpecularColor {
            get { return m_specularColor; }
            set { m_specularColor = value; }
        }

        /// <summary>
        /// Gets or sets the specular power (shininess exponent) of this light.
        /// </summary>
        public float SpecularPower {
            get { return m_specularPower; }
            set { m_specularPower = value; }
        }

        /// <summary>
        /// Gets or sets the ambient color of this light.
        /// </summary>
        public Vector4 AmbientColor {
            get { return m_ambientColor; }
            set { m_ambientColor = value; }
        }

        /// <summary>
        /// Gets or sets whether the light is currently enabled.
        /// </summary>
        public bool Enabled {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>
        /// Gets or sets the alias of the light.
        /// </summary>
        public string Name {
            get { return m_name; }
            set { m_name = value; }
        }
    }
}

namespace TentacleUprising {
    /// <summary>
    /// A light radiating from a point with distance falloff.
    /// </summary>
    public class PointLight : Light {

        /// <summary>
        /// The constant falloff term.
        /// </summary>
        protected float m_constFalloff;

        /// <summary>
        /// The linear falloff term.
        /// </summary>
        protected float m_linearFalloff;

        /// <summary>
        /// The quadratic falloff term.
        /// </summary>
        protected float m_quadFalloff;

        /// <summary>
        /// Gets or sets the constant falloff term.
        /// </summary>
        public float ConstFalloff {
            get { return m_constFalloff; }
            set { m_constFalloff = value; }
        }

        /// <summary>
        /// Gets or sets the linear falloff term.
        /// </summary>
        public float LinearFalloff {
            get { return m_linearFalloff; }
            set { m_linearFalloff = value; }
        }

        /// <summary>
        /// Gets or sets the quadratic falloff term.
        /// </summary>
        public float QuadraticFalloff {
            get { return m_quadFalloff; }
            set { m_quadFalloff = value; }
        }
    }
}

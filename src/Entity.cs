using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TentacleUprising
{
    /// <summary>
    /// Entity is the base class for any single thing an object can do. It contains a position, a current direction, and a current velocity.
    /// </summary>
    public class Entity
    {
        protected Vector3 m_position = Vector3.Zero;
        protected Vector3 m_direction = Vector3.Forward;
        protected Vector3 m_acceleration = Vector3.Zero;
        protected Vector3 m_velocity = Vector3.Zero;
        /// <summary>
        /// A negative value means no speed limit. Update only clamps when MaxSpeed is 0 or more.
        /// </summary>
        protected float m_maxSpeed = -1.0f;
        /// <summary>
        /// A 0.5 radius sphere at the origin until a derived class replaces it.
        /// </summary>
        protected CollisionSphere m_boundingSphere = new CollisionSphere(Vector3.Zero, 0.5f);
        protected BoundingBox m_boundBox = new BoundingBox();

        protected List<int> m_testCollisionGroups = new List<int>();
        protected bool m_enableCollision = true;
        protected int m_collisionGroup;
        protected bool m_moveOnCollision;
        protected bool m_moveOthersOnCollision;
        protected Vector3 m_oldPosition = Vector3.Zero;
        protected bool m_active = true;

        protected bool m_freefalling = true;
        protected bool m_pausable = true;

        // Gameplay Friendly Stats
        protected int m_health = Defaults.Instance.DefaultHealth;
        protected int m_damage = Defaults.Instance.DefaultDamage;
        protected float m_attackCooldown = Defaults.Instance.AttackCooldown;
        protected float m_attackTimer;

        protected bool m_enablePhysics = true;
        protected bool m_calcOrientation = true;
        protected Matrix m_Orientation = Matrix.Identity;
        protected Matrix m_Rotation = Matrix.Identity;
        protected Matrix m_Scale = Matrix.Identity;

        protected Handle m_onDeathEvent;
        protected Dictionary<Handle, Vector4> m_Markers = new Dictionary<Handle, Vector4>();

        /// <summary>
        /// Getters and setters for the protected variables.
        /// </summary>
        public Vector3 Position { get { return m_position; } set { m_position = value; } }
        public Vector3 Direction { get { return m_direction; } set { m_direction = value; } }
        public Vector3 Acceleration { get { return m_acceleration; } set { m_acceleration = value; } }
        public Vector3 Velocity { get { return m_velocity; } set { m_velocity = value; } }
        public float MaxSpeed { get { return m_maxSpeed; } set { m_maxSpeed = value; } }
        public CollisionSphere BoundingSphere { get { return m_boundingSphere; } set { m_boundingSphere = value; } }
        public BoundingBox BoundingBox { get { return m_boundBox; } set { m_boundBox = value; } }
        public bool EnableCollision { get { return m_enableCollision; } set { m_enableCollision = value; } }
        public int CollisionGroup { get { return m_collisionGroup; } set { m_collisionGroup = value; } }
        public bool MoveOnCollision { get { return m_moveOnCollision; } set { m_moveOnCollision = value; } }
        public bool MoveOthersOnCollision { get { return m_moveOthersOnCollision; } set { m_moveOthersOnCollision = value; } }
        public List<int> TestCollisionGroups { get { return m_testCollisionGroups; } set { m_testCollisionGroups = value; } }
        public Vector3 OldPosition { get { return m_oldPosition; } }
        public bool Active { get { return m_active; } set { m_active = value; } }
        public bool FreeFalling { get { return m_freefalling; } }
        public bool Pausable { get { return m_pausable; } set { m_pausable = value; } }

        public int Health { get { return m_health; } set { m_health = value; } }
        public int Damage { get { return m_damage; } set { m_damage = value; } }
        public float AttackCooldown { get { return m_attackCooldown; } set { m_attackCooldown = value; } }
        public float AttackTimer { get { return m_attackTimer; } set { m_attackTimer = value; } }

        public bool EnablePhysics { get { return m_enablePhysics; } set { m_enablePhysics = value; } }
        public bool CalculateOrientation { get { return m_calcOrientation; } set { m_calcOrientation = value; } }
        public Matrix Orientation { get { return m_Orientation; } set { m_Orientation = value; } }
        public Matrix Rotation { get { return m_Rotation; } set { m_Rotation = value; } }
        public Matrix Scale { get { return m_Scale; } set { m_Scale = value; } }

        public Handle OnDeathEvent { get { return m_onDeathEvent; } set { m_onDeathEvent = value; } }
        public Dictionary<Handle, Vector4> Markers { get { return m_Markers; } set { m_Markers = value; } }

        /// <summary>
        /// Virtual function for getting this classes unique name. Should be overloaded
        /// by children classes.
        /// </summary>
        public virtual string GetName()
        {
            return "Entity";
        }

        /// <summary>
        /// Default constructor. Adds the entity to collision group 0 for collision tests.
        /// </summary>
        public Entity()
        {
            m_testCollisionGroups.Add(0); // Entities start with only collision group 0
        }

        /// <summary>
        /// Update gets called every frame, and handles all physics calculations.
        /// </summary>
        /// <param name="elapsedTime">Time elapsed since the last frame.</param>
        public virtual void Update(float elapsedTime)
        {
            // Any vertical velocity counts as freefalling, so even a tiny leftover Y speed keeps
            // the flag set.
            m_freefalling = (Velocity.Y != 0);

            if (this.CalculateOrientation)
            {
                // A zero Direction makes this NaN. A Direction parallel to Up gives a zero cross
                // product, which also turns into NaN.
                Vector3 zAxis = Vector3.Normalize( Direction );
                Vector3 xAxis = Vector3.Normalize(Vector3.Cross(zAxis, Vector3.Up));
                Vector3 yAxis = Vector3.Normalize(Vector3.Cross(xAxis, zAxis));
                this.Orientation = Matrix.CreateWorld(Vector3.Zero, zAxis, yAxis);
            }
            if (this.EnablePhysics)
            {
                // Saved before moving so collision handling can step back to the last position.
                m_oldPosition = Position;

                /* Apply physics to integrate forces
                 */
                m_velocity += 0.5f * Acceleration * elapsedTime * elapsedTime;
                if (MaxSpeed >= 0.0f)
                {
                    Vector3 v = Velocity;
                    if(v.LengthSquared() > MaxSpeed * MaxSpeed)
                    {
                        v.Normalize();
                        v *= MaxSpeed;
                        m_velocity = v;
                        // Acceleration is cleared only when the speed limit is hit, so the entity
                        // stops speeding up until something sets it again.
                        m_acceleration = Vector3.Zero;
                    }
                }
                // Position moves by the whole velocity each frame, without multiplying by
                // elapsedTime, so speed is measured per frame.
                Position += m_velocity;
            }
        }

        /// <summary>
        /// OnCollide gets called when two entities collide.
        /// </summary>
        /// <param name="collidedEnt">Entity this entity collided with.</param>
        public virtual void OnCollide(Entity collidedEnt)
        {
        }

        /// <summary>
        /// Performs damage operations when the entity is being attacked.
        /// </summary>
        /// <param name="attacker">Entity attacking this entity.</param>
        /// <param name="damage">Amount of damage the attacker is doing.</param>
        public virtual void OnAttack(Entity attacker, int damage)
        {
        }

        /// <summary>
        /// Performs death operations when the entity has died.
        /// </summary>
        /// <param name="attacker">Entity attacking this entity.</param>
        public virtual void OnDeath(Entity attacker)
        {
        }

        /// <summary>
        /// LoadEntity looks up an entity with the given name. No entity can
        /// be found this way, so an ArgumentException is always thrown.
        /// </summary>
        /// <param name="name">Name of the entity to load.</param>
        /// <returns>The loaded entity.</returns>
        public static Entity LoadEntity(string name)
        {
            // This method always throws; ret is never anything but null.
            Entity ret = null;
            if (ret == null)
            {
                throw (new ArgumentException("Could not find entity with the name: " + name));
            }

            return ret;
        }
    }
}

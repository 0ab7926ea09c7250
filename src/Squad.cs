/*
 * Entity that stands for a group of entities of one named kind. On its first update it creates the
 * members through the Executor, scattered around its own position, and after that it only tracks
 * them, staying active while at least one member is active.
 */
namespace TentacleUprising
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;

    public class Squad : Entity
    {
        protected string m_entity;
        protected int m_size = 1;
        protected List<Entity> m_entityList = new List<Entity>();
        protected bool m_initialized;

        /// <summary>
        /// Throws when size is below 1.
        /// </summary>
        public Squad(string entity, int size)
        {
            if (size < 1 || this.m_entity != null)
            {
                throw new InvalidOperationException("Squad size must be >= 1");
            }

            this.m_entity = entity;
            this.m_size = size;
        }

        public override void Update(float elapsedTime)
        {
            if (!this.m_initialized)
            {
                Random r = new Random();

                for (int i = 0; i < this.m_size; i++)
                {
                    Entity member = TentacleUprisingMain.Instance.Executor.CreateEntity(this.m_entity);
                    // Each axis offset is r.Next(-50, 50) / 10, from -5.0 to 4.9 in steps of 0.1,
                    // around the squad's position at its first update.
                    member.Position = this.Position + (new Vector3(r.Next(-50, 50), r.Next(-50, 50), r.Next(-50, 50)) / 10.0f);
                    this.m_entityList.Add(member);
                }

                this.m_initialized = true;
            }

            // Once every member is inactive the squad marks itself inactive.
            bool isDead = true;

            foreach (Entity ent in this.m_entityList)
            {
                if (ent.Active == true)
                {
                    isDead = false;
                    break;
                }
            }

            this.Active = !isDead;
        }
    }
}

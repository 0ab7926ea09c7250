/*
 * Spawns level entities from a schedule, either when the running timer reaches their spawn time or
 * when their trigger event was sent since the previous update. Subclasses supply CreateEntity,
 * which turns an entity name into a live entity. Spawned entries post their OnSpawn event, but
 * these are sent only after the fired-event list is cleared, so the triggers they cause run on the
 * following update. Update does nothing while paused, and Reset pauses again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TentacleUprising
{
    public abstract class Executor
    {
        protected float m_timer;

        protected bool m_paused = true;
        public bool Paused { get { return m_paused; } set { m_paused = value; } }

        protected List<LevelEntity> m_spawnList = new List<LevelEntity>();

        protected List<LevelEntity> m_removeList = new List<LevelEntity>();

        protected List<Handle> m_firedEvents = new List<Handle>();

        protected List<Handle> m_spawnEvents = new List<Handle>();

        public Executor()
        {

        }

        public abstract Entity CreateEntity(string entityName);

        public void AddLevelEntity(LevelEntity lvlEnt)
        {
            m_spawnList.Add(lvlEnt);
        }

        public void Reset()
        {
            m_spawnList.Clear();
            m_timer = 0f;
            Paused = true;
        }

        public void Update(float elapsedTime)
        {
            if (Paused)
            {
                return;
            }

            foreach (LevelEntity lvlEnt in m_spawnList)
            {
                if ((lvlEnt.Trigger == null && m_timer >= lvlEnt.SpawnTime) ||
                    (lvlEnt.Trigger != null && m_firedEvents.Contains(Handle.GetHandle(lvlEnt.Trigger))))
                {
                    Entity ent = CreateEntity(lvlEnt.Name);
                    ent.OnDeathEvent = Handle.GetHandle(lvlEnt.OnDeath);
                    if (lvlEnt.Translation != null)
                    {
                        ent.Position += new Vector3(lvlEnt.Translation.X, lvlEnt.Translation.Y, lvlEnt.Translation.Z);
                    }
                    if (lvlEnt.Rotation != null)
                    {
                        ent.Rotation = Matrix.CreateRotationX(lvlEnt.Rotation.X)
                            * Matrix.CreateRotationY(lvlEnt.Rotation.Y)
                            * Matrix.CreateRotationZ(lvlEnt.Rotation.Z);
                    }
                    if (lvlEnt.Scale != null)
                    {
                        ent.Scale = Matrix.CreateScale(lvlEnt.Scale.X, lvlEnt.Scale.Y, lvlEnt.Scale.Z);
                        // The bounding sphere grows by the largest axis scale, so scale (1, 2, 3)
                        // triples the radius.
                        float maxdim = Math.Max(lvlEnt.Scale.X, Math.Max(lvlEnt.Scale.Y, lvlEnt.Scale.Z));
                        ent.BoundingSphere.Radius *= maxdim;
                    }

                    if (lvlEnt.Frequency > 0 && lvlEnt.Trigger == null)
                    {
                        // Repeating untriggered entries are rescheduled from the truncated timer:
                        // at 12.7 with frequency 5 the next spawn time is 17.
                        lvlEnt.SpawnTime = (int)m_timer + lvlEnt.Frequency;
                    }
                    else
                    {
                        // Removal is deferred because m_spawnList is being enumerated.
                        m_removeList.Add(lvlEnt);
                    }

                    Handle spawnEvent = Handle.GetHandle(lvlEnt.OnSpawn);
                    if (m_spawnEvents.Contains(spawnEvent) == false)
                    {
                        m_spawnEvents.Add(spawnEvent);
                    }
                }
            }

            foreach (LevelEntity lvlEnt in m_removeList)
            {
                m_spawnList.Remove(lvlEnt);
            }
            m_removeList.Clear();

            // Events sent by SendMessage between updates are consumed here; any trigger not
            // matched in this pass is lost.
            m_firedEvents.Clear();

            foreach (Handle eventHandle in m_spawnEvents)
            {
                SendMessage(eventHandle);
            }

            m_spawnEvents.Clear();

            // The timer advances last, so the first unpaused update checks spawn times against
            // zero.
            m_timer += elapsedTime;
        }

        public void SendMessage(Handle eventHandle)
        {
            // Duplicates are ignored, so one event sent several times between updates is stored
            // only once.
            if (m_firedEvents.Contains(eventHandle) == false)
            {
                m_firedEvents.Add(eventHandle);
            }
        }
    }
}

/*
 * A tower that aims at its target and fires missiles from a turret point. The constructor reads
 * that point from the model's marker1. Update turns Direction toward the target on the horizontal
 * plane, then leaves the timing to Tower.Update, which calls Fire. Fire drops a target that has
 * left Range; otherwise it spawns a TowerMissile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TentacleUprising
{
    public class LaserTower : Tower
    {
        protected Vector3 m_turretPosition = Vector3.Zero;

        public LaserTower(Model[] Models, Texture[] textures, string[] effects) : base(Models, textures, effects)
        {
            // Only X, Y and Z of marker1 are used. Without the marker the offset stays zero, so
            // missiles spawn at the tower's Position.
            if (Markers.ContainsKey(Handle.GetHandle("marker1")))
            {
                Vector4 marker = Markers[Handle.GetHandle("marker1")];
                m_turretPosition = new Vector3(marker.X, marker.Y, marker.Z);
            }
        }

        public override void Update(float elapsedTime)
        {
            // Rotate the turret towards the target

            if (Target != null)
            {
                Vector3 directionMod = Vector3.Normalize(Target.Position - Position);
                // I don't want it pitching around
                directionMod.Y = 0.0f;
                Direction = directionMod;
            }

            base.Update(elapsedTime);
        }

        protected override void Fire()
        {
            if (Target != null)
            {
                // If the target's out of range, lose it...
                if (Vector3.DistanceSquared(Position, Target.Position) > Range * Range)
                {
                    Target = null;
                    return;
                }

                Vector3 bulletVel = Vector3.Normalize(Target.Position - Position);

                // Pew pew :D
                PlayerMissile b = (PlayerMissile)TentacleUprisingMain.Instance.Executor.CreateEntity("TowerMissile");
                // The offset goes through the tower's scale, rotation and orientation, so the
                // spawn point follows the turret as it turns.
                b.Position = Position + Vector3.Transform(m_turretPosition, Scale * Rotation * Orientation);
                // The aim vector is unit length, so the missile speed is 0.5 whatever the distance
                // to the target.
                b.Velocity = bulletVel * 0.5f;
                b.Direction = bulletVel;
                b.BulletLifetime = 100.0f;
                b.Damage = 10;

                TentacleUprisingMain.Instance.SoundManager.PlaySound("missile");
            }
        }
    }
}

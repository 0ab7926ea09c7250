/*
 * A turret enemy that aims at and fires on the first Ship found among the game entities, and takes
 * damage only from player bullets. The target is looked up once, in the constructor, so a Ship
 * added later is never picked up. Each Update re-aims toward the ship, fires, then runs the base
 * update. On a hit it loses health and spawns a small smoke burst; when health reaches zero it
 * also deactivates, plays an explosion sound and spawns a larger explosion.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising {
    public class ClawTurret : Enemy {
        protected Ship m_ship;

        protected float m_range = 100f;

        public ClawTurret(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects) {
            // Only the first Ship in the entity list is kept; if there is none, m_ship stays null
            // and Update never aims or fires.
            foreach (var ent in TentacleUprisingMain.Instance.GameState.Entities) {
                if (ent is Ship) {
                    m_ship = (Ship)ent;
                    break;
                }
            }

            m_spawnLength = 60f;

            m_fireRate = 5f;
            m_fireChance = 30;

            m_bulletLifetime = 30f;

            // The barrel offset comes from the model's marker1 point, so where bullets leave the
            // turret is set by the model data.
            var marker1 = Markers[Handle.GetHandle("marker1")];
            m_barrelOffset = new Vector3(marker1.X, marker1.Y, marker1.Z);

            CollisionGroup = 9;

            Health = 2000;

            MoveOnCollision = false;
        }

        public override void Update(float elapsedTime) {
            if (m_ship != null) {
                // Direction points from the barrel position to the ship and is reset every frame
                // before firing.
                Direction = Vector3.Normalize(m_ship.Position - m_barrelPos);
                Fire();
            }
            base.Update(elapsedTime);
        }

        public override void OnCollide(Entity collidedEnt) {
            // Hits from any entity other than a PlayerBullet are ignored.
            if (collidedEnt is PlayerBullet) {
                Health -= collidedEnt.Damage;

                if (Health <= 0) {
                    Active = false;
                    OnDeath(collidedEnt);
                    TentacleUprisingMain.Instance.SoundManager.PlaySound("shipexplosion", Matrix.CreateTranslation(Position));
                    var explo = (ExplosionEmitter)TentacleUprisingMain.Instance.Executor.CreateEntity("Explosion");
                    explo.Position = Position + Direction * 6.0f;
                    explo.MaxParticles = 12;
                    explo.MinSize = 12;
                    explo.MaxSize = 19;
                    explo.Radius = 6f;
                    explo.Initialize();
                }

                // The smoke burst runs on every hit, the killing hit included, so a fatal hit
                // shows both the explosion and the smoke.
                var smokeExplo = (ExplosionEmitter)TentacleUprisingMain.Instance.Executor.CreateEntity("SmokeExplosion");
                smokeExplo.Position = Position + Direction * 5f;
                smokeExplo.MaxParticles = 1;
                smokeExplo.Radius = 6f;
                smokeExplo.MinSize = 9;
                smokeExplo.MaxSize = 16;
                smokeExplo.Initialize();
            }
        }
    }
}

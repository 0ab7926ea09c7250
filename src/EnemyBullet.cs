/*
 * Enemy-fired bullet that tests against group 3 instead of group 0 and sits in collision group 1;
 * on hitting anything but an enemy or a bullet it plays a hit sound where it is.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace TentacleUprising
{
    public class EnemyBullet : Bullet
    {
        public EnemyBullet(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            TestCollisionGroups.Remove(0);
            TestCollisionGroups.Add(3);
            CollisionGroup = 1;
        }

        public override void OnCollide(Entity collidedEnt)
        {
            if (!(collidedEnt is Enemy) && !(collidedEnt is Bullet))
            {
                TentacleUprisingMain.Instance.SoundManager.PlaySound("laserhit", Matrix.CreateTranslation(base.Position));
                Active = false;
            }
            // This runs in every case, and Bullet.OnCollide deactivates the bullet whatever it
            // hit.
            base.OnCollide(collidedEnt);
        }
    }
}

/*
 * Player-fired bullet that does 10 damage and tests against groups 2 and 9 instead of 0; hitting
 * anything other than a Ship, Tower, Landmass, Cockpit or Bullet plays its collision sound at its
 * position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace TentacleUprising
{
    public class PlayerBullet : Bullet
    {
        /// <summary>
        /// PlayerMissile assigns its own key here in its constructor, which runs after this one, so
        /// its value wins.
        /// </summary>
        protected string m_collisionSound = "laserhit";
        public PlayerBullet(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects)
        {
            Damage = 10;
            TestCollisionGroups.Remove(0);
            TestCollisionGroups.Add(2);
            TestCollisionGroups.Add(9);
        }

        public override void OnCollide(Entity collidedEnt)
        {
            if (!(collidedEnt is Ship) && !(collidedEnt is Tower) && !(collidedEnt is Landmass) && !(collidedEnt is Cockpit) && !(collidedEnt is Bullet))
            {
                TentacleUprisingMain.Instance.SoundManager.PlaySound(m_collisionSound, Matrix.CreateTranslation(base.Position));
                Active = false;
            }
            base.OnCollide(collidedEnt);
        }
    }
}

/*
 * A boss frigate and its boss turret, each with twice the base health. The frigate overrides
 * GetTurretName, so the base constructor builds ClawTurretBoss turrets. With the base values,
 * health is 8000 for the frigate and 4000 per turret, and the turrets get new firing settings.
 */
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising {
    /// <summary>Class definition for a boss frigate</summary>
    public class LobsterFrigateBoss : LobsterFrigate {
        public LobsterFrigateBoss(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects) {
            // Runs after the base constructor has set health to 4000, so this gives 8000.
            Health *= 2;
        }

        protected override string GetTurretName() {
            return "ClawTurretBoss";
        }
    }

    /// <summary>Class for a boss turret</summary>
    public class ClawTurretBoss : ClawTurret {
        public ClawTurretBoss(Model[] Models, Texture[] textures, string[] effects)
            : base(Models, textures, effects) {
            Health *= 2;

            m_fireRate = 4f;
            m_fireChance = 10;

            m_bulletLifetime = 30f;
        }
    }
}

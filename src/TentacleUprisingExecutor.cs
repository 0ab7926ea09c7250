/*
 * Turns a catalog entity name into a live game entity. It looks the name up in EntityCatalog,
 * loads every model and texture the entry lists through ResourceManager, and collects its effect
 * names. It then picks a concrete class by comparing the entry's Name against a fixed chain of
 * names, falling back to RenderableEntity. Squad, IncomingWarning and Victory entries are built
 * without those resources. Before returning, the entity is added to the renderer when it
 * implements IRenderable, and in every case to GameState.NewEntities and the collision system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace TentacleUprising
{
    public class TentacleUprisingExecutor: Executor
    {
        public override Entity CreateEntity(string entityName)
        {
            EntityCatalogEntry entityInfo;

            // The lookup uses the catalog key. The if chain below then switches on the entry's own
            // Name field, not on entityName.
            entityInfo = EntityCatalog.Instance.Entities[entityName];

            if (entityInfo == null)
            {
                throw new InvalidOperationException("Entity name in level file does not exist in entity catalog: " + entityName);
            }

            // Every listed model and texture is fetched, and every effect name copied, in catalog
            // order before the class is chosen. This work is done even for entries whose
            // constructor ignores it.
            List<Model> modelList = new List<Model>();
            List<Texture> texList = new List<Texture>();
            List<string> effectList = new List<string>();

            foreach (EntityCatalogModel model in entityInfo.Models)
            {
                modelList.Add(TentacleUprisingMain.Instance.ResourceManager.GetModel(model.Name));
            }

            foreach (EntityCatalogTexture tex in entityInfo.Textures)
            {
                texList.Add(TentacleUprisingMain.Instance.ResourceManager.GetTexture(tex.Name));
            }

            foreach (EntityCatalogEffect effect in entityInfo.Effects)
            {
                effectList.Add(effect.Name);
            }

            Entity entity = null;

            // Names are compared with exact, case-sensitive string equality; both explosion names
            // share one emitter class.
            if (entityInfo.Name == "Explosion" || entityInfo.Name == "SmokeExplosion")
            {
                entity = new ExplosionEmitter(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "SmokeTrail")
            {
                entity = new SmokeTrail(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "SmokePlume")
            {
                entity = new Plume(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "Cursor")
            {
                entity = new Cursor(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "Ship")
            {
                entity = new Ship(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "CrabFighter")
            {
                entity = new CrabFighter(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "CrabFighterElite")
            {
                entity = new CrabFighterElite(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "LobsterFrigate")
            {
                entity = new LobsterFrigate(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "LobsterFrigateBoss")
            {
                entity = new LobsterFrigateBoss(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "ClawTurret")
            {
                entity = new ClawTurret(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "ClawTurretBoss")
            {
                entity = new ClawTurretBoss(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "CrabFighterSquad3")
            {
                // Squad entries pass a member entity name and a count instead of the loaded
                // resources.
                entity = new Squad("CrabFighter", 3);
            }
            else if (entityInfo.Name == "CrabFighterSquad5")
            {
                entity = new Squad("CrabFighter", 5);
            }
            else if (entityInfo.Name == "CrabFighterEliteSquad3")
            {
                entity = new Squad("CrabFighterElite", 3);
            }
            else if (entityInfo.Name == "CrabFighterEliteSquad5")
            {
                entity = new Squad("CrabFighterElite", 5);
            }
            else if (entityInfo.Name == "LaserTower")
            {
                entity = new LaserTower(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "LaserTowerRemains")
            {
                entity = new LaserTowerRemains(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "Landmass")
            {
                entity = new Landmass(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "Building")
            {
                entity = new Building(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "TractorBeam")
            {
                entity = new TractorBeam(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "PlayerBullet")
            {
                entity = new PlayerBullet(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "PlayerMissile")
            {
                entity = new PlayerMissile(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "TowerMissile")
            {
                entity = new PlayerMissile(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "EnemyBullet")
            {
                entity = new EnemyBullet(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "TentacleStick")
            {
                entity = new TentacleStick(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "Cockpit")
            {
                entity = new Cockpit(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }
            else if (entityInfo.Name == "IncomingWarning")
            {
                // IncomingWarning and Victory are also built without the catalog's models,
                // textures or effects.
                entity = new IncomingWarning();
            }
            else if (entityInfo.Name == "VictoryScreen")
            {
                entity = new Victory();
            }
            else
            {
                // Any catalog name not matched above becomes a plain RenderableEntity built from
                // its loaded resources.
                entity = new RenderableEntity(modelList.ToArray(), texList.ToArray(), effectList.ToArray());
            }

            if (entity == null)
            {
                throw new InvalidOperationException("Class for entity in level file does not exist: " + entityName);
            }

            // Only entities implementing IRenderable are handed to the renderer; every entity goes
            // to NewEntities and collision below.
            if (entity is IRenderable)
            {
                TentacleUprisingMain.Instance.Renderer.AddRenderable((IRenderable)entity);
            }

            // Registration happens before returning, so a caller receives an entity already queued
            // in the game state and the collision system; ignoring the return value does not
            // discard the entity.
            TentacleUprisingMain.Instance.GameState.NewEntities.Add(entity);
            TentacleUprisingMain.Instance.Collision.AddEntity(entity);

            return entity;
        }
    }
}

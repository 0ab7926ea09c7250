/*
 * Builds and updates the in-game heads-up display from the GameHud UI set: energy, missile reload
 * and repair labels, a red flash overlay and a top-down radar. The constructor loads the UI, dims
 * the elements and may halve their size. It also fills fixed pools of radar blip labels cloned
 * from template children. Update refreshes the labels from the ship and places blips for nearby
 * entities, reusing those pools each frame. Flash shows the red overlay, which the next Update
 * hides again.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TentacleUprising
{
    public class HUD
    {
        /// <summary>
        /// Per-type capacity of the blip pools; beyond 32 entities of one type in range, the extras
        /// get no blip.
        /// </summary>
        protected const float POOL_SIZE = 32f;

        protected const float HUD_ALPHA = .4f;
        protected const float BLIP_ALPHA = .5f;
        /// <summary>
        /// Radar scale divisor; together with the 225-unit cutoff in Update, it keeps blips within
        /// 0.45 of the radar centre.
        /// </summary>
        protected const float RADAR_DIST = 500f;

        protected UISet m_gameHud;

        protected Label m_missleHud;
        protected Label m_energyHud;
        protected Label m_repairHud;
        protected Label m_red;

        /// <summary>
        /// Added to each blip position, so a zero offset lands at (0.5, 0.5), the radar centre.
        /// </summary>
        protected Vector2 m_offset = new Vector2(.5f, .5f);

        protected List<UIElement> m_landmassBlipPool = new List<UIElement>();
        protected List<UIElement> m_enemyBlipPool = new List<UIElement>();
        protected List<UIElement> m_bulletBlipPool = new List<UIElement>();
        protected List<UIElement> m_remainsBlipPool = new List<UIElement>();

        protected bool m_enabled = true;

        public bool Enabled 
        { 
            get 
            { 
                return m_enabled; 
            } 
            set 
            { 
                m_enabled = value;
                // Visibility is forwarded to the whole UI set only once that set has been loaded.
                if (m_gameHud != null)
                {
                    m_gameHud.Visible = value;
                }
            } 
        }

        public HUD()
        {
            // The UI set is looked up by handle in the collection loaded from the UI config file.
            UICollection hudCollection = TentacleUprisingMain.Instance.ResourceManager.GetUICollection(Handle.GetHandle("Content/Config/ui.xml"));
            m_gameHud = hudCollection.UISetMap[Handle.GetHandle("GameHud")];
            UIElement radarBG = m_gameHud.GetElement("RadarBG");
            m_energyHud = (Label)m_gameHud.GetElement("Energy");
            m_repairHud = (Label)m_gameHud.GetElement("Repair");
            m_missleHud = (Label)m_gameHud.GetElement("MissileTimer");
            m_red = (Label)m_gameHud.GetElement("Red");
            // Any missing element aborts construction, so the UI file must define all of these
            // names.
            if (radarBG == null || m_energyHud == null || m_repairHud == null || m_missleHud == null || m_red == null)
            {
                throw new InvalidOperationException("Unable to load radar UI");
            }
            m_red.Visible = false;
            Label landmassBlip = (Label)radarBG.GetChild("LandmassBlip");
            Label enemyBlip = (Label)radarBG.GetChild("EnemyBlip");
            Label bulletBlip = (Label)radarBG.GetChild("BulletBlip");
            Label remainsBlip = (Label)radarBG.GetChild("RemainsBlip");
            if (landmassBlip == null || enemyBlip == null || bulletBlip == null || remainsBlip == null)
            {
                throw new InvalidOperationException("Unable to load radar UI");
            }

            int backbufferWidth = TentacleUprisingMain.Instance.Renderer.BackbufferWidth;
            int backbufferHeight = TentacleUprisingMain.Instance.Renderer.BackbufferHeight;
            foreach (UIElement element in m_gameHud.UIElements)
            {
                if (element.Name != "Crosshair")
                {
                    element.Alpha = HUD_ALPHA;
                }
                // Either dimension at or below its limit halves every element, so 1920x900 is also
                // halved.
                if (backbufferWidth <= 1440 || backbufferHeight <= 900)
                {
                    element.Size /= 2f;
                }
            }
            // The blip templates are removed from the radar and kept hidden; only the pooled
            // copies are shown.
            radarBG.ClearChildren();
            landmassBlip.Alpha = BLIP_ALPHA;
            landmassBlip.Visible = false;
            enemyBlip.Alpha = BLIP_ALPHA;
            enemyBlip.Visible = false;
            bulletBlip.Alpha = BLIP_ALPHA;
            bulletBlip.Visible = false;
            remainsBlip.Alpha = BLIP_ALPHA;
            remainsBlip.Visible = false;

            // POOL_SIZE is a float, so the int index is converted before comparing; 32 copies of
            // each blip type are made.
            for (int i = 0; i < POOL_SIZE; i++)
            {
                m_landmassBlipPool.Add(new Label(landmassBlip));
                m_enemyBlipPool.Add(new Label(enemyBlip));
                m_bulletBlipPool.Add(new Label(bulletBlip));
                m_remainsBlipPool.Add(new Label(remainsBlip));

                TentacleUprisingMain.Instance.UIManager.AddUIElement(m_landmassBlipPool[i]);
                TentacleUprisingMain.Instance.UIManager.AddUIElement(m_enemyBlipPool[i]);
                TentacleUprisingMain.Instance.UIManager.AddUIElement(m_bulletBlipPool[i]);
                TentacleUprisingMain.Instance.UIManager.AddUIElement(m_remainsBlipPool[i]);

                TentacleUprisingMain.Instance.Renderer.AddRenderable(m_landmassBlipPool[i]);
                TentacleUprisingMain.Instance.Renderer.AddRenderable(m_enemyBlipPool[i]);
                TentacleUprisingMain.Instance.Renderer.AddRenderable(m_bulletBlipPool[i]);
                TentacleUprisingMain.Instance.Renderer.AddRenderable(m_remainsBlipPool[i]);

                // Each copy is registered with the UI manager and the renderer and parented to the
                // radar, so Update only needs to toggle visibility and set positions.
                radarBG.AddChild(m_landmassBlipPool[i]);
                radarBG.AddChild(m_enemyBlipPool[i]);
                radarBG.AddChild(m_bulletBlipPool[i]);
                radarBG.AddChild(m_remainsBlipPool[i]);
            }
        }

        public void Flash()
        {
            m_red.Visible = true;
        }

        public void Update(Ship ship)
        {
            // Hidden on every update, so a Flash call shows the overlay only until the next
            // Update.
            m_red.Visible = false;
            // Resized on every update to cover the full backbuffer.
            m_red.Size = new Vector2(TentacleUprisingMain.Instance.Renderer.BackbufferWidth, TentacleUprisingMain.Instance.Renderer.BackbufferHeight);
            // Without a ship, only the overlay is updated; the labels and blips keep their last
            // state.
            if (ship != null)
            {
                // Health as a truncated percentage: 37 of 50 gives 74.
                int energy = (int)(ship.Health / (float)ship.MaxHealth * 100f);
                m_energyHud.Caption = "Energy: " + energy;

                if (ship.MissileTimer < ship.MissileRate)
                {
                    // Remaining reload time is truncated: rate 30 with timer 12.6 shows 17.
                    m_missleHud.Caption = "Reloading... " + (int)(ship.MissileRate - ship.MissileTimer);
                    m_missleHud.TextColor = new Vector4(1f, 0f, 0f, 1f);
                }
                else
                {
                    m_missleHud.Caption = "Missiles ready";
                    m_missleHud.TextColor = new Vector4(0f, .7f, 0f, 1f);
                }

                // Done takes precedence. Otherwise a timer below the rate shows a countdown, and a
                // full timer shows Ready with a different icon.
                if (ship.DoneRepairing)
                {
                    m_repairHud.Caption = "Tower ready";
                    m_repairHud.TextColor = new Vector4(0f, .7f, 0f, 1f);
                    m_repairHud.TextureName = "Textures/lasertowericon";
                }
                else if (ship.RepairTimer < ship.RepairRate)
                {
                    m_repairHud.Caption = "Repairing... " + (int)(ship.RepairRate - ship.RepairTimer);
                    m_repairHud.TextColor = new Vector4(1f, 0f, 0f, 1f);
                    m_repairHud.TextureName = "Textures/lasertowericon";
                }
                else
                {
                    m_repairHud.Caption = "Ready";
                    m_repairHud.TextColor = new Vector4(0f, 0f, 1f, 1f);
                    m_repairHud.TextureName = "Textures/repairbg";
                }

                int landmassBlipIndex = 0;
                int enemyBlipIndex = 0;
                int bulletBlipIndex = 0;
                int remainsBlipIndex = 0;

                // All blips are hidden first; the loop below shows again only as many as are used
                // this frame.
                for (int i = 0; i < POOL_SIZE; i++)
                {
                    m_landmassBlipPool[i].Visible = false;
                    m_enemyBlipPool[i].Visible = false;
                    m_bulletBlipPool[i].Visible = false;
                    m_remainsBlipPool[i].Visible = false;
                }

                foreach (Entity entity in TentacleUprisingMain.Instance.GameState.Entities)
                {
                    // The view matrix puts the entity in camera space, and its X and Z form the
                    // top-down radar plane.
                    Vector3 relVect = Vector3.Transform(entity.Position, TentacleUprisingMain.Instance.Camera.ViewMatrix);
                    Vector2 relPos = new Vector2(relVect.X, relVect.Z);
                    float length = relPos.Length();

                    if (length < 225f)
                    {
                        // An entity 100 units straight ahead has view-space (0, -100), giving
                        // scale 0.2 and a blip at (0.5, 0.3).
                        float scale = length / RADAR_DIST;

                        Vector2 normVect = Vector2.Normalize(relPos);
                        Vector2 blipPos = normVect * scale + m_offset;

                        // Types are tested in order and each entity gets at most one blip; any
                        // Enemy subclass uses the enemy pool.
                        if (entity is Landmass)
                        {
                            if (landmassBlipIndex < POOL_SIZE)
                            {
                                m_landmassBlipPool[landmassBlipIndex].OriginalPosition = blipPos;
                                m_landmassBlipPool[landmassBlipIndex++].Visible = true;
                            }
                        }
                        else if (entity is Enemy)
                        {
                            if (enemyBlipIndex < POOL_SIZE)
                            {
                                m_enemyBlipPool[enemyBlipIndex].OriginalPosition = blipPos;
                                m_enemyBlipPool[enemyBlipIndex++].Visible = true;
                            }
                        }
                        else if (entity is EnemyBullet)
                        {
                            if (bulletBlipIndex < POOL_SIZE)
                            {
                                m_bulletBlipPool[bulletBlipIndex].OriginalPosition = blipPos;
                                m_bulletBlipPool[bulletBlipIndex++].Visible = true;
                            }
                        }
                        else if (entity is TowerRemains)
                        {
                            if (remainsBlipIndex < POOL_SIZE)
                            {
                                m_remainsBlipPool[remainsBlipIndex].OriginalPosition = blipPos;
                                m_remainsBlipPool[remainsBlipIndex++].Visible = true;
                            }
                        }
                    }
                }
            }
        }
    }
}

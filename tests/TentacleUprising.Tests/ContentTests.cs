/*
 * Checks, through the running game, that the content and the code agree. Every entity name the
 * code asks for must map to models, textures and effects that load, and every UI element's
 * handler, font and texture must resolve. The title and main levels must spawn the expected
 * entities in the expected order. The marker dictionary that MarkerModelProcessor puts in
 * Model.Tag must reach the entities built from that model. Each test runs its body through
 * GameThread.Run, and the tests that change game state reset the subsystems and clear NewEntities
 * in a finally block, so later tests on the same instance see no leftover entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace TentacleUprising.Tests
{
    /// <summary>
    /// The game's content (Content/Config, Content/Levels and the built art) loads through
    /// ResourceManager, and every name the code looks up resolves. Runs on the shared game
    /// instance (GameThread), under Xvfb.
    /// </summary>
    public class ContentTests
    {
        /// <summary>
        /// Path handed to ResourceManager.GetUICollection; every set in s_uiSets must appear in the
        /// collection it loads.
        /// </summary>
        private const string UiFile = "Content/Config/ui.xml";

        /// <summary>
        /// Every name TentacleUprisingExecutor.CreateEntity is asked for by the code.
        /// </summary>
        private static readonly string[] s_entityNames =
        {
            "Explosion", "SmokeExplosion", "SmokeTrail", "SmokePlume", "Ship", "CrabFighter",
            "CrabFighterElite", "LobsterFrigate", "LobsterFrigateBoss", "ClawTurret", "ClawTurretBoss",
            "CrabFighterSquad3", "CrabFighterSquad5", "CrabFighterEliteSquad3", "CrabFighterEliteSquad5",
            "LaserTower", "LaserTowerRemains", "Landmass", "Building", "TractorBeam", "PlayerBullet",
            "PlayerMissile", "TowerMissile", "EnemyBullet", "TentacleStick", "Cockpit",
            "IncomingWarning", "VictoryScreen"
        };

        /// <summary>
        /// Names that must be keys of the collection's UISetMap, looked up as handles through H.
        /// </summary>
        private static readonly string[] s_uiSets =
        {
            "SplashScreen", "TitleScreen", "MainMenu", "OptionsMenu", "PauseMenu", "GameHud",
            "GameOverMenu", "IncomingWarning", "VictoryScreen"
        };

        /// <summary>
        /// Turns a name into the Handle that UISetMap, UIManager.Functions and entity Markers are
        /// keyed by, so the lookups below go by handle rather than by string.
        /// </summary>
        private static Handle H(string name)
        {
            return Handle.GetHandle(name);
        }

        [Fact]
        public void CatalogAndUiResolveEveryNameTheCodeLooksUp()
        {
            GameThread.Run(game =>
            {
                // One collection serves both the catalog checks and the UI checks below, so all of
                // this test's content goes through the same ResourceManager.
                ResourceManager resources = game.ResourceManager;
                Defaults d = Defaults.Instance;
                // The four effect names from Defaults are the only ones a catalog entry may name;
                // any other effect name fails the Contains check below.
                string[] effects = { d.ToonEffect, d.StandardEffect, d.ParticleEffect, d.SkyboxEffect };

                foreach (string name in s_entityNames)
                {
                    // A name the catalog lacks fails here, before the per-entry checks run.
                    EntityCatalogEntry entry = EntityCatalog.Instance.Entities[name];
                    Assert.All(entry.Models, m => Assert.NotNull(resources.GetModel(m.Name)));
                    Assert.All(entry.Textures, t => Assert.NotNull(resources.GetTexture(t.Name)));
                    Assert.All(entry.Effects, e => Assert.Contains(e.Name, effects));
                    // Model passes index Textures[j] per model; quads draw Textures[0].
                    Assert.True(entry.Textures.Count >= entry.Models.Count, name);
                    // An entry with no effects passes even with no textures; an entry that has
                    // effects but zero textures fails, and the entity name becomes the failure
                    // message.
                    Assert.True(entry.Effects.Count == 0 || entry.Textures.Count > 0, name);
                }
                // Three textures are looked up by a fixed name, apart from the catalog loop.
                Assert.NotNull(resources.GetTexture("Textures/toonshading"));
                Assert.NotNull(resources.GetTexture("Textures/lasertowericon"));
                Assert.NotNull(resources.GetTexture("Textures/repairbg"));

                // The UI description is loaded once; the set checks, the tree walk and the menu
                // and HUD checks all read this one collection.
                UICollection ui = resources.GetUICollection(UiFile);
                foreach (string set in s_uiSets)
                {
                    // The set name is the assertion message, so a failure says which set is
                    // missing.
                    Assert.True(ui.UISetMap.ContainsKey(H(set)), set);
                }

                // Every element is of a known type, and its handler, font and texture resolve.
                Stack<UIElementDesc> descs = new Stack<UIElementDesc>(ui.UISets.SelectMany(s => s.UIElementDescs));
                // An explicit stack walks the element tree depth-first. It starts with the
                // top-level descriptions of every set, and each popped description pushes its
                // children, so nested elements at any depth are checked.
                while (descs.Count > 0)
                {
                    UIElementDesc desc = descs.Pop();
                    Assert.Contains(desc.Type, new[] { "Label", "Button", "Menu", "ChangerButton" });
                    // A null OnClick, font or texture means the element has none and passes. Any
                    // value that is set must resolve to a registered function, a font or a
                    // texture.
                    Assert.True(desc.OnClick == null || game.UIManager.Functions.ContainsKey(H(desc.OnClick)), desc.OnClick);
                    Assert.True(desc.Font == null || resources.GetFont(desc.Font) != null);
                    Assert.True(desc.Texture == null || resources.GetTexture(desc.Texture) != null);
                    desc.Children.ForEach(descs.Push);
                }

                // GetElement returns the general element type; the cast throws
                // InvalidCastException, failing the test, if OptionsMenu is not a Menu.
                Menu options = (Menu)ui.UISetMap[H("OptionsMenu")].GetElement("OptionsMenu");
                foreach (string choice in new[] { "FullscreenOn", "FullscreenOff" })
                {
                    // Each choice must be a child of its option row, and Assert.IsType requires
                    // exactly Label, not a subclass.
                    Assert.IsType<Label>(options.GetChild("FullscreenOption").GetChild(choice));
                }
                foreach (string choice in new[] { "ToonHigh", "ToonMedium", "ToonLow" })
                {
                    Assert.IsType<Label>(options.GetChild("ToonOption").GetChild(choice));
                }
                // The resolution row is a ChangerButton itself; no children of it are checked.
                Assert.IsType<ChangerButton>(options.GetChild("ResolutionOption"));

                // The HUD labels looked up by name here are the ones EnemyJobTests reads: Energy
                // for its caption, Red for the hit flash.
                UISet hud = ui.UISetMap[H("GameHud")];
                foreach (string label in new[] { "Energy", "Repair", "MissileTimer", "Red", "Crosshair" })
                {
                    Assert.IsType<Label>(hud.GetElement(label));
                }
                foreach (string blip in new[] { "LandmassBlip", "EnemyBlip", "BulletBlip", "RemainsBlip" })
                {
                    // Radar blips are children of the RadarBG element, not top-level HUD elements.
                    Assert.IsType<Label>(hud.GetElement("RadarBG").GetChild(blip));
                }

                // Menus start with a selection, blink it and name cues the sound bank has.
                foreach (string set in new[] { "MainMenu", "OptionsMenu", "PauseMenu", "GameOverMenu" })
                {
                    // Single fails if a set has no Menu among its top-level elements, or more than
                    // one.
                    Menu menu = ui.UISetMap[H(set)].UIElements.OfType<Menu>().Single();
                    Assert.Equal("blink", menu.Effect);
                    Assert.NotNull(menu.SelectedItem);
                    // No result is checked; each menu's scroll and confirm cue names only have to
                    // go through PlaySound without failing the test.
                    game.SoundManager.PlaySound(menu.ScrollSound);
                    game.SoundManager.PlaySound(menu.ConfirmSound);
                }
            });
        }

        [Fact]
        public void LevelsLoadAndSpawnTheirEntities()
        {
            GameThread.Run(game =>
            {
                // The finally block resets the subsystems and drops queued entities, so the next
                // test on the shared game does not start inside this level.
                try
                {
                    // Reset before loading, so that entities left by earlier tests do not add to
                    // the counts below.
                    game.ResetSubsystems();
                    game.GameState.Phase = GamePhase.TitleScreen;
                    game.InitializeTitleScreenPhase();
                    Level title = game.GameState.Level;
                    // The title level uses empty strings, not null, for its terrain and tile
                    // files; the main level below is only checked to have a non-null tile file.
                    Assert.Equal("", title.TerrainFile);
                    Assert.Equal("", title.TileFile);
                    // Spawned entities are counted only after three frames have run.
                    GameThread.Frames(game, 3);
                    Assert.Contains(game.GameState.Entities, e => e is LobsterFrigate);
                    // Exactly two turrets: a third one, or a missing one, fails the test.
                    Assert.Equal(2, game.GameState.Entities.Count(e => e is ClawTurret));

                    game.GameState.Phase = GamePhase.Gameplay;
                    game.InitializeGameplayPhase();
                    Level main = game.GameState.Level;
                    Assert.NotNull(main.TileFile);
                    Assert.NotNull(main.Terrain);
                    // Compared by reference: the collision system must hold the very Terrain
                    // object the level holds.
                    Assert.Same(main.Terrain, game.Collision.Terrain);
                    foreach (string wall in new[] { main.FrontWallTexture, main.SideWallTexture, main.FloorTexture, main.CeilingTexture })
                    {
                        Assert.NotNull(game.ResourceManager.GetTexture(wall));
                    }
                    // Names from both levels must exist in the catalog. Each trigger must equal
                    // the OnDeath or OnSpawn of some entity in the main level, so the title
                    // level's triggers are also checked against the main level.
                    foreach (LevelEntity e in main.LevelEntities.Concat(title.LevelEntities))
                    {
                        Assert.True(EntityCatalog.Instance.Entities.ContainsKey(e.Name), e.Name);
                        Assert.True(e.Trigger == null || main.LevelEntities.Any(o => o.OnDeath == e.Trigger || o.OnSpawn == e.Trigger));
                    }

                    // The ship comes first, inside its box; the boss arrives after the warning. A
                    // frame may run several updates, so the test steps until the boss is there.
                    bool warned = false;
                    LobsterFrigateBoss frigate = null;
                    // At most 2000 frames, stopping as soon as a boss exists. warned records
                    // whether the warning showed on any frame along the way, since it may be gone
                    // by the time the boss arrives.
                    for (int i = 0; i < 2000 && frigate == null; i++)
                    {
                        GameThread.Frames(game, 1);
                        warned |= game.GameState.Entities.Any(e => e is IncomingWarning);
                        // SingleOrDefault throws if two bosses exist at once, failing the test.
                        frigate = game.GameState.Entities.OfType<LobsterFrigateBoss>().SingleOrDefault();
                    }
                    Assert.True(warned);
                    Assert.NotNull(frigate);
                    List<Entity> entities = game.GameState.Entities;
                    Ship ship = entities.OfType<Ship>().Single();
                    // The ship's index must come before the first Landmass. When no landmass
                    // exists, FindIndex returns -1 and this check fails as well.
                    Assert.True(entities.IndexOf(ship) < entities.FindIndex(e => e is Landmass));
                    // The ship must lie within ±300 on X and Z and within ±100 on Y of the origin.
                    Assert.InRange(Math.Abs(ship.Position.X), 0, 300);
                    Assert.InRange(Math.Abs(ship.Position.Y), 0, 100);
                    Assert.InRange(Math.Abs(ship.Position.Z), 0, 300);
                    Assert.Contains(entities, e => e is Landmass);
                    Assert.Contains(entities, e => e is LaserTowerRemains);
                    Assert.Contains(entities, e => e is Building);
                    Assert.Contains(entities, e => e is CrabFighter);
                    Assert.Equal(2, entities.Count(e => e is ClawTurretBoss));
                    // The boss must be no farther from the ship than the camera's far plane
                    // distance.
                    Assert.InRange(Vector3.Distance(ship.Position, frigate.Position), 0, game.Camera.FarPlane);

                    // The boss's death event brings up the victory screen.
                    frigate.Active = false;
                    GameThread.Frames(game, 2);
                    Assert.Contains(game.GameState.Entities, e => e is Victory);
                    Assert.Equal(GamePhase.Paused, game.GameState.Phase);
                }
                finally
                {
                    // Runs whether or not an assertion failed, so the level's entities do not leak
                    // into later tests.
                    game.ResetSubsystems();
                    game.GameState.NewEntities.Clear();
                }
            });
        }

        [Fact]
        public void MarkerProcessorOutputReachesRenderableEntity()
        {
            GameThread.Run(game =>
            {
                Model frigateModel = game.ResourceManager.GetModel("Models/frigate");
                // Assert.IsType checks that Tag is exactly this dictionary type and returns it
                // cast, so the indexers below read what the processor stored.
                Dictionary<string, Vector4> markers = Assert.IsType<Dictionary<string, Vector4>>(frigateModel.Tag);
                // Centre and radius of each marker mesh of Models/frigate.obj.
                Assert.InRange(Vector4.Distance(new Vector4(0, 0, 0, 1.5f), markers["BoundingSphere"]), 0, 1e-4f);
                Assert.InRange(Vector4.Distance(new Vector4(-5, 0.2f, 0, 0.25f), markers["marker1"]), 0, 1e-4f);
                Assert.InRange(Vector4.Distance(new Vector4(5, 0.2f, 0, 0.25f), markers["marker2"]), 0, 1e-4f);
                // The three meshes that still carry "transform" in their names match the three
                // marker keys read above.
                Assert.Equal(3, frigateModel.Meshes.Count(m => m.Name.Contains("transform")));
                // A model with no marker mesh leaves Tag null rather than holding an empty
                // dictionary.
                Assert.Null(game.ResourceManager.GetModel("Models/cockpit").Tag);

                try
                {
                    // CreateEntity returns an Entity; the cast fails the test if the catalog
                    // builds some other type under this name.
                    LobsterFrigateBoss boss = (LobsterFrigateBoss)game.Executor.CreateEntity("LobsterFrigateBoss");
                    // The entity's Markers are keyed by handle and hold the same Vector4 the
                    // processor stored.
                    Assert.Equal(markers["marker1"], boss.Markers[H("marker1")]);
                    // The turret positions are the xyz centres of marker1 and marker2, left at x =
                    // -5 and right at x = +5.
                    Assert.InRange(Vector3.Distance(new Vector3(-5, 0.2f, 0), boss.LeftTurretPosition), 0, 1e-4f);
                    Assert.InRange(Vector3.Distance(new Vector3(5, 0.2f, 0), boss.RightTurretPosition), 0, 1e-4f);
                    // The entity's sphere encloses the box around the marker's sphere.
                    Assert.Equal(1.5f * (float)Math.Sqrt(3), boss.BoundingSphere.Radius, 3);
                    // Built from two models, the box keeps the larger sphere's extent on each axis.
                    RenderableEntity pair = new RenderableEntity(new[] { frigateModel, game.ResourceManager.GetModel("Models/block") }, new Texture[0], new string[0]);
                    // The expected radius is 1.5·√3 ≈ 2.598, the corner of a cube of half side
                    // 1.5. With Models/block added the result is unchanged, so the block's extent
                    // exceeds the frigate's on no axis. Empty texture and effect arrays are passed
                    // because only the bounding sphere is checked.
                    Assert.Equal(1.5f * (float)Math.Sqrt(3), pair.BoundingSphere.Radius, 3);

                    Landmass landmass = (Landmass)game.Executor.CreateEntity("Landmass");
                    // A fresh Landmass is expected to report Vector3.Zero as its TowerPosition.
                    Assert.Equal(Vector3.Zero, landmass.TowerPosition);
                    // The plain ClawTurret, not only the boss, must carry a marker1 entry.
                    Assert.True(game.Executor.CreateEntity("ClawTurret").Markers.ContainsKey(H("marker1")));
                }
                finally
                {
                    // Reset even after a failure, since the entities created above are queued in
                    // NewEntities.
                    game.ResetSubsystems();
                    game.GameState.NewEntities.Clear();
                }
            });
        }
    }
}

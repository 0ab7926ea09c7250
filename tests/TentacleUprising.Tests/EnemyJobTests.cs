using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace TentacleUprising.Tests
{
    /// <summary>
    /// Jobs 11 (enemies), 12 (boss) and 16 (toon detail) through the running game, then the rules
    /// they rest on. Runs on the shared game instance (GameThread), under Xvfb.
    /// </summary>
    public class EnemyJobTests
    {
        private static Handle H(string name)
        {
            return Handle.GetHandle(name);
        }

        private static UISet Set(TentacleUprisingMain game, string name)
        {
            return game.ResourceManager.GetUICollection("Content/Config/ui.xml").UISetMap[H(name)];
        }

        /// <summary>
        /// Main menu's Start Game: level_main loads and the executor runs.
        /// </summary>
        private static Ship StartGame(TentacleUprisingMain game)
        {
            game.ResetSubsystems();
            game.UIManager.Functions[H("StartGame")](null, EventArgs.Empty);
            GameThread.Frames(game, 2);
            return game.GameState.Entities.OfType<Ship>().Single();
        }

        /// <summary>
        /// Steps the game until the condition holds, at most the given number of frames.
        /// </summary>
        private static void StepUntil(TentacleUprisingMain game, Func<bool> condition, int frames)
        {
            for (int i = 0; i < frames && !condition(); i++)
            {
                GameThread.Frames(game, 1);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Names of the cues playing in the game's sound engine (SoundManager.PlaySound keeps no
        /// handle).
        /// </summary>
        private static List<string> PlayingCues(TentacleUprisingMain game)
        {
            object engine = typeof(SoundManager).GetField("m_audioEngine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.SoundManager);
            IEnumerable cues = (IEnumerable)typeof(AudioEngine).GetField("ActiveCues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
            return cues.Cast<Cue>().Where(c => c.IsPlaying).Select(c => c.Name).ToList();
        }

        private static int Sum(Color c)
        {
            return c.R + c.G + c.B;
        }

        private static PlayerBullet Shot(TentacleUprisingMain game)
        {
            return (PlayerBullet)game.Executor.CreateEntity("PlayerBullet");
        }

        private static int VisibleBlips(TentacleUprisingMain game, string texture)
        {
            return Set(game, "GameHud").GetElement("RadarBG").Children.Count(b => b.Visible && b.TextureName == texture);
        }

        private static void Clean(TentacleUprisingMain game)
        {
            game.ResetSubsystems();
            game.GameState.NewEntities.Clear();
            game.GameState.Phase = GamePhase.TitleScreen;
        }

        [Fact]
        public void Job11_FighterSquadsDiveFireAndTheirBulletsCostEnergy()
        {
            GameThread.Run(game =>
            {
                try
                {
                    Ship ship = StartGame(game);
                    StepUntil(game, () => game.GameState.Entities.OfType<CrabFighter>().Count() == 3, 300);
                    List<CrabFighter> squad = game.GameState.Entities.OfType<CrabFighter>().ToList();
                    Assert.All(squad, f => Assert.Equal(FighterState.Patrol, f.State));

                    // The player flies up to the squad: it dives and fires.
                    ship.Position = squad[0].Position + new Vector3(0, 0, -40);
                    StepUntil(game, () => game.GameState.Entities.Any(e => e is EnemyBullet), 300);
                    Assert.Contains(squad, f => f.State != FighterState.Patrol);
                    EnemyBullet bullet = game.GameState.Entities.OfType<EnemyBullet>().First();
                    Assert.Contains("enemylaser", PlayingCues(game));

                    // A hit costs energy and flashes the screen red.
                    ship.OnCollide(bullet);
                    Assert.Equal(ship.MaxHealth - bullet.Damage, ship.Health);
                    Assert.True(Set(game, "GameHud").GetElement("Red").Visible);
                    GameThread.Frames(game, 1);
                    Assert.Equal("Energy: " + (int)(ship.Health / (float)ship.MaxHealth * 100f), ((Label)Set(game, "GameHud").GetElement("Energy")).Caption);

                    // The radar shows the landmasses, the fighters, the bullet and the remains.
                    Assert.Equal(5, VisibleBlips(game, "Textures/landmass"));
                    Assert.Equal(3, VisibleBlips(game, "Textures/fighter"));
                    Assert.Equal(1, VisibleBlips(game, "Textures/remains"));
                    StepUntil(game, () => VisibleBlips(game, "Textures/red") > 0, 100);
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void Job12_BossWarnsCirclesFiresAndDiesToVictoryOnceItsTurretsFall()
        {
            GameThread.Run(game =>
            {
                try
                {
                    StartGame(game);
                    UISet warning = Set(game, "IncomingWarning");
                    StepUntil(game, () => warning.Visible, 400);
                    Assert.Contains("confirm", PlayingCues(game));
                    StepUntil(game, () => !warning.Visible, 10);

                    StepUntil(game, () => game.GameState.Entities.Any(e => e is LobsterFrigateBoss), 200);
                    LobsterFrigateBoss boss = game.GameState.Entities.OfType<LobsterFrigateBoss>().Single();
                    Vector3 start = boss.Position;
                    float radius = new Vector2(start.X, start.Z).Length();
                    StepUntil(game, () => game.GameState.Entities.OfType<EnemyBullet>().Any(
                        b => Vector3.Distance(b.Position, boss.LeftTurret.Position) < 10 || Vector3.Distance(b.Position, boss.RightTurret.Position) < 10), 100);
                    // It circles the level's centre at the height it came in.
                    Assert.NotEqual(start, boss.Position);
                    Assert.Equal(radius, new Vector2(boss.Position.X, boss.Position.Z).Length(), 0);
                    Assert.Equal(start.Y, boss.Position.Y);

                    // Shots bounce off while a turret stands.
                    boss.OnCollide(Shot(game));
                    boss.LeftTurret.Health = 10;
                    boss.LeftTurret.OnCollide(Shot(game));
                    GameThread.Frames(game, 1);
                    boss.OnCollide(Shot(game));
                    Assert.Equal(8000, boss.Health);
                    boss.RightTurret.Health = 10;
                    boss.RightTurret.OnCollide(Shot(game));
                    GameThread.Frames(game, 1);
                    boss.OnCollide(Shot(game));
                    Assert.Equal(7990, boss.Health);

                    // The killing shot starts the chain of explosions and the fade.
                    boss.Health = 10;
                    boss.OnCollide(Shot(game));
                    GameThread.Frames(game, 10);
                    Assert.Contains(game.GameState.Entities, e => e is ExplosionEmitter x && x.MaxSize == 50);
                    Assert.Contains("shipexplosion", PlayingCues(game));
                    Assert.InRange(boss.Render().Alpha, 0f, 0.95f);
                    StepUntil(game, () => !game.GameState.Entities.Contains(boss), 200);
                    GameThread.Frames(game, 2);
                    Assert.True(Set(game, "VictoryScreen").Visible);
                    Assert.Equal(GamePhase.Paused, game.GameState.Phase);
                }
                finally
                {
                    Set(game, "VictoryScreen").Visible = false;
                    Clean(game);
                }
            });
        }

        [Fact]
        public void Job16_ToonDetailLevelsDrawDifferently()
        {
            GameThread.Run(game =>
            {
                RendererOptions options = game.Renderer.Options;
                try
                {
                    game.ResetSubsystems();
                    game.GameState.Phase = GamePhase.TitleScreen;
                    game.InitializeTitleScreenPhase();
                    GameThread.Frames(game, 3);
                    Executor executor = game.Executor;
                    executor.Paused = true;

                    // The title's frigate and turrets are toon models; the same frame at each level.
                    Dictionary<DetailLevel, Color[]> frames = new Dictionary<DetailLevel, Color[]>();
                    foreach (DetailLevel level in new[] { DetailLevel.Low, DetailLevel.Medium, DetailLevel.High })
                    {
                        game.Renderer.Options.ToonDetail = level;
                        game.Renderer.Render(0.0f);
                        PresentationParameters pp = game.GraphicsDevice.PresentationParameters;
                        frames[level] = new Color[pp.BackBufferWidth * pp.BackBufferHeight];
                        game.GraphicsDevice.GetBackBufferData(frames[level]);
                    }

                    // Medium outlines the toon models inside their technique: it only darkens
                    // pixels of Low's frame. High outlines in the full-screen pass, in black.
                    Color[] low = frames[DetailLevel.Low];
                    Color[] medium = frames[DetailLevel.Medium];
                    int[] changed = Enumerable.Range(0, low.Length).Where(i => low[i] != medium[i]).ToArray();
                    Assert.NotEmpty(changed);
                    Assert.All(changed, i => Assert.True(Sum(medium[i]) < Sum(low[i])));
                    Assert.True(frames[DetailLevel.High].Count(c => Sum(c) < 30) > low.Count(c => Sum(c) < 30) + 1000);
                    Assert.False(frames[DetailLevel.Medium].SequenceEqual(frames[DetailLevel.High]));
                }
                finally
                {
                    game.Renderer.Options = options;
                    Clean(game);
                }
            });
        }
    }
}

/*
 * Drives the running game through the enemy, boss and toon-detail behaviour and checks what a
 * player would see. It checks the states of fighters, squads, turrets and the boss, health changes
 * from hits, HUD labels and radar blips, sound cues and back-buffer pixels. Most tests start the
 * main level through StartGame, which calls the handler the main menu uses, then step frames with
 * StepUntil until a condition holds. Entities are also created straight from the executor and
 * updated by hand, to reach states the level would take long to reach. Every test ends with Clean
 * in a finally block, returning the shared game to the title phase with no queued entities.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using static TentacleUprising.Tests.GameThread;

namespace TentacleUprising.Tests
{
    /// <summary>
    /// Jobs 11 (enemies), 12 (boss) and 16 (toon detail) through the running game, then the rules
    /// they rest on. Runs on the shared game instance (GameThread), under Xvfb.
    /// </summary>
    public class EnemyJobTests
    {
        /// <summary>
        /// Same handle lookup as in ContentTests: UIManager.Functions and Markers are keyed by
        /// Handle.
        /// </summary>
        private static Handle H(string name)
        {
            return Handle.GetHandle(name);
        }

        /// <summary>
        /// Main menu's Start Game: level_main loads and the executor runs.
        /// </summary>
        private static Ship StartGame(TentacleUprisingMain game)
        {
            // Resets first so the level starts from nothing. It then calls the handler registered
            // under StartGame with a null sender and empty arguments, as a button press would, and
            // runs two frames so the ship is in Entities. Single fails if there is no ship or more
            // than one.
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
            // The condition is tested before each frame, so no frame runs once it holds. If the
            // limit is reached, for example 300 frames, the final Assert fails with the condition
            // still false.
            for (int i = 0; i < frames && !condition(); i++)
            {
                GameThread.Frames(game, 1);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Brightness as the plain sum of the three colour channels, 0 to 765, ignoring alpha; used
        /// to tell which of two pixels is darker.
        /// </summary>
        private static int Sum(Color c)
        {
            return c.R + c.G + c.B;
        }

        /// <summary>
        /// A fresh player bullet from the catalog, used only as the object passed to OnCollide; it
        /// is not positioned.
        /// </summary>
        private static PlayerBullet Shot(TentacleUprisingMain game)
        {
            return (PlayerBullet)game.Executor.CreateEntity("PlayerBullet");
        }

        /// <summary>
        /// Counts the radar blips that are visible and show the given texture; hidden blips with
        /// the same texture are not counted.
        /// </summary>
        private static int VisibleBlips(TentacleUprisingMain game, string texture)
        {
            return Set(game, "GameHud").GetElement("RadarBG").Children.Count(b => b.Visible && b.TextureName == texture);
        }

        /// <summary>
        /// Returns the shared game to the title phase with no queued entities, so the next test
        /// starts from the same point.
        /// </summary>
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
                    // Waits for exactly three fighters, one squad of three, and checks that all of
                    // them patrol before the ship comes near.
                    StepUntil(game, () => game.GameState.Entities.OfType<CrabFighter>().Count() == 3, 300);
                    List<CrabFighter> squad = game.GameState.Entities.OfType<CrabFighter>().ToList();
                    Assert.All(squad, f => Assert.Equal(FighterState.Patrol, f.State));

                    // The player flies up to the squad: it dives and fires.
                    ship.Position = squad[0].Position + new Vector3(0, 0, -40);
                    // The ship is placed 40 units along -Z from the first fighter. The wait ends
                    // at the first enemy bullet; by then at least one fighter must have left
                    // Patrol and the enemy laser cue must be playing.
                    StepUntil(game, () => game.GameState.Entities.Any(e => e is EnemyBullet), 300);
                    Assert.Contains(squad, f => f.State != FighterState.Patrol);
                    EnemyBullet bullet = game.GameState.Entities.OfType<EnemyBullet>().First();
                    Assert.Contains(Cues(game, "enemylaser"), c => c.IsPlaying);

                    // A hit costs energy and flashes the screen red.
                    int health = ship.Health;
                    // OnCollide is called directly, without the collision system: health drops by
                    // exactly the bullet's Damage, and the red flash label shows at once.
                    ship.OnCollide(bullet);
                    Assert.Equal(health - bullet.Damage, ship.Health);
                    Assert.True(Set(game, "GameHud").GetElement("Red").Visible);
                    GameThread.Frames(game, 1);
                    // Later shots of the diving squad may hit as well.
                    int energy = int.Parse(((Label)Set(game, "GameHud").GetElement("Energy")).Caption.Substring("Energy: ".Length));
                    Assert.InRange(energy, ship.Health * 100 / ship.MaxHealth, 98);

                    // The radar shows the landmasses, the fighters, the bullet and the remains.
                    Assert.Equal(5, VisibleBlips(game, "Textures/landmass"));
                    Assert.Equal(3, VisibleBlips(game, "Textures/fighter"));
                    Assert.Equal(1, VisibleBlips(game, "Textures/remains"));
                    StepUntil(game, () => VisibleBlips(game, "Textures/red") > 0, 100);

                    // Two fighters flying at each other stop where their spheres touch.
                    float reach = 2 * squad[1].BoundingSphere.Radius;
                    // The gap between the two fighters starts at reach + 1, and their velocities
                    // close it at 4 per time unit. If they moved their full 2 units each in the
                    // collision update of 1, the gap would become reach − 3. Instead the check
                    // expects them exactly two radii apart, to three decimals.
                    squad[1].Position = new Vector3(250, 80, 250);
                    squad[1].Velocity = new Vector3(2, 0, 0);
                    squad[2].Position = new Vector3(251 + reach, 80, 250);
                    squad[2].Velocity = new Vector3(-2, 0, 0);
                    game.Collision.Update(1f);
                    Assert.Equal(reach, Vector3.Distance(squad[1].Position, squad[2].Position), 3);
                }
                finally
                {
                    // Runs even after a failed assertion, so the level and its squads do not carry
                    // into the next test.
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
                    // The warning must show within 400 frames with the confirm cue playing, then
                    // hide within 10 more frames.
                    StepUntil(game, () => warning.Visible, 400);
                    Assert.Contains(Cues(game, "confirm"), c => c.IsPlaying);
                    StepUntil(game, () => !warning.Visible, 10);

                    StepUntil(game, () => game.GameState.Entities.Any(e => e is LobsterFrigateBoss), 200);
                    LobsterFrigateBoss boss = game.GameState.Entities.OfType<LobsterFrigateBoss>().Single();
                    // The boss's start position and its horizontal distance from the Y axis are
                    // recorded, to compare with its position after it moves.
                    Vector3 start = boss.Position;
                    float radius = new Vector2(start.X, start.Z).Length();
                    // Steps until the boss has moved and some enemy bullet is within 10 units of
                    // either of its turrets, which counts as the boss firing.
                    StepUntil(game, () => boss.Position != start && game.GameState.Entities.OfType<EnemyBullet>().Any(
                        b => Vector3.Distance(b.Position, boss.LeftTurret.Position) < 10 || Vector3.Distance(b.Position, boss.RightTurret.Position) < 10), 100);
                    // It circles the level's centre at the height it came in.
                    Assert.NotEqual(start, boss.Position);
                    // The radius is compared rounded to whole units, so small drift passes, while
                    // the height must match exactly.
                    Assert.Equal(radius, new Vector2(boss.Position.X, boss.Position.Z).Length(), 0);
                    Assert.Equal(start.Y, boss.Position.Y);

                    // Shots bounce off while a turret stands.
                    boss.OnCollide(Shot(game));
                    // Each turret is set to 10 health so that one shot kills it, and a frame runs
                    // before the boss is hit again. With the left turret down the boss stays at
                    // 8000. Once the right turret falls, one shot costs 10, leaving 7990.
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
                    // From 10 health one shot reaches zero. The boss's explosion is told apart by
                    // MaxSize 50, where a fighter's in another test is 18.
                    boss.OnCollide(Shot(game));
                    StepUntil(game, () => game.GameState.Entities.Any(e => e is ExplosionEmitter x && x.MaxSize == 50), 20);
                    Assert.Contains(Cues(game, "shipexplosion"), c => c.IsPlaying);
                    // An alpha below 0.99 shows the boss has begun to fade while its explosions
                    // run.
                    Assert.InRange(boss.Render().Alpha, 0f, 0.99f);
                    // Up to 200 frames for the boss to leave Entities, then two more before the
                    // victory set and the Paused phase are checked.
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
                    // With the executor paused and each render at time 0, the three frames differ
                    // only by ToonDetail.
                    executor.Paused = true;

                    // The title's frigate and turrets are toon models; the same frame at each level.
                    Dictionary<DetailLevel, Color[]> frames = new Dictionary<DetailLevel, Color[]>();
                    foreach (DetailLevel level in new[] { DetailLevel.Low, DetailLevel.Medium, DetailLevel.High })
                    {
                        game.Renderer.Options.ToonDetail = level;
                        // Each level renders one frame and reads back the whole back buffer, width
                        // × height colours; for example 800×600 gives 480000.
                        game.Renderer.Render(0.0f);
                        PresentationParameters pp = game.GraphicsDevice.PresentationParameters;
                        frames[level] = new Color[pp.BackBufferWidth * pp.BackBufferHeight];
                        game.GraphicsDevice.GetBackBufferData(frames[level]);
                    }

                    // Medium outlines the toon models inside their technique: it only darkens
                    // pixels of Low's frame. High outlines in the full-screen pass, in black.
                    Color[] low = frames[DetailLevel.Low];
                    Color[] medium = frames[DetailLevel.Medium];
                    // Indices where Medium differs from Low: there must be at least one, and in
                    // each of them Medium's pixel must be darker by channel sum.
                    int[] changed = Enumerable.Range(0, low.Length).Where(i => low[i] != medium[i]).ToArray();
                    Assert.NotEmpty(changed);
                    Assert.All(changed, i => Assert.True(Sum(medium[i]) < Sum(low[i])));
                    // High must have over 1000 more near-black pixels than Low, sum under 30 of
                    // 765, and its frame must not equal Medium's.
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

        [Fact]
        public void FighterPatrolsUntilTheShipIsNearOrItLeavesTheBoxThenDivesAndRetreats()
        {
            GameThread.Run(game =>
            {
                try
                {
                    Ship ship = StartGame(game);
                    // Local helper: a fresh fighter placed at an offset from the ship and updated
                    // once, so it sets its state, target and velocity.
                    Fighter Make(Vector3 offset)
                    {
                        Fighter f = (Fighter)game.Executor.CreateEntity("CrabFighter");
                        f.Position = ship.Position + offset;
                        f.Update(1);
                        return f;
                    }

                    // Far inside the box it patrols straight on, with the ship as its target.
                    Fighter patrol = Make(new Vector3(0, 0, -200));
                    // 200 units ahead (Vector3.Forward is -Z) the fighter stays in Patrol, flies
                    // forward at its Speed, and still patrols after a second update.
                    Assert.Equal(FighterState.Patrol, patrol.State);
                    Assert.Same(ship, patrol.Target);
                    Assert.Equal(Vector3.Forward * patrol.Speed, patrol.Velocity);
                    patrol.Update(1);
                    Assert.Equal(FighterState.Patrol, patrol.State);

                    // In aggro range, or out of the box however far, it attacks.
                    Fighter near = Make(new Vector3(0, 0, -100));
                    // 100 units ahead triggers an attack where 200 did not, so the aggro range
                    // lies between those two distances; 400 units along X triggers one too.
                    near.Update(1);
                    Assert.NotEqual(FighterState.Patrol, near.State);
                    Fighter outside = Make(new Vector3(400, 0, 0));
                    outside.Update(1);
                    Assert.NotEqual(FighterState.Patrol, outside.State);

                    // Diving it speeds at the ship, turns to face its way and pulls out at
                    // SwoopRange; retreating it turns back once AggroRange away.
                    near.State = FighterState.Swoop;
                    // Velocity is zeroed before the update, so the positive dot product shows the
                    // dive itself points the fighter toward the ship.
                    near.Velocity = Vector3.Zero;
                    near.Update(1);
                    Assert.Equal(SwoopingState.Diving, near.SwoopingState);
                    Assert.True(Vector3.Dot(near.Velocity, ship.Position - near.Position) > 0);
                    near.Update(1);
                    Assert.True(Vector3.Dot(near.Direction, ship.Position - near.Position) > 0);
                    // One unit inside SwoopRange switches to Retreat. At 12 units it keeps
                    // retreating. One unit beyond AggroRange it dives again.
                    near.Position = ship.Position + new Vector3(0, 0, -near.SwoopRange + 1);
                    near.Update(1);
                    Assert.Equal(SwoopingState.Retreat, near.SwoopingState);
                    near.Position = ship.Position + new Vector3(0, 0, -12);
                    near.Update(1);
                    Assert.Equal(SwoopingState.Retreat, near.SwoopingState);
                    near.Position = ship.Position + new Vector3(0, 0, -near.AggroRange - 1);
                    near.Update(1);
                    Assert.Equal(SwoopingState.Diving, near.SwoopingState);

                    // Tailgating runs the dive; with no target it patrols again.
                    near.State = FighterState.Tailgate;
                    // Five units from the ship a tailgating fighter goes to Retreat as a diving
                    // one would. With Target cleared, a swooping fighter returns to Patrol on its
                    // next update.
                    near.Position = ship.Position + new Vector3(0, 0, -5);
                    near.Update(1);
                    Assert.Equal(SwoopingState.Retreat, near.SwoopingState);
                    near.Target = null;
                    near.State = FighterState.Swoop;
                    near.Update(1);
                    Assert.Equal(FighterState.Patrol, near.State);
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void SquadsSpawnTheirMembersAroundThemAndEndWithTheLast()
        {
            GameThread.Run(game =>
            {
                try
                {
                    StartGame(game);
                    Entity squad = game.Executor.CreateEntity("CrabFighterEliteSquad5");
                    squad.Position = new Vector3(10, 20, 30);
                    // One update of the squad queues its members in NewEntities. All five must lie
                    // within 5·√3 ≈ 8.66 of the squad, the corner of a cube of half side 5.
                    squad.Update(1);
                    List<CrabFighterElite> members = game.GameState.NewEntities.OfType<CrabFighterElite>().ToList();
                    Assert.Equal(5, members.Count);
                    Assert.All(members, m => Assert.InRange((m.Position - squad.Position).Length(), 0, 5 * Math.Sqrt(3)));

                    // Elite fighters fire twice as often with twice the chance.
                    Assert.Equal(15, members[0].FireRate);
                    // 15 and 30 are the elite fighter's FireRate and FireChance as set in the
                    // catalog.
                    Assert.Equal(30, members[0].FireChance);

                    // With four members inactive the squad remains after a frame. Once the last
                    // member is inactive and two frames pass, the squad is gone from Entities.
                    members.Skip(1).ToList().ForEach(m => m.Active = false);
                    GameThread.Frames(game, 1);
                    Assert.Contains(squad, game.GameState.Entities);
                    members[0].Active = false;
                    GameThread.Frames(game, 2);
                    Assert.DoesNotContain(squad, game.GameState.Entities);

                    // A squad of zero members is refused when it is constructed.
                    Assert.Throws<InvalidOperationException>(() => new Squad("CrabFighter", 0));
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void EnemiesFadeInTakeLaserDamageSmokeAndExplodeAtZero()
        {
            GameThread.Run(game =>
            {
                try
                {
                    StartGame(game);
                    Fighter fighter = (Fighter)game.Executor.CreateEntity("CrabFighter");
                    // A new fighter starts fully transparent and is at half alpha after Update(5).
                    Assert.Equal(0f, fighter.Render().Alpha);
                    fighter.Update(5);
                    Assert.Equal(0.5f, fighter.Render().Alpha);
                    // Queued spawns are cleared so the smoke check below sees only what the hit
                    // adds.
                    game.GameState.NewEntities.Clear();

                    // Each live laser hit costs its damage and puffs smoke; spent shots and enemy
                    // bullets do nothing.
                    fighter.OnCollide(Shot(game));
                    // One live shot leaves 290. A spent shot and an enemy bullet then leave the
                    // health unchanged.
                    Assert.Equal(290, fighter.Health);
                    Assert.Contains(game.GameState.NewEntities, e => e is ExplosionEmitter);
                    PlayerBullet spent = Shot(game);
                    spent.Active = false;
                    fighter.OnCollide(spent);
                    fighter.OnCollide(game.Executor.CreateEntity("EnemyBullet"));
                    Assert.Equal(290, fighter.Health);

                    // Below 40 it trails smoke; at zero it dies, explodes and lets the trail end.
                    fighter.Health = 30;
                    // At 30, below 40, one update queues exactly one SmokeTrail.
                    game.GameState.NewEntities.Clear();
                    fighter.Update(1);
                    SmokeTrail trail = game.GameState.NewEntities.OfType<SmokeTrail>().Single();
                    fighter.Health = 10;
                    // The last 10 reach zero: the fighter deactivates, queues an explosion of
                    // MaxSize 18, and sets its trail to stop looping and deactivate once empty.
                    fighter.OnCollide(Shot(game));
                    Assert.False(fighter.Active);
                    Assert.Contains(game.GameState.NewEntities, e => e is ExplosionEmitter x && x.MaxSize == 18);
                    Assert.Contains(Cues(game, "shipexplosion"), c => c.IsPlaying);
                    Assert.False(trail.Loop);
                    Assert.True(trail.DeactivateWhenEmpty);
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void TurretsAimAtTheShipAndShieldTheFrigateUntilBothFall()
        {
            GameThread.Run(game =>
            {
                try
                {
                    Ship ship = StartGame(game);
                    LobsterFrigate frigate = (LobsterFrigate)game.Executor.CreateEntity("LobsterFrigate");
                    // Two frames after the frigate is placed, its left turret must be in Entities,
                    // 4 to 6 units away. One turret update must aim it at the ship within a dot of
                    // 0.99, about 8 degrees.
                    frigate.Position = new Vector3(50, 60, -40);
                    GameThread.Frames(game, 2);
                    ClawTurret left = frigate.LeftTurret;
                    Assert.Contains(left, game.GameState.Entities);
                    Assert.InRange(Vector3.Distance(left.Position, frigate.Position), 4, 6);
                    left.Update(1);
                    Assert.True(Vector3.Dot(left.Direction, Vector3.Normalize(ship.Position - left.Position)) > 0.99f);

                    // One turret down: a smoke plume rises from its wing, the frigate still shrugs
                    // off hits.
                    left.Health = 10;
                    // Health 10 and one shot kill the left turret. Two frames later exactly one
                    // Plume exists, and a shot leaves the frigate at 4000.
                    left.OnCollide(Shot(game));
                    Assert.False(left.Active);
                    GameThread.Frames(game, 2);
                    Assert.Single(game.GameState.Entities.OfType<Plume>());
                    Assert.False(frigate.Vulnerable);
                    frigate.OnCollide(Shot(game));
                    Assert.Equal(4000, frigate.Health);

                    // Both down: hits count until it dies, then no longer.
                    frigate.RightTurret.Health = 10;
                    // Once the right turret falls and a frame passes, the frigate is Vulnerable
                    // with two plumes. From 10 health the first shot brings it to 0, and the
                    // second leaves it at 0 rather than below.
                    frigate.RightTurret.OnCollide(Shot(game));
                    GameThread.Frames(game, 1);
                    Assert.True(frigate.Vulnerable);
                    Assert.Equal(2, game.GameState.Entities.OfType<Plume>().Count());
                    frigate.Health = 10;
                    frigate.OnCollide(Shot(game));
                    frigate.OnCollide(Shot(game));
                    Assert.Equal(0, frigate.Health);
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void HudFlashLastsOneFrameAndTheRadarShowsOnlyWhatIsNear()
        {
            GameThread.Run(game =>
            {
                try
                {
                    Ship ship = StartGame(game);
                    Label red = (Label)Set(game, "GameHud").GetElement("Red");
                    // The red flash is visible on the hit, hidden one frame later, and sized to
                    // the full back buffer.
                    ship.OnCollide(game.Executor.CreateEntity("EnemyBullet"));
                    Assert.True(red.Visible);
                    GameThread.Frames(game, 1);
                    Assert.False(red.Visible);
                    // The flash covers the screen.
                    Assert.Equal(new Vector2(game.Renderer.BackbufferWidth, game.Renderer.BackbufferHeight), red.Size);

                    // 40 patrolling fighters in radar range fill the 32 blips; far off they show
                    // none. The executor is stopped so that the level's squads stay away.
                    game.Executor.Paused = true;
                    game.GameState.NewEntities.Clear();
                    for (int i = 0; i < 40; i++)
                    {
                        // Forty fighters 1 unit apart on X, from -20 to +19, all 150 units ahead;
                        // the radar shows at most 32 of them.
                        game.Executor.CreateEntity("CrabFighter").Position = ship.Position + new Vector3(i - 20, 0, -150);
                    }
                    GameThread.Frames(game, 2);
                    Assert.Equal(32, VisibleBlips(game, "Textures/fighter"));
                    // Off to the side of the ship's view: the radar is flat in the ship's frame.
                    game.GameState.Entities.OfType<CrabFighter>().ToList().ForEach(f => f.Position = ship.Position + ship.Basis.Right * 1000);
                    game.GameState.Entities.OfType<CrabFighter>().ToList().ForEach(f => f.Velocity = Vector3.Zero);
                    GameThread.Frames(game, 1);
                    Assert.Equal(0, VisibleBlips(game, "Textures/fighter"));
                }
                finally
                {
                    Clean(game);
                }
            });
        }
    }
}

/*
 * Drives the shared game through its public calls and through reflection to check starting a game,
 * flight, lasers, missiles, the tractor beam, collision pairs and the level executor. Each test
 * body runs inside GameThread.Run and ends in CleanUp, because the next test reuses the same game
 * instance. Input, StartGame and Admit each do by hand one step of a live frame: Input rewrites
 * InputManager's private state, StartGame goes through the menu handler and one frame, and Admit
 * moves spawned entities into the live list. Sounds are checked by counting started cues before
 * and after a step, since those cues stay in the engine's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;
using static TentacleUprising.Tests.GameThread;

namespace TentacleUprising.Tests
{
    /// <summary>
    /// Jobs 6 to 10 (start game, fly, lasers, missiles, tractor beam) on the shared game instance,
    /// then the rules they rest on: which collision pairs meet, the executor's spawning, the
    /// ship's box and bounce, the weapon and beam timers. InputManager polls the real devices and
    /// has no setter, so a test sets what it reports (its action states, movement and pointer
    /// delta) and calls Ship.Update, the method those reports reach.
    /// </summary>
    public class GameplayJobTests
    {
        /// <summary>
        /// Binding flags for the private instance fields read by reflection in this class. GetField
        /// returns null for a name it cannot find, so a renamed field fails as a
        /// NullReferenceException at the GetValue or SetValue call.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Short form for the handle of a name, used for action names, UI functions, events and
        /// tower kinds.
        /// </summary>
        private static Handle H(string name)
        {
            return Handle.GetHandle(name);
        }

        /// <summary>
        /// Reads a HUD label's text. The cast to Label throws if the named GameHud element is some
        /// other kind of element.
        /// </summary>
        private static string Caption(TentacleUprisingMain game, string label)
        {
            return ((Label)Set(game, "GameHud").GetElement(label)).Caption;
        }

        /// <summary>
        /// Sets what InputManager reports for this step: an action's state, movement and pointer.
        /// </summary>
        private static void Input(TentacleUprisingMain game, string action = null, InputManager.ActionState state = InputManager.ActionState.None,
            float moveX = 0, float moveY = 0, Vector2 pointer = default)
        {
            // Each call replaces all of the reported input. Calling Input(game) with no arguments
            // clears every action, the movement and the pointer delta.
            InputManager input = game.InputManager;
            // This is the live dictionary inside InputManager, so writing to it changes what the
            // ship reads on its next Update.
            var states = (Dictionary<Handle, InputManager.ActionState>)typeof(InputManager).GetField("m_actionStates", Hidden).GetValue(input);
            // All four actions are written on every call, so a Hold set by an earlier step does
            // not carry over into the next one.
            foreach (string name in new[] { "Fire", "FireMissile", "TractorBeam", "InvertY" })
            {
                states[H(name)] = name == action ? state : InputManager.ActionState.None;
            }
            // The movement axes used by the tests below: moveY is throttle (W is 1, S is -1) and
            // moveX is strafe (A is -1).
            typeof(InputManager).GetField("moveX", Hidden).SetValue(input, moveX);
            typeof(InputManager).GetField("moveY", Hidden).SetValue(input, moveY);
            // The pointer delta is what turns the ship. Pointer units to radians are checked in
            // the flight test.
            typeof(InputManager).GetField("pointerDelta", Hidden).SetValue(input, pointer);
        }

        /// <summary>
        /// Starts the game from the title screen through the main menu's StartGame handler and runs
        /// one frame, which spawns the level's entries of time 0.
        /// </summary>
        private static Ship StartGame(TentacleUprisingMain game)
        {
            // Resets first so entities and state from an earlier test cannot leak into this game.
            game.ResetSubsystems();
            game.GameState.Phase = GamePhase.TitleScreen;
            // Builds the title screen's UI state, which the StartGame handler then moves on from,
            // as in a real run.
            game.InitializeTitleScreenPhase();
            // Calls the main menu's registered handler directly, with a null sender and empty
            // arguments, instead of simulating a click.
            game.UIManager.Functions[H("StartGame")](null, EventArgs.Empty);
            // One frame lets the executor spawn the level's time-0 entries. Single then throws
            // unless exactly one Ship is live.
            GameThread.Frames(game, 1);
            return game.GameState.Entities.OfType<Ship>().Single();
        }

        private static Cue Music(TentacleUprisingMain game)
        {
            // Reads the game's private music cue, so the tests can check that it plays and CleanUp
            // can stop it.
            return (Cue)typeof(TentacleUprisingMain).GetField("m_music", Hidden).GetValue(game);
        }

        private static void CleanUp(TentacleUprisingMain game)
        {
            // The looping music is stopped, or else it would still be playing when the next test
            // starts a game.
            game.SoundManager.StopLoop(Music(game));
            game.ResetSubsystems();
            // Cleared explicitly, so spawned entities that were never admitted cannot show up in
            // the next test's counts.
            game.GameState.NewEntities.Clear();
            game.GameState.Phase = GamePhase.TitleScreen;
        }

        /// <summary>
        /// Moves the entities spawned by direct calls into the live list, as Main.Update does after
        /// its entity pass.
        /// </summary>
        private static void Admit(TentacleUprisingMain game)
        {
            // Entities made by Executor.CreateEntity land in NewEntities. After this call, counts
            // of NewEntities only include what later steps spawn.
            game.GameState.Entities.AddRange(game.GameState.NewEntities);
            game.GameState.NewEntities.Clear();
        }

        [Fact]
        public void StartGameLoadsTheLevelShipCameraHudAndMusic()
        {
            // Each test follows the same pattern: a try that exercises the game, then a finally
            // that calls CleanUp even when an assertion throws on the game thread.
            GameThread.Run(game =>
            {
                try
                {
                    Ship ship = StartGame(game);
                    Assert.Equal(GamePhase.Gameplay, game.GameState.Phase);
                    Assert.Equal("Main", game.GameState.Level.Name);
                    // Starting the game is expected to start the music loop.
                    Assert.True(Music(game).IsPlaying);
                    Assert.False(Set(game, "TitleScreen").Visible);
                    Assert.False(Set(game, "MainMenu").Visible);

                    // The camera sits in the ship.
                    Assert.Same(ship, ((OverheadCamera)game.Camera).Target);
                    Assert.Same(game.Camera, game.Renderer.CurrentCamera);
                    // The camera is expected to sit at the ship's position, to within a thousandth
                    // of a unit.
                    Assert.InRange(Vector3.Distance(ship.Position, game.Camera.Position), 0, 1e-3f);

                    UISet hud = Set(game, "GameHud");
                    Assert.True(hud.Visible);
                    // A fresh game is expected to show full energy, missiles ready and the repair
                    // ready on the HUD.
                    Assert.Equal("Energy: 100", Caption(game, "Energy"));
                    Assert.Equal("Missiles ready", Caption(game, "MissileTimer"));
                    Assert.Equal("Ready", Caption(game, "Repair"));
                    // At least one radar blip is visible, for the entities spawned on the first
                    // frame.
                    Assert.Contains(hud.GetElement("RadarBG").Children, blip => blip.Visible);

                    // Entries of a later SpawnTime come later: the first squad before the boss.
                    List<Entity> entities = game.GameState.Entities;
                    // Fighter is checked as the common type, so any fighter kind counts here.
                    Assert.DoesNotContain(entities, e => e is Fighter);
                    // Runs at most 20 frames, stopping at the first frame where any fighter is
                    // live, so the boss check below happens at the squad's arrival.
                    for (int i = 0; i < 20 && !entities.Any(e => e is Fighter); i++)
                    {
                        GameThread.Frames(game, 1);
                    }
                    Assert.Contains(entities, e => e is CrabFighter);
                    Assert.DoesNotContain(entities, e => e is LobsterFrigateBoss);
                }
                finally
                {
                    CleanUp(game);
                }
            });
        }

        [Fact]
        public void FlyThrottleStrafeTurnAndInvertPitch()
        {
            GameThread.Run(game =>
            {
                try
                {
                    Ship ship = StartGame(game);
                    // Start, forward and right are taken before any input, so the moves below are
                    // measured along the ship's first axes.
                    Vector3 start = ship.Position;
                    Vector3 forward = ship.Direction;
                    Vector3 right = ship.Basis.Right;

                    Input(game, moveY: 1);                  // W
                    ship.Update(1f);
                    // One step with W raises throttle from 0 to 0.003. Two steps with S then take
                    // it 0.003, then 0, then -0.003.
                    Assert.Equal(0.003f, ship.Throttle, 5);
                    // The throttle set in this step already moves the ship 0.003 along its forward
                    // axis in the same step.
                    Assert.Equal(0.003f, Vector3.Dot(ship.Position - start, forward), 4);
                    Input(game, moveY: -1);                 // S
                    ship.Update(1f);
                    ship.Update(1f);
                    Assert.Equal(-0.003f, ship.Throttle, 5);

                    Input(game, moveX: -1);                 // A
                    ship.Update(1f);
                    Assert.Equal(-0.003f, ship.Strafe, 5);
                    // Strafe left is expected to give a velocity with a negative component along
                    // the starting right axis.
                    Assert.True(Vector3.Dot(ship.Velocity, right) < 0);

                    // The mouse turns: moved right it yaws right, moved up it pitches the nose down.
                    float yaw = ship.Yaw;
                    Input(game, pointer: new Vector2(10, 0));
                    ship.Update(1f);
                    // A pointer move of 10 units changes yaw by 0.1, that is 0.01 per unit. Moving
                    // right lowers Yaw.
                    Assert.Equal(yaw - 0.1f, ship.Yaw, 4);
                    float pitch = ship.Pitch;
                    Input(game, pointer: new Vector2(0, 10));
                    ship.Update(1f);
                    // Pointer Y of 10 lowers Pitch by 0.1. After InvertY is tapped, the same move
                    // raises it by 0.1.
                    Assert.Equal(pitch - 0.1f, ship.Pitch, 4);

                    // Y inverts the pitch of the same mouse move.
                    Input(game, "InvertY", InputManager.ActionState.Tap);
                    ship.Update(1f);
                    pitch = ship.Pitch;
                    Input(game, pointer: new Vector2(0, 10));
                    ship.Update(1f);
                    Assert.Equal(pitch + 0.1f, ship.Pitch, 4);
                    // The camera is expected to follow the ship's orientation exactly.
                    Assert.Equal(ship.Basis, game.Camera.Basis);
                }
                finally
                {
                    CleanUp(game);
                }
            });
        }

        [Fact]
        public void LasersFireTwoBulletsThatDamageThenKillAnEnemy()
        {
            GameThread.Run(game =>
            {
                try
                {
                    Ship ship = StartGame(game);
                    // CreateEntity builds the enemy from its level name. It goes into NewEntities
                    // until Admit moves it to the live list.
                    CrabFighter enemy = (CrabFighter)game.Executor.CreateEntity("CrabFighter");
                    // In line with the right barrel, two units past where its bullet leaves.
                    enemy.Position = ship.Position + ship.Basis.Right * 2 + ship.Direction * 4;
                    Admit(game);
                    int health = enemy.Health;
                    // The cue counts are taken before firing, so each assertion checks only the
                    // sounds from that step.
                    int lasers = Cues(game, "laser").Count;

                    Input(game, "Fire", InputManager.ActionState.Hold);
                    ship.Update(1f);
                    // One laser shot is a pair of bullets (one per barrel) with one laser sound.
                    Assert.Equal(2, game.GameState.NewEntities.OfType<PlayerBullet>().Count());
                    Assert.Equal(lasers + 1, Cues(game, "laser").Count);

                    // Only the right barrel's bullet is in line with the enemy, so one hit takes
                    // 10 health and leaves one hit emitter.
                    game.Collision.Update(1f);
                    Assert.Equal(health - 10, enemy.Health);
                    Assert.Single(game.GameState.NewEntities.OfType<ExplosionEmitter>());
                    Assert.True(enemy.Active);

                    // At zero health the next hit kills: an explosion and its sound besides the smoke.
                    Admit(game);
                    // With 10 health left, one more 10-point hit brings health to zero.
                    enemy.Health = 10;
                    int explosions = Cues(game, "shipexplosion").Count;
                    // Held fire shoots every second step, and the previous shot was fired at 298.
                    // The first Update here is the off step, and the second fires.
                    ship.Update(1f);
                    ship.Update(1f);
                    game.Collision.Update(1f);
                    Assert.False(enemy.Active);
                    // Two emitters after the kill: the hit emitter and the explosion.
                    Assert.Equal(2, game.GameState.NewEntities.OfType<ExplosionEmitter>().Count());
                    Assert.Equal(explosions + 1, Cues(game, "shipexplosion").Count);
                }
                finally
                {
                    CleanUp(game);
                }
            });
        }

        [Fact]
        public void MissilesFireTwoHomingMissilesWithTrailsAndTheHudCountsTheReload()
        {
            GameThread.Run(game =>
            {
                try
                {
                    Ship ship = StartGame(game);
                    CrabFighter enemy = (CrabFighter)game.Executor.CreateEntity("CrabFighter");
                    // Off to the side: a missile flying straight on would miss it.
                    enemy.Position = ship.Position + ship.Direction * 10 + ship.Basis.Right * 6;
                    // A nearer one, killed after the missiles leave and before they pick a target.
                    CrabFighter dead = (CrabFighter)game.Executor.CreateEntity("CrabFighter");
                    // The nearer enemy sits straight ahead on the firing line. Because it is made
                    // inactive at 345, a missile that still homed on it would be chasing a dead
                    // target.
                    dead.Position = ship.Position + ship.Direction * 5;
                    Admit(game);
                    int health = enemy.Health;
                    int sounds = Cues(game, "missile").Count;

                    Input(game, "FireMissile", InputManager.ActionState.Hold);
                    ship.Update(1f);
                    dead.Active = false;
                    // A missile shot is a pair of missiles, each spawned with its own smoke trail,
                    // and one missile sound.
                    Assert.Equal(2, game.GameState.NewEntities.OfType<PlayerMissile>().Count());
                    Assert.Equal(2, game.GameState.NewEntities.OfType<SmokeTrail>().Count());
                    Assert.Equal(sounds + 1, Cues(game, "missile").Count);
                    // The reload caption starts at 100 straight after firing.
                    Assert.Equal("Reloading... 100", Caption(game, "MissileTimer"));

                    // Input is cleared so the frames below do not keep firing and restart the
                    // reload.
                    Input(game);
                    // Runs at most 10 frames, stopping as soon as the off-side enemy loses health.
                    // That shows the missiles turned toward it.
                    for (int i = 0; i < 10 && enemy.Health == health; i++)
                    {
                        GameThread.Frames(game, 1);
                    }
                    Assert.True(enemy.Health < health);
                    Assert.StartsWith("Reloading... ", Caption(game, "MissileTimer"));
                    Assert.NotEqual("Reloading... 100", Caption(game, "MissileTimer"));
                    // Runs frames until the timer reaches MissileRate, at most 20. At that point
                    // the caption goes back to ready.
                    for (int i = 0; i < 20 && ship.MissileTimer < ship.MissileRate; i++)
                    {
                        GameThread.Frames(game, 1);
                    }
                    Assert.Equal("Missiles ready", Caption(game, "MissileTimer"));
                }
                finally
                {
                    CleanUp(game);
                }
            });
        }

        /// <summary>
        /// One step of the beam held: the ship enables it, it counts its cast, collision hands it
        /// what it touches.
        /// </summary>
        private static void HoldBeam(TentacleUprisingMain game, Ship ship, int steps)
        {
            // Input is set again on each step, because the ship reads it on every Update.
            for (int i = 0; i < steps; i++)
            {
                Input(game, "TractorBeam", InputManager.ActionState.Hold);
                // The ship enables the beam, the beam's own Update advances its cast timer, and
                // Collision hands it the entities it touches. The three calls are made in that
                // order.
                ship.Update(1f);
                ship.TractorBeam.Update(1f);
                game.Collision.Update(1f);
            }
        }

        [Fact]
        public void TractorBeamPicksUpRemainsAndPlacesATowerThatFiresAtEnemies()
        {
            GameThread.Run(game =>
            {
                try
                {
                    Ship ship = StartGame(game);
                    // The level's time-0 spawn is expected to include exactly one set of tower
                    // remains.
                    LaserTowerRemains remains = game.GameState.Entities.OfType<LaserTowerRemains>().Single();
                    // Puts the ship 4 units short of the remains and facing them, so the remains
                    // are ahead within the beam's reach.
                    ship.Position = remains.Position - ship.Direction * 4;
                    // CastRate+1 held steps carries the cast timer past CastRate, so the cast
                    // completes.
                    HoldBeam(game, ship, (int)ship.TractorBeam.CastRate + 1);
                    Assert.True(ship.TractorBeam.Visible);
                    Assert.False(remains.Active);
                    // Picking up remains gives the ship a tower to build, stored as a handle of
                    // its kind.
                    Assert.Equal(H("LaserTower"), ship.TowerHandle);

                    Input(game);
                    ship.Update(1f);
                    // The repair counts down once per ship step. With a RepairRate of 5, the first
                    // step shows "Repairing... 4" and four more steps reach "Tower ready".
                    Assert.Equal("Repairing... " + (ship.RepairRate - 1), Caption(game, "Repair"));
                    for (int i = 1; i < ship.RepairRate; i++)
                    {
                        ship.Update(1f);
                    }
                    Assert.Equal("Tower ready", Caption(game, "Repair"));

                    // Held on a landmass ahead, the beam builds the tower on it.
                    Landmass ground = game.GameState.Entities.OfType<Landmass>().First(l => l.EnableCollision);
                    // Puts the ship two units outside the landmass's bounding sphere, with the
                    // landmass's centre straight ahead.
                    ship.Position = ground.Position - ship.Direction * (ground.BoundingSphere.Radius + 2);
                    HoldBeam(game, ship, (int)ship.TractorBeam.CastRate + 1);
                    LaserTower tower = Assert.IsType<LaserTower>(ground.Tower);
                    // Building the tower uses up the stored handle, and the tower is added as a
                    // new entity.
                    Assert.Null(ship.TowerHandle);
                    Assert.Contains(tower, game.GameState.NewEntities);

                    // An enemy in range becomes its target and draws tower missiles.
                    CrabFighter enemy = (CrabFighter)game.Executor.CreateEntity("CrabFighter");
                    // The enemy is placed 10 units straight above the tower.
                    enemy.Position = tower.Position + Vector3.Up * 10;
                    Admit(game);
                    int sounds = Cues(game, "missile").Count;
                    // Runs at most 10 frames, stopping when the tower has picked a target.
                    for (int i = 0; i < 10 && tower.Target == null; i++)
                    {
                        GameThread.Frames(game, 1);
                    }
                    Assert.Same(enemy, tower.Target);
                    // Two more frames are expected to be enough for the tower to launch at least
                    // one missile.
                    GameThread.Frames(game, 2);
                    Assert.True(Cues(game, "missile").Count > sounds);
                }
                finally
                {
                    CleanUp(game);
                }
            });
        }

        [Theory]
        [InlineData("EnemyBullet", "Ship", true)]
        [InlineData("PlayerBullet", "CrabFighter", true)]
        [InlineData("PlayerBullet", "ClawTurret", true)]
        [InlineData("PlayerBullet", "Ship", false)]
        [InlineData("PlayerBullet", "Landmass", false)]
        [InlineData("EnemyBullet", "CrabFighter", false)]
        [InlineData("EnemyBullet", "Landmass", false)]
        public void CollisionLetsBulletsMeetOnlyTheOtherSide(string bulletName, string targetName, bool meets)
        {
            // Runs for each data row: a bullet is placed at a target's position and one collision
            // pass is checked. Enemy bullets meet the ship, player bullets meet enemies, and no
            // other pairing in the rows meets.
            GameThread.Run(game =>
            {
                try
                {
                    // Resets the game without starting a level, so the target and bullet are the
                    // only new entities.
                    game.ResetSubsystems();
                    Entity target = game.Executor.CreateEntity(targetName);
                    Bullet bullet = (Bullet)game.Executor.CreateEntity(bulletName);
                    // The bullet sits exactly on the target, so only the pair rule decides whether
                    // they meet.
                    bullet.Position = target.Position;
                    int health = target.Health;
                    game.Collision.Update(1f);
                    // A bullet ends on any entity it meets.
                    Assert.Equal(meets, !bullet.Active);
                    // Health drops only on a hit against a target that is not a landmass. A
                    // landmass meets no bullet in these rows, so this also reads as false for both
                    // landmass rows.
                    Assert.Equal(meets && !(target is Landmass), target.Health < health);
                }
                finally
                {
                    CleanUp(game);
                }
            });
        }

        [Fact]
        public void ExecutorSpawnsByTimeRepeatsByFrequencyAndFollowsTriggers()
        {
            GameThread.Run(game =>
            {
                try
                {
                    game.ResetSubsystems();
                    Executor executor = game.Executor;
                    List<Entity> spawned = game.GameState.NewEntities;
                    // The landmass appears first at time 2, then every 3 time units. Each spawn
                    // raises the Landed event, and the scale X of 2 is checked on the spawned
                    // entity at 507.
                    executor.AddLevelEntity(new LevelEntity
                    {
                        Name = "Landmass", SpawnTime = 2, Frequency = 3, OnSpawn = "Landed",
                        Translation = new Translation { X = 5 }, Scale = new Scale { X = 2, Y = 1, Z = 1 }
                    });
                    // An entry with a Trigger has no SpawnTime. It spawns only when its event is
                    // raised.
                    executor.AddLevelEntity(new LevelEntity { Name = "LaserTowerRemains", Trigger = "Landed" });
                    executor.AddLevelEntity(new LevelEntity { Name = "Building", Trigger = "Bang", OnDeath = "Gone" });

                    // A reset executor is paused until a phase starts it.
                    executor.Update(5f);
                    Assert.Empty(spawned);
                    executor.Paused = false;

                    // Steps at times 0, 1, 2, ...: the landmass at 2, then every 3; its OnSpawn
                    // event brings the remains on the next step, once.
                    int[] landmasses = new int[8];
                    int[] remains = new int[8];
                    for (int t = 0; t < 8; t++)
                    {
                        executor.Update(1f);
                        landmasses[t] = spawned.Count(e => e is Landmass);
                        remains[t] = spawned.Count(e => e is LaserTowerRemains);
                    }
                    // Spawns happen at steps 2 and 5 (2 plus the frequency of 3), and the counts
                    // are cumulative.
                    Assert.Equal(new[] { 0, 0, 1, 1, 1, 2, 2, 2 }, landmasses);
                    // The remains appear at step 3, one step after the first Landed. The second
                    // Landed at step 5 adds none, so a triggered entry spawns once.
                    Assert.Equal(new[] { 0, 0, 0, 1, 1, 1, 1, 1 }, remains);
                    Landmass first = spawned.OfType<Landmass>().First();
                    // The Translation's X of 5 becomes the position, and the unset axes stay 0.
                    Assert.Equal(new Vector3(5, 0, 0), first.Position);
                    Assert.Equal(Matrix.CreateScale(2, 1, 1), first.Scale);

                    // A sent event spawns its entry on the next step, which hands on its OnDeath.
                    Assert.DoesNotContain(spawned, e => e is Building);
                    executor.SendMessage(H("Bang"));
                    executor.Update(1f);
                    // The spawned building carries its entry's OnDeath as the handle of its death
                    // event.
                    Assert.Equal(H("Gone"), spawned.OfType<Building>().Single().OnDeathEvent);
                    executor.SendMessage(H("Bang"));
                    executor.Update(1f);
                    // A second Bang spawns no second building, so a triggered entry stays used.
                    Assert.Single(spawned.OfType<Building>());
                }
                finally
                {
                    CleanUp(game);
                }
            });
        }

        [Fact]
        public void ShipStaysInItsBoxAndBouncesOffLandmasses()
        {
            GameThread.Run(game =>
            {
                try
                {
                    game.ResetSubsystems();
                    // A bare Ship, made without a level, so nothing else moves or collides with it
                    // during the steps below.
                    Ship ship = (Ship)game.Executor.CreateEntity("Ship");
                    // Input is cleared so the ship's own Update leaves the preset throttle, strafe
                    // and pitch unchanged.
                    Input(game);
                    // Nose up, full throttle and strafe: the ship heads up (+Y), on (-Z) and right (+X).
                    ship.Pitch = 0.5f;
                    ship.Throttle = 0.4f;
                    ship.Strafe = 0.4f;

                    // An axis that would leave the box keeps its old value; the others move on.
                    ship.Position = new Vector3(299.9f, 0, 0);
                    ship.Update(1f);
                    Assert.Equal(299.9f, ship.Position.X);
                    Assert.True(ship.Position.Y > 0 && ship.Position.Z < 0);
                    ship.Position = new Vector3(0, 99.9f, -299.9f);
                    ship.Update(1f);
                    Assert.True(ship.Position.X > 0);
                    // Y and Z both stay at their old values while X still moves, so each axis is
                    // checked against the box on its own.
                    Assert.Equal(99.9f, ship.Position.Y);
                    Assert.Equal(-299.9f, ship.Position.Z);

                    // Meeting a landmass reverses throttle and strafe, with the hit sound.
                    Landmass ground = (Landmass)game.Executor.CreateEntity("Landmass");
                    // Placed on the ship, so the collision pass below is sure to pair them.
                    ground.Position = ship.Position;
                    int hits = Cues(game, "laserhit").Count;
                    game.Collision.Update(1f);
                    // Throttle and strafe go from 0.4 to -0.4, so the ship is pushed back the way
                    // it came.
                    Assert.Equal(-0.4f, ship.Throttle);
                    Assert.Equal(-0.4f, ship.Strafe);
                    Assert.Equal(hits + 1, Cues(game, "laserhit").Count);
                }
                finally
                {
                    CleanUp(game);
                }
            });
        }

        [Fact]
        public void WeaponsAndBeamWaitForTheirTimers()
        {
            GameThread.Run(game =>
            {
                try
                {
                    game.ResetSubsystems();
                    Ship ship = (Ship)game.Executor.CreateEntity("Ship");
                    List<Entity> spawned = game.GameState.NewEntities;

                    // Held fire shoots a pair every second step.
                    Input(game, "Fire", InputManager.ActionState.Hold);
                    int[] lasers = new int[4];
                    for (int i = 0; i < 4; i++)
                    {
                        ship.Update(1f);
                        // An exact type test, so subclasses of PlayerBullet are not counted as
                        // laser bullets.
                        lasers[i] = spawned.Count(e => e.GetType() == typeof(PlayerBullet));
                    }
                    Assert.Equal(new[] { 2, 2, 4, 4 }, lasers);

                    // Missiles: a pair, then the next only after the full reload.
                    Input(game, "FireMissile", InputManager.ActionState.Hold);
                    ship.Update(1f);
                    // After the first pair, MissileRate-1 more held steps fire nothing. The step
                    // after those fires the second pair, so a reload takes MissileRate steps.
                    for (int i = 1; i < ship.MissileRate; i++)
                    {
                        ship.Update(1f);
                    }
                    Assert.Equal(2, spawned.OfType<PlayerMissile>().Count());
                    ship.Update(1f);
                    Assert.Equal(4, spawned.OfType<PlayerMissile>().Count());

                    // The beam ignores remains behind the ship: a cast begun ahead does not go on meanwhile.
                    LaserTowerRemains remains = (LaserTowerRemains)game.Executor.CreateEntity("LaserTowerRemains");
                    // Four units ahead of the ship, the distance at which the beam picked up
                    // remains in the tractor beam test.
                    remains.Position = ship.Position + ship.Direction * 4;
                    HoldBeam(game, ship, 2);
                    remains.Position = ship.Position - ship.Direction * 3;
                    // Enough held steps to finish a cast if steps with the remains behind counted.
                    // The remains still being active at 607 shows they did not.
                    HoldBeam(game, ship, (int)ship.TractorBeam.CastRate + 1);
                    remains.Position = ship.Position + ship.Direction * 4;
                    HoldBeam(game, ship, 1);
                    Assert.True(remains.Active);

                    // Ahead, letting go before the cast is done starts it over.
                    remains.Position = ship.Position + ship.Direction * 4;
                    // Fifteen held steps leave the cast unfinished, because after the release the
                    // next 15 steps still do not finish it at 618.
                    HoldBeam(game, ship, 15);
                    Input(game);
                    ship.Update(1f);
                    ship.TractorBeam.Update(1f);
                    // Releasing the beam resets the cast timer to 0 and hides the beam. Had it not
                    // reset, 15 plus 15 steps would go past the 21 steps that complete the cast at
                    // 620.
                    Assert.Equal(0f, ship.TractorBeam.CastTimer);
                    Assert.False(ship.TractorBeam.Visible);
                    HoldBeam(game, ship, 15);
                    Assert.True(remains.Active);
                    // Six more steps make 21 since the reset, which is enough to complete the cast
                    // and take the remains.
                    HoldBeam(game, ship, 6);
                    Assert.False(remains.Active);

                    // Until the repair is done, the beam builds nothing on a landmass.
                    Landmass ground = (Landmass)game.Executor.CreateEntity("Landmass");
                    ground.Position = ship.Position + ship.Direction * 6;
                    // A full cast held on a landmass ahead. Remains were just picked up, but the
                    // repair has not counted down, so no tower is placed.
                    HoldBeam(game, ship, (int)ship.TractorBeam.CastRate + 1);
                    Assert.Null(ground.Tower);
                    Assert.False(ship.DoneRepairing);
                }
                finally
                {
                    CleanUp(game);
                }
            });
        }
    }
}

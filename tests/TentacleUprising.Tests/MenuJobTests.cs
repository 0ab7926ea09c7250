/*
 * Drives the game's menu flow on one shared game instance handed to each test by GameThread.Run.
 * Each test resets subsystems, puts the game in a phase and steps frames with GameThread.Frames.
 * It then acts through menu methods or key taps and asserts which named UI sets are visible, the
 * game phase, the executor's pause flag, renderer options or sound cue counts. Tests that move the
 * game through phases end in a finally that calls Clean, so the next test starts in the title
 * phase with the executor unpaused. The last tests build menus and changers by hand to pin down
 * their selection rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static TentacleUprising.Tests.GameThread;

namespace TentacleUprising.Tests
{
    /// <summary>
    /// Jobs 1-5 and 13-15 of shared/JOBS.md (splash, title, menus, options, quit, game over,
    /// pause, sound), played on the shared game instance, then the menu rules they rest on.
    /// </summary>
    public class MenuJobTests
    {
        /// <summary>
        /// Names of the UI sets whose visibility the tests check. VisibleSets keeps this order, so
        /// expected arrays such as { "TitleScreen", "MainMenu" } follow this order, not the order
        /// in which the sets were shown.
        /// </summary>
        private static readonly string[] s_sets =
        {
            "SplashScreen", "TitleScreen", "MainMenu", "OptionsMenu", "PauseMenu", "GameHud", "GameOverMenu"
        };

        /// <summary>
        /// Returns the visible set names in s_sets order. A set missing from s_sets is never
        /// reported, even when it is visible.
        /// </summary>
        private static string[] VisibleSets(TentacleUprisingMain game)
        {
            return s_sets.Where(s => Set(game, s).Visible).ToArray();
        }

        private static Menu MenuOf(TentacleUprisingMain game, string set)
        {
            // Single throws unless the set holds exactly one Menu element, so a set with no menu
            // or with several fails the test here.
            return Set(game, set).UIElements.OfType<Menu>().Single();
        }

        /// <summary>
        /// Selects the named item of a set's menu and confirms it, as Up/Down and Enter do.
        /// </summary>
        private static void Click(TentacleUprisingMain game, string set, string item)
        {
            Menu menu = MenuOf(game, set);
            // Selection comes before Confirm so that the confirmed item is the named one.
            // SetSelection with an unknown name keeps the previous selection (see
            // MenuSelectionSkipsLabelsAndWrapsBothWays), so a misspelt item confirms whatever was
            // already selected.
            menu.SetSelection(item);
            menu.Confirm();
        }

        /// <summary>
        /// Holds a key for a frame and releases it for one: actions tap on release. The key goes
        /// into the list MonoGame's Keyboard.GetState reads, which SDL's key events fill.
        /// </summary>
        private static void Tap(TentacleUprisingMain game, Keys key)
        {
            // Reads MonoGame's private static _keys list by reflection. If that field is absent,
            // GetField returns null and GetValue throws a NullReferenceException here.
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Add(key);
            GameThread.Frames(game, 1);
            // The second frame sees the key up, so the action has fired by the time Tap returns.
            // Job14 relies on this by asserting right after each Tap.
            keys.Remove(key);
            GameThread.Frames(game, 1);
        }

        private static void ToTitle(TentacleUprisingMain game)
        {
            // Jumps straight to the title phase without the splash. The phase is set before
            // InitializeTitleScreenPhase, and one frame runs before the caller reads any menu.
            game.ResetSubsystems();
            game.GameState.Phase = GamePhase.TitleScreen;
            game.InitializeTitleScreenPhase();
            GameThread.Frames(game, 1);
        }

        private static void Clean(TentacleUprisingMain game)
        {
            // Leaves the shared instance in the title phase with an empty NewEntities list and the
            // executor unpaused. It neither initializes the title phase nor runs a frame, so each
            // test does its own setup.
            game.ResetSubsystems();
            game.GameState.NewEntities.Clear();
            game.GameState.Phase = GamePhase.TitleScreen;
            game.Executor.Paused = false;
        }

        [Fact]
        public void Job1_StartShowsSplashOnBlack()
        {
            GameThread.Run(game =>
            {
                try
                {
                    game.ResetSubsystems();
                    game.GameState.Phase = GamePhase.SplashScreen;
                    game.InitializeSplashScreenPhase();
                    GameThread.Frames(game, 2);
                    // The exact array comparison also fails if any other set in s_sets is still
                    // visible.
                    Assert.Equal(new[] { "SplashScreen" }, VisibleSets(game));
                    Assert.Equal(Color.Black, game.Renderer.ClearColor);
                    Assert.Equal(GamePhase.SplashScreen, game.GameState.Phase);
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void Job2_EnterOnSplashShowsTitleSceneAndMainMenu()
        {
            GameThread.Run(game =>
            {
                try
                {
                    game.ResetSubsystems();
                    game.GameState.Phase = GamePhase.SplashScreen;
                    game.InitializeSplashScreenPhase();
                    GameThread.Frames(game, 1);
                    // Enter reaches the game through the keyboard state. Tap spends two frames,
                    // and two more pass before the phase is checked.
                    Tap(game, Keys.Enter);
                    GameThread.Frames(game, 2);
                    Assert.Equal(GamePhase.TitleScreen, game.GameState.Phase);
                    Assert.Equal(new[] { "TitleScreen", "MainMenu" }, VisibleSets(game));
                    Assert.Equal(Color.Tan, game.Renderer.ClearColor);
                    // The title scene is recognised by a LobsterFrigate entity and by the renderer
                    // drawing through the game's own camera.
                    Assert.Contains(game.GameState.Entities, e => e is LobsterFrigate);
                    Assert.Same(game.Camera, game.Renderer.CurrentCamera);
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void Job3_DownMovesTheBlinkingSelectionWithSoundAndEnterClicks()
        {
            GameThread.Run(game =>
            {
                try
                {
                    ToTitle(game);
                    Menu menu = MenuOf(game, "MainMenu");
                    // StartGame must be the item selected when the title is entered.
                    Assert.Equal("StartGame", menu.SelectedItem.Name);
                    int scrolls = Cues(game, "scroll").Count;
                    // NextItem plays the scroll cue at once, which is why the count is checked
                    // before any frame runs. The blink effect is checked only after a frame.
                    menu.NextItem();
                    Assert.Equal(scrolls + 1, Cues(game, "scroll").Count);
                    GameThread.Frames(game, 1);
                    Assert.Equal("Options", menu.SelectedItem.Name);
                    Assert.Equal("blink", menu.SelectedItem.Effect);
                    // The effect follows the selection: the item left behind has no effect.
                    Assert.Null(menu.GetChild("StartGame").Effect);

                    int confirms = Cues(game, "confirm").Count;
                    // Confirming Options plays one confirm cue and swaps MainMenu for OptionsMenu,
                    // while the title scene stays visible.
                    menu.Confirm();
                    Assert.Equal(confirms + 1, Cues(game, "confirm").Count);
                    Assert.Equal(new[] { "TitleScreen", "OptionsMenu" }, VisibleSets(game));
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void Job4_OptionsShowChangeApplyAndGoBack()
        {
            GameThread.Run(game =>
            {
                Renderer renderer = game.Renderer;
                // Options and the display mode count are captured first, so the finally block can
                // undo the added modes and any applied option.
                RendererOptions saved = renderer.Options;
                int modes = renderer.DisplayModes.Count;
                try
                {
                    // Widescreen 16:9 modes are choices too (Xvfb lists its screen size only).
                    ConstructorInfo make = typeof(DisplayMode).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single();
                    // DisplayMode's constructor is not public, so its single non-public instance
                    // constructor is invoked with width, height and surface format. Single throws
                    // if there is not exactly one.
                    renderer.DisplayModes.Add((DisplayMode)make.Invoke(new object[] { 1280, 720, SurfaceFormat.Color }));
                    renderer.DisplayModes.Add((DisplayMode)make.Invoke(new object[] { 1920, 1080, SurfaceFormat.Color }));
                    // ToonDetail is set to Medium before the options menu opens. The toon changer
                    // must then show Medium, and a later Left from Medium has a known result.
                    renderer.Options.ToonDetail = DetailLevel.Medium;
                    ToTitle(game);
                    Click(game, "MainMenu", "Options");
                    GameThread.Frames(game, 1);
                    Menu options = MenuOf(game, "OptionsMenu");
                    ChangerButton fullscreen = (ChangerButton)options.GetChild("FullscreenOption");
                    ChangerButton toon = (ChangerButton)options.GetChild("ToonOption");
                    ChangerButton resolution = (ChangerButton)options.GetChild("ResolutionOption");
                    Assert.Equal(saved.Fullscreen ? "On" : "Off", fullscreen.SelectedChoice.Caption);
                    Assert.Equal("Medium", toon.SelectedChoice.Caption);
                    string mode = renderer.Options.DisplayMode.Width + "x" + renderer.Options.DisplayMode.Height;
                    // The resolution choices must list exactly the renderer's display modes in
                    // order, including the two added above, as captions like 1280x720.
                    Assert.Equal(renderer.DisplayModes.Select(m => m.Width + "x" + m.Height), resolution.Choices.Select(c => c.Caption));
                    Assert.Equal(mode, resolution.SelectedChoice.Caption);
                    // Only the selected choice is visible, as the changer test further down checks
                    // on its own.
                    Assert.True(resolution.SelectedChoice.Visible);

                    // Back leaves the renderer as it was.
                    toon.NextChoice();
                    Click(game, "OptionsMenu", "Back");
                    Assert.Equal(new[] { "TitleScreen", "MainMenu" }, VisibleSets(game));
                    // The changed toon choice was never applied, so ToonDetail is still Medium.
                    Assert.Equal(DetailLevel.Medium, renderer.Options.ToonDetail);

                    // Right on fullscreen, Left on toon detail (Medium to High), then Apply.
                    Click(game, "MainMenu", "Options");
                    fullscreen.NextChoice();
                    // NextItem only moves the menu selection. The choices themselves are changed
                    // by calling the changers directly.
                    options.NextItem();
                    // SetSelection pins the toon changer to ToonMedium whatever it showed after
                    // the Back pass. PreviousChoice then lands on the choice before it, which must
                    // be High.
                    toon.SetSelection("ToonMedium");
                    toon.PreviousChoice();
                    Click(game, "OptionsMenu", "Apply");
                    Assert.Equal(!saved.Fullscreen, renderer.Options.Fullscreen);
                    Assert.Equal(!saved.Fullscreen, renderer.GraphicsDeviceManager.IsFullScreen);
                    Assert.Equal(DetailLevel.High, renderer.Options.ToonDetail);
                    // Resolution was not touched, so the applied mode is still the one that was
                    // current.
                    Assert.Equal(mode, renderer.Options.DisplayMode.Width + "x" + renderer.Options.DisplayMode.Height);
                    Assert.Equal(new[] { "TitleScreen", "MainMenu" }, VisibleSets(game));
                    GameThread.Frames(game, 2);
                }
                finally
                {
                    // RemoveRange drops only the modes appended after the captured count, leaving
                    // the original ones.
                    renderer.DisplayModes.RemoveRange(modes, renderer.DisplayModes.Count - modes);
                    renderer.Options = saved;
                    // Puts the device back to the saved size and fullscreen flag after Apply
                    // changed fullscreen. The last argument is true here, while
                    // UnlistedDisplayModeKeepsTheCurrentOne passes false.
                    renderer.SetDisplayMode(saved.DisplayMode.Width, saved.DisplayMode.Height, saved.Fullscreen, true);
                    Clean(game);
                }
            });
        }

        /// <summary>
        /// Cancels the exit the Quit handler asks for, so the shared instance lives on, and counts it.
        /// </summary>
        private static int CountExits(TentacleUprisingMain game, Action play)
        {
            int exits = 0;
            EventHandler<ExitingEventArgs> cancel = (o, e) =>
            {
                // Counts every Exiting raise during play and the frame after it. A handler that
                // asked to exit twice would give 2, and the tests' expected value of 1 would fail.
                exits++;
                e.Cancel = true;
            };
            game.Exiting += cancel;
            try
            {
                play();
                // This frame also counts an exit that is raised on the update after play returns.
                GameThread.Frames(game, 1);
            }
            finally
            {
                // The handler is removed even when play throws, so later tests run without it.
                game.Exiting -= cancel;
            }
            return exits;
        }

        [Fact]
        public void Job5_QuitOnTheMainMenuExitsTheGame()
        {
            GameThread.Run(game =>
            {
                try
                {
                    ToTitle(game);
                    Assert.Equal(1, CountExits(game, () => Click(game, "MainMenu", "Quit")));
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        private static Ship StartGame(TentacleUprisingMain game)
        {
            ToTitle(game);
            Click(game, "MainMenu", "StartGame");
            Ship ship = null;
            // Polls up to 20 frames for the single Ship entity. SingleOrDefault throws if two
            // ships exist, and NotNull fails if none appears within those frames.
            for (int i = 0; i < 20 && ship == null; i++)
            {
                GameThread.Frames(game, 1);
                ship = game.GameState.Entities.OfType<Ship>().SingleOrDefault();
            }
            Assert.NotNull(ship);
            return ship;
        }

        [Fact]
        public void Job13_ZeroEnergyShowsGameOverAndPausesItsItemsLeave()
        {
            GameThread.Run(game =>
            {
                try
                {
                    Ship ship = StartGame(game);
                    // A bullet whose Damage equals the ship's Health is passed straight to
                    // OnCollide, bringing energy to zero without any movement.
                    Entity bullet = game.Executor.CreateEntity("EnemyBullet");
                    bullet.Damage = ship.Health;
                    ship.OnCollide(bullet);
                    GameThread.Frames(game, 1);
                    Assert.Contains("GameOverMenu", VisibleSets(game));
                    Assert.Equal(GamePhase.Paused, game.GameState.Phase);
                    // Game over reuses the Paused phase and the executor's pause flag.
                    Assert.True(game.Executor.Paused);

                    // QuitGame must ask to exit exactly once. The exit is cancelled, so the game
                    // over menu is still there for ReturnToTitle.
                    Assert.Equal(1, CountExits(game, () => Click(game, "GameOverMenu", "QuitGame")));
                    Click(game, "GameOverMenu", "ReturnToTitle");
                    GameThread.Frames(game, 1);
                    Assert.Equal(GamePhase.TitleScreen, game.GameState.Phase);
                    Assert.Equal(new[] { "TitleScreen", "MainMenu" }, VisibleSets(game));
                    // Returning to the title removes the ship entity.
                    Assert.DoesNotContain(game.GameState.Entities, e => e is Ship);
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void Job14_PPausesResumeOrPResumesQuitGoesToTitle()
        {
            GameThread.Run(game =>
            {
                try
                {
                    StartGame(game);
                    // Each Tap spends two frames, so the checks that follow see the result of the
                    // key release.
                    Tap(game, Keys.P);
                    Assert.Equal(GamePhase.Paused, game.GameState.Phase);
                    Assert.True(game.Executor.Paused);
                    Assert.Contains("PauseMenu", VisibleSets(game));
                    Tap(game, Keys.P);
                    Assert.Equal(GamePhase.Gameplay, game.GameState.Phase);
                    Assert.False(game.Executor.Paused);
                    Assert.DoesNotContain("PauseMenu", VisibleSets(game));

                    Tap(game, Keys.P);
                    // Resuming from the menu must undo the same three things that a second P did.
                    Click(game, "PauseMenu", "Resume");
                    Assert.Equal(GamePhase.Gameplay, game.GameState.Phase);
                    Assert.False(game.Executor.Paused);
                    Assert.DoesNotContain("PauseMenu", VisibleSets(game));

                    Tap(game, Keys.P);
                    Click(game, "PauseMenu", "QuitToTitle");
                    // QuitToTitle needs one more frame before the title phase shows. The executor
                    // must be unpaused afterwards.
                    GameThread.Frames(game, 1);
                    Assert.Equal(GamePhase.TitleScreen, game.GameState.Phase);
                    Assert.Equal(new[] { "TitleScreen", "MainMenu" }, VisibleSets(game));
                    Assert.False(game.Executor.Paused);
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void Job15_MusicLoopsInGameAndStopsOnReturnToTitle()
        {
            GameThread.Run(game =>
            {
                try
                {
                    // Music cues that exist before the game starts are set aside, so Except finds
                    // the one cue StartGame created. Single fails if there are none or several.
                    List<Cue> before = Cues(game, "music");
                    StartGame(game);
                    Cue music = Cues(game, "music").Except(before).Single();
                    GameThread.Frames(game, 10);
                    Assert.True(music.IsPlaying);

                    // QuitGameplay is looked up by handle in UIManager.Functions and invoked with
                    // a null sender. The cue must stop at once and leave the music cue list.
                    game.UIManager.Functions[Handle.GetHandle("QuitGameplay")](null, EventArgs.Empty);
                    Assert.True(music.IsStopped);
                    Assert.DoesNotContain(music, Cues(game, "music"));
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void MenuSelectionSkipsLabelsAndWrapsBothWays()
        {
            GameThread.Run(game =>
            {
                Menu menu = new Menu();
                menu.ScrollSound = "scroll";
                foreach (UIElement item in new UIElement[] { new Label(), new Button(), new Label(), new Button(), new Label() })
                {
                    // Each name comes from the item count before the add, giving i0 Label, i1
                    // Button, i2 Label, i3 Button, i4 Label.
                    item.Name = "i" + menu.MenuItems.Count;
                    menu.AddItem(item);
                }
                // The first selectable item is chosen on add, so index 1 is selected without any
                // move.
                Assert.Equal(1, menu.SelectedIndex);
                int scrolls = Cues(game, "scroll").Count;
                // Next from 1 skips Label i2 to reach 3. Next from 3 skips i4, wraps past i0 and
                // reaches 1. Previous mirrors this, and each of the four moves plays one scroll
                // cue.
                menu.NextItem();
                Assert.Equal(3, menu.SelectedIndex);
                menu.NextItem();
                Assert.Equal(1, menu.SelectedIndex);
                menu.PreviousItem();
                Assert.Equal(3, menu.SelectedIndex);
                menu.PreviousItem();
                Assert.Equal(1, menu.SelectedIndex);
                Assert.Equal(scrolls + 4, Cues(game, "scroll").Count);

                // Labels can't be selected by Up/Down, but SetSelection picks by name.
                menu.SetSelection("i3");
                Assert.Equal(3, menu.SelectedIndex);
                menu.SetSelection("missing");
                // An unknown name leaves the selection at 3.
                Assert.Equal(3, menu.SelectedIndex);

                // A menu of Labels only has no selection, and moving or confirming does nothing.
                Menu labels = new Menu();
                labels.AddItem(new Label());
                labels.AddItem(new Label());
                labels.NextItem();
                labels.PreviousItem();
                labels.Confirm();
                // -1 marks a menu with no selection.
                Assert.Equal(-1, labels.SelectedIndex);
                Assert.Null(labels.SelectedItem);

                // One item: moving keeps it selected, after a single lap.
                Menu one = new Menu();
                one.AddItem(new Label());
                one.AddItem(new Button());
                one.NextItem();
                // With a single Button, the index stays at 1 in both directions.
                Assert.Equal(1, one.SelectedIndex);
                one.PreviousItem();
                Assert.Equal(1, one.SelectedIndex);
            });
        }

        [Fact]
        public void ChangerCyclesChoicesWithRightLeftAndClicksAndShowsOnlyTheSelected()
        {
            GameThread.Run(game =>
            {
                ChangerButton changer = new ChangerButton();
                changer.NextChoice();
                changer.PreviousChoice();
                // Moving an empty changer does nothing and keeps SelectedIndex at -1.
                Assert.Equal(-1, changer.SelectedIndex);
                Assert.Null(changer.SelectedChoice);

                foreach (string name in new[] { "a", "b", "c" })
                {
                    Label choice = new Label();
                    choice.Name = name;
                    changer.AddChoice(choice);
                }
                // The first added choice becomes the selected one.
                Assert.Equal("a", changer.SelectedChoice.Name);
                // Previous from a wraps to c, and Next from c wraps back to a.
                changer.PreviousChoice();
                Assert.Equal("c", changer.SelectedChoice.Name);
                changer.NextChoice();
                Assert.Equal("a", changer.SelectedChoice.Name);
                changer.NextChoice();
                Assert.Equal("b", changer.SelectedChoice.Name);

                // Left click goes forward, right click back.
                changer.OnClicked(EventArgs.Empty);
                Assert.Equal("c", changer.SelectedChoice.Name);
                changer.OnRightClicked(EventArgs.Empty);
                Assert.Equal("b", changer.SelectedChoice.Name);

                changer.SetSelection("a");
                // SetSelection picks by name. An unknown name keeps index 0.
                Assert.Equal(0, changer.SelectedIndex);
                changer.SetSelection("missing");
                Assert.Equal(0, changer.SelectedIndex);

                changer.Effect = "blink";
                changer.Update(1.0f);
                // After Update, only the selected choice is visible and carries the changer's
                // effect. The others are hidden and have no effect.
                Assert.Equal(new[] { true, false, false }, changer.Choices.Select(c => c.Visible));
                Assert.Equal(new[] { "blink", null, null }, changer.Choices.Select(c => c.Effect));

                changer.ClearChoices();
                // Clearing the choices returns the changer to the no-selection index -1.
                Assert.Equal(-1, changer.SelectedIndex);
            });
        }

        [Fact]
        public void OptionsMenuWithoutAToonChangerIsAnInvalidUiDefinition()
        {
            GameThread.Run(game =>
            {
                try
                {
                    game.ResetSubsystems();
                    Menu options = MenuOf(game, "OptionsMenu");
                    // Removing ToonOption from the live options menu must make ResetUI throw
                    // InvalidOperationException with exactly this message. Clean then leaves a
                    // reset game for later tests.
                    options.MenuItems.Remove(options.GetChild("ToonOption"));
                    InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => game.ResetUI());
                    Assert.Equal("Invalid UI definition", error.Message);
                }
                finally
                {
                    Clean(game);
                }
            });
        }

        [Fact]
        public void UnlistedDisplayModeKeepsTheCurrentOne()
        {
            GameThread.Run(game =>
            {
                Renderer renderer = game.Renderer;
                RendererOptions saved = renderer.Options;
                // 123x45 is not a listed mode, so SetDisplayMode returns false. Both the options
                // and the back buffer width must keep the current mode.
                Assert.False(renderer.SetDisplayMode(123, 45, saved.Fullscreen, false));
                Assert.Equal(saved.DisplayMode, renderer.Options.DisplayMode);
                Assert.Equal(saved.DisplayMode.Width, renderer.BackbufferWidth);
            });
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace TentacleUprising
{
    /// <summary>
    /// This is the main game class, which follows the singleton pattern. It owns instances of most of the subsystems,
    /// which it solely instantiates. The game class is where game phases are orchestrated and the rules are defined.
    /// </summary>
    public class TentacleUprisingMain : Game
    {
        public GameState GameState
        {
            get { return m_state; }
        }

        public SoundManager SoundManager
        {
            get { return m_soundManager; }
        }

        public InputManager InputManager
        {
            get { return m_inputManager; }
        }

        public Executor Executor
        {
            get { return m_executor; }
        }

        public ResourceManager ResourceManager
        {
            get { return m_resourceManager; }
        }

        public UIManager UIManager
        {
            get { return m_UIManager; }
        }

        public Renderer Renderer
        {
            get { return m_renderer; }
        }

        public Collision Collision
        {
            get { return m_collision; }
        }

        public Camera Camera
        {
            get { return m_camera; }
        }

        public static TentacleUprisingMain Instance
        {
            get { return s_instance; }
        }
        
        /// <summary>
        /// The constructor is private and the only instance comes from the static field below.
        /// Field initializers run before this body, so the input manager, executor and camera
        /// already exist when they are used here.
        /// </summary>
        private TentacleUprisingMain()
        {
            m_resourceManager = new ResourceManager(Content);
            m_UIManager = new TentacleUprisingUIManager(InputManager);
            // XNA expects the GraphicsDeviceManager to be created inside the Game constructor,
            // before Initialize runs.
            m_renderer = new Renderer(new GraphicsDeviceManager(this));
            m_collision = new Collision(false);

            InputManager.BindAction(Handle.GetHandle("Fire"), InputManager.MouseButton.Left);
            InputManager.BindAction(Handle.GetHandle("Fire"), InputManager.GamePadButton.RightTrigger, (int)PlayerIndex.One);
            InputManager.BindAction(Handle.GetHandle("FireMissile"), InputManager.GamePadButton.RightShoulder, (int)PlayerIndex.One);
            InputManager.BindAction(Handle.GetHandle("FireMissile"), Keys.Q);
            InputManager.BindAction(Handle.GetHandle("TractorBeam"), InputManager.GamePadButton.LeftTrigger, (int)PlayerIndex.One);
            InputManager.BindAction(Handle.GetHandle("TractorBeam"), Keys.Space);
            InputManager.BindAction(Handle.GetHandle("Afterburner"), InputManager.GamePadButton.A, (int)PlayerIndex.One);
            InputManager.BindAction(Handle.GetHandle("Afterburner"), Keys.E);
            InputManager.BindAction(Handle.GetHandle("InvertY"), InputManager.GamePadButton.Y, (int)PlayerIndex.One);
            InputManager.BindAction(Handle.GetHandle("InvertY"), Keys.Y);
            InputManager.BindAction(Handle.GetHandle("Pause"), Keys.P);
            InputManager.BindAction(Handle.GetHandle("Pause"), InputManager.GamePadButton.Start, (int)PlayerIndex.One);

            // These bindings are registered once for the lifetime of the game. ResetSubsystems
            // does not clear them.
            InputManager.CenterMouse = true;

            // For the gamepad, we need to fake the mouse sensitivity.
            if (InputManager.GamePad1Connected)
                InputManager.Sensitivity = 2.0f;

            Renderer.ClearColor = Color.Tan;
        }

        // Player and core systems have fixed instances, with private members accessible via properties.
        protected GameState m_state = new GameState();
		protected SoundManager m_soundManager = new SoundManager();
        protected InputManager m_inputManager = new InputManager();
        protected Executor m_executor = new TentacleUprisingExecutor();
        protected ResourceManager m_resourceManager;
        protected UIManager m_UIManager;
        protected Renderer m_renderer;
        protected Collision m_collision;
        protected Camera m_camera = new OverheadCamera();

        // For easy access, cache the UISets of the various menu screens.
        protected UICollection m_uiCollection;
        protected UISet m_pauseMenu;
        protected UISet m_splashScreen;
        protected UISet m_titleScreen;
        protected UISet m_mainMenu;
        protected UISet m_optionsMenu;
        protected UISet m_gameHud;

        // Cache frequently used input action handles
        protected Handle m_pauseHandle = Handle.GetHandle("Pause");
        protected Handle m_confirmHandle = Handle.GetHandle("Confirm");

        // In this game there's a looping music track - we keep the cue so we can stop it before we quit.
        protected Cue m_music;

        /// <summary>
        /// Perform component initialization not related to graphics.
        /// </summary>
        protected override void Initialize()
        {
            // In XNA, base.Initialize calls LoadContent, so the graphics device exists before
            // resources are precached below.
            base.Initialize();

            // Cache resources
            Renderer.PreCacheResources();

            // For now, we start out in the splash screen phase
            InitializeSplashScreenPhase();

        }

        protected override void LoadContent()
        {
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Load the levels, including any entity description templates used in the level, and create the tile in the renderer.
        /// This could easily be extended to handle multiple levels. The entity templates are loaded into the Entity class
        /// so that a new instance can be cleanly created for each level entity without refetching the template.
        /// </summary>
        /// <param name="levelName"></param>
        protected void LoadLevelAssets(string levelName)
        {
            // A missing level is fatal here. Entity templates are loaded before the level is
            // handed to the renderer, collision and state.
            Level level = ResourceManager.GetLevel(levelName);
            if (level == null)
                throw new InvalidOperationException("Could not load level.");
            
            if (level.LevelEntities != null)
                foreach (LevelEntity levelEntity in level.LevelEntities)
                    Entity.LoadEntity(levelEntity.Name);

            Renderer.CurrentLevel = level;
            Collision.Terrain = level.Terrain;
            GameState.Level = level;

            // Force-unpause the game
            Executor.Paused = false;
        }

        /// <summary>
        /// Called whenever the game wants to step physics.
        /// </summary>
        /// <param name="gameTime"></param>
        protected override void Update(GameTime gameTime)
        {
            // A 16 ms frame gives 0.016 seconds; this is the budget the fixed-step loop below
            // spends.
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f;
            float simStep = Defaults.Instance.SimStep;

            // Do incremental fixed updates of the physics world until we are caught up with game time.
            while (deltaTime > 0)
            {
                // Update the core subsystems
                InputManager.Update(simStep);
                UIManager.Update(simStep);

                // Pause/unpause the game when the P key is pressed
                if (InputManager.GetActionState(m_pauseHandle) == InputManager.ActionState.Tap)
                    if (GameState.Phase == GamePhase.Paused)
                    {
                        GameState.Phase = GamePhase.Gameplay;
                        Executor.Paused = false;
                        m_pauseMenu.Visible = false;
                    }
                    else if (GameState.Phase == GamePhase.Gameplay)
                    {
                        GameState.Phase = GamePhase.Paused;
                        Executor.Paused = true;
                        m_pauseMenu.Visible = true;
                    }

                // The executor is updated after the pause toggle, so a toggle takes effect in the
                // same step.
                Executor.Update(simStep);

                // Update all entities
                List<Entity> entities = GameState.Entities;
                foreach (Entity entity in entities)
                    if (GameState.Phase != GamePhase.Paused || !entity.Pausable)
                        entity.Update(simStep);

                // Entities spawned during the update pass are held in NewEntities and appended
                // only here, because adding to a list while a foreach walks it throws. They first
                // update on the next step.
                GameState.Entities.AddRange(GameState.NewEntities);
                GameState.NewEntities.Clear();

                // Remove entities that are inactive
                List<Entity> entitiesToRemove = new List<Entity>();
                foreach (Entity entity in entities)
                    if (!entity.Active)
                        entitiesToRemove.Add(entity);
                foreach (Entity entity in entitiesToRemove)
                {
                    // Each removed entity is taken out of collision and rendering before its death
                    // event is sent, so handlers of that event no longer find it in those
                    // subsystems.
                    GameState.Entities.Remove(entity);
                    Collision.RemoveEntity(entity);
                    if (entity is IRenderable)
                        Renderer.RemoveRenderable(((IRenderable)entity));
                    Executor.SendMessage(entity.OnDeathEvent);
                }

                // Game phases implemented here
                if (GameState.Phase == GamePhase.SplashScreen)
                {
                    if (InputManager.GetActionState(m_confirmHandle) == InputManager.ActionState.Tap)
                    {
                        GameState.Phase = GamePhase.TitleScreen;

                        // Cleanup splash screen phase
                        m_splashScreen.Visible = false;

                        // Start title screen phase
                        InitializeTitleScreenPhase();
                    }
                }
                else if (GameState.Phase == GamePhase.TitleScreen)
                {
                }
                else if (GameState.Phase == GamePhase.Gameplay)
                {
                    float moveX = 1.0f;
                    float moveY = 1.0f;
                    var delta = Vector3.Zero;
                    
                    moveX += InputManager.MoveX;
                    moveY += InputManager.MoveY;
                    delta.Z += InputManager.Zoom;
                    

                    // Update the collision subsystem last as it depends on the states of all other entities
                    Collision.Update(simStep);
                }

                deltaTime -= simStep;
            }

            base.Update(gameTime);
        }

        

        /// <summary>
        /// Render the graphics.
        /// </summary>
        /// <param name="gameTime"></param>
        protected override void Draw(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f;
            try
            {
                // Currently the renderer runs one simulation step per frame that needs to be rendered.
                Renderer.Render(deltaTime);
            }
            catch (Exception)
            {
                // We usually get an exception if the device is lost. Pull a resource flush and reinit the device.

                // Free resource first
                ResourceManager.FreeResources();
                // On failure the cached resources are freed first, and then the stored display
                // mode and fullscreen flag are reapplied to rebuild the device.
                Renderer.SetDisplayMode(Renderer.Options.DisplayMode.Width, Renderer.Options.DisplayMode.Height, Renderer.Options.Fullscreen, true);
            }

			base.Draw(gameTime);
		}

        /// <summary>
        /// Initialize the splash screen phase - this is used mostly when recovering from a critical error.
        /// </summary>
        public void InitializeSplashScreenPhase()
        {
            // Clean up all subsystems
            ResetUI();

            // Init for splash phase here
            m_splashScreen.Visible = true;
            // The splash phase uses a black clear color, and each later phase sets its own.
            Renderer.ClearColor = Color.Black;
        }

        /// <summary>
        /// Initializes the camera and some lighting for an interesting menu scene, and transitions to the title screen phase.
        /// </summary>
        public void InitializeTitleScreenPhase()
        {
            // Show the title
            m_titleScreen.Visible = true;
            m_mainMenu.Visible = true;
            m_gameHud.Visible = false;

            // Camera must change type!
            m_camera = new OverheadCamera();

            Renderer.CurrentLevel = GameState.Level = ResourceManager.GetLevel("Content/Levels/level_title.xml");

            // Force-unpause the game
            Executor.Paused = false;

            // The camera is an object the game must own and control - it belongs to no renderable prototype. Set it in the renderer.
            Camera.Aspect = Renderer.MainCamera.Aspect;
            Renderer.CurrentCamera = Camera;

            Renderer.ClearColor = Color.Tan;

            // Z goes away from viewer, X goes right.
            Renderer.CurrentCamera.NearPlane = 0.1f;
            Renderer.CurrentCamera.FarPlane = 1000.0f;
            Renderer.CurrentCamera.Position = new Vector3(100.0f, 100.0f, -200.0f);
            // The camera looks straight down the Z axis at the z = 0 plane, directly below its own
            // X and Y.
            Renderer.CurrentCamera.LookAt(new Vector3(Renderer.CurrentCamera.Position.X, Renderer.CurrentCamera.Position.Y, 0.0f));

            // Set up a directional light for the main game. This is an example of a single directional light with no other illumination
            // placed on the far side of the sun (this is probably in a dream world where the corn walks by night).
            DirectionalLight light = new DirectionalLight();
            light.LightDirection = new Vector4(0.0f, 0.5f, 0.5f, 1.0f);

            // Here is the diffuse color coefficient. You can have multiple channels for colors with differing intensities.
            light.DiffuseColor = Color.Gray.ToVector4();

            // Here is the specular color coefficient (specular componect is that shiny glint e.g. off the ball in this game).
            // The shininess coefficient is used as a power term in the specular equation, so higher values produce tighter, more focused
            // "blobs" of persoular color.
            light.SpecularPower = 16.0f;
            light.SpecularColor = Color.Black.ToVector4();

            // This is the ambient color - it's >usually< a fixed proportion of the diffuse light color that gets added onto all
            // fragments (however, if an object was created with, say, the ability to glow emissively, you could take this
            // term and spice it up a bit for certain materials).
            light.AmbientColor = Color.Black.ToVector4();


            DirectionalLight light2 = new DirectionalLight();
            light2.LightDirection = new Vector4(0.5f, 0.5f, -0.8f, 1.0f);
            light2.DiffuseColor = Color.DarkGray.ToVector4();
            light2.SpecularPower = 16.0f;
            light2.SpecularColor = Color.Black.ToVector4();
            light2.AmbientColor = Color.Black.ToVector4();

            PointLight pointLight = new PointLight();
            pointLight.Position = -Vector3.UnitZ * 7.0f;
            pointLight.DiffuseColor = Color.Blue.ToVector4();
            pointLight.SpecularPower = 16.0f;
            pointLight.SpecularColor = Color.Black.ToVector4();
            pointLight.AmbientColor = Color.Black.ToVector4();
            pointLight.ConstFalloff = 0.1f;
            pointLight.LinearFalloff = 1.0f;
            pointLight.QuadraticFalloff = 1.0f;

            // The renderer owns lights, so they must be passed along in the fashion presented here. There is an inherrent limit to the number
            // of lights placed in the scene if we need to render in single render pass mode, employing the minimal number of texture units to
            // achieve the fastest possible result.
            Renderer.AddLight(light);

            // Stop music if it is already playing
            if (m_music != null)
                SoundManager.StopLoop(m_music);            
        }

        /// <summary>
        /// Initialize gameplay - this re-inits all subsystems, the state, sets up the camera and lighting and loads the initial level.
        /// </summary>
        public void InitializeGameplayPhase()
        {
			// Clean up all subsystems and state
			ResetSubsystems();

			m_titleScreen.Visible = false;
			m_mainMenu.Visible = false;

            // The level is assigned to the renderer and the game state in one statement, and
            // collision takes its terrain from the renderer's level below.
            Renderer.CurrentLevel = GameState.Level = ResourceManager.GetLevel("Content/Levels/level_main.xml");

            // Force-unpause the game
            Executor.Paused = false;

            // Set up the camera's fields
            Collision.Terrain = Renderer.CurrentLevel.Terrain;
            Camera.Aspect = Renderer.MainCamera.Aspect;
            Renderer.CurrentCamera = Camera;

            Renderer.ClearColor = Color.Tan;

            // Z goes away from viewer, X goes right.
            Renderer.CurrentCamera.NearPlane = 0.1f;
            Renderer.CurrentCamera.FarPlane = 1000.0f;
            // The camera sits above the middle of the level. Y is negated, so the level extends
            // along negative Y, and the height of 28 sets how much of it is in view.
            Renderer.CurrentCamera.Position = new Vector3(Defaults.Instance.LevelWidth / 2f, -Defaults.Instance.LevelHeight / 2f, 28.0f);
            Renderer.CurrentCamera.LookAt(new Vector3(Renderer.CurrentCamera.Position.X, Renderer.CurrentCamera.Position.Y, 0.0f));
            
            // Set up a directional light for the main game. This is an example of a single directional light with no other illumination
            // placed on the far side of the sun (this is probably in a dream world where the corn walks by night).
            DirectionalLight light = new DirectionalLight();
            light.LightDirection = new Vector4(0.0f, 0.5f, 0.5f, 1.0f);

            // Here is the diffuse color coefficient. You can have multiple channels for colors with differing intensities.
            light.DiffuseColor = Color.White.ToVector4();

            // Here is the specular color coefficient (specular componect is that shiny glint e.g. off the ball in this game).
            // The shininess coefficient is used as a power term in the specular equation, so higher values produce tighter, more focused
            // "blobs" of persoular color.
            light.SpecularPower = 16.0f;
            light.SpecularColor = Color.Black.ToVector4();

            // This is the ambient color - it's >usually< a fixed proportion of the diffuse light color that gets added onto all
            // fragments (however, if an object was created with, say, the ability to glow emissively, you could take this
            // term and spice it up a bit for certain materials).
            light.AmbientColor = Color.Black.ToVector4();


            DirectionalLight light2 = new DirectionalLight();
            light2.LightDirection = new Vector4(0.5f, 0.5f, -0.8f, 1.0f);
            light2.DiffuseColor = Color.DarkGray.ToVector4();
            light2.SpecularPower = 16.0f;
            light2.SpecularColor = Color.Black.ToVector4();
            light2.AmbientColor = Color.Black.ToVector4();

            PointLight pointLight = new PointLight();
            pointLight.Position = -Vector3.UnitZ*7.0f;
            pointLight.DiffuseColor = Color.Blue.ToVector4();
            pointLight.SpecularPower = 16.0f;
            pointLight.SpecularColor = Color.Black.ToVector4();
            pointLight.AmbientColor = Color.Black.ToVector4();
            pointLight.ConstFalloff = 0.1f;
            pointLight.LinearFalloff = 1.0f;
            pointLight.QuadraticFalloff = 1.0f;

            // The renderer owns lights, so they must be passed along in the fashion presented here. There is an inherrent limit to the number
            // of lights placed in the scene if we need to render in single render pass mode, employing the minimal number of texture units to
            // achieve the fastest possible result.
            Renderer.AddLight(light);

            // Start the music
            m_music = SoundManager.PlayLoop("music");
		}
        
        /// <summary>
        /// This method loads the UI from the XML config file and caches the UISets of the various screens.
        ///
        /// The options screen is set up to match the current render options, and resolutions are populated in it here.
        /// </summary>
        public void ResetUI()
        {
            // Load the UI from XML file
            m_uiCollection = ResourceManager.GetUICollection("Content/Config/ui.xml");

            // The map indexer throws if the UI file lacks any of these sets. Every set named here
            // must exist.
            m_pauseMenu = m_uiCollection.UISetMap[Handle.GetHandle("PauseMenu")];
            m_splashScreen = m_uiCollection.UISetMap[Handle.GetHandle("SplashScreen")];
            m_titleScreen = m_uiCollection.UISetMap[Handle.GetHandle("TitleScreen")];
            m_mainMenu = m_uiCollection.UISetMap[Handle.GetHandle("MainMenu")];
            m_optionsMenu = m_uiCollection.UISetMap[Handle.GetHandle("OptionsMenu")];
            m_gameHud = m_uiCollection.UISetMap[Handle.GetHandle("GameHud")];

            // Set up the initial state of the options menu 
            Menu menu = null;
            ChangerButton resolutionChanger = null;
            UIElement elementTemplate = null;

            // Any missing child or wrong element type in the options menu is reported as one
            // InvalidOperationException. The first child of the resolution changer serves as the
            // style template.
            try
            {
                menu = (Menu)m_optionsMenu.GetElement("OptionsMenu");
                ((ChangerButton)menu.GetChild("FullscreenOption")).SetSelection(Renderer.Options.Fullscreen ? "FullscreenOn" : "FullscreenOff");
                ((ChangerButton)menu.GetChild("ToonOption")).SetSelection(Renderer.Options.ToonDetail == DetailLevel.High ? "ToonHigh"
                    : Renderer.Options.ToonDetail == DetailLevel.Medium ? "ToonMedium" : "ToonLow");
                resolutionChanger = (ChangerButton)menu.GetChild("ResolutionOption");
                elementTemplate = resolutionChanger.Children[0];
            }
            catch (Exception)
            {
                throw new InvalidOperationException("Invalid UI definition");
            }

            // For each display mode, add in an element and render options, and select it if it's the display mode we're set to
            resolutionChanger.ClearChoices();
            foreach (var element in Renderer.DisplayModes)
            {
                // Use decent aspect ratios
                if (element.Width / (float)element.Height > 1.7777778f)
                    continue;

                // Only use resolutions at or greater than 800x600
                if (element.Width < 800 || element.Height < 600)
                    continue;

                // Create an element
                string buttonStr = element.Width + "x" + element.Height;

                Label choice = new Label();
                choice.Name = buttonStr;
                choice.AlignX = elementTemplate.AlignX;
                choice.AlignY = elementTemplate.AlignY;
                choice.Caption = buttonStr;
                choice.Effect = elementTemplate.Effect;
                choice.Font = elementTemplate.Font;
                choice.Position = elementTemplate.Position;
                choice.Size = elementTemplate.Size;
                choice.TextColor = elementTemplate.TextColor;
                choice.TextPosition = elementTemplate.TextPosition;
                choice.TextureName = elementTemplate.TextureName;
                // Choices start hidden, and the changer decides which one to show.
                choice.Visible = false;

                resolutionChanger.AddChoice(choice);

                // A choice is selected only when it equals the current display mode exactly. If
                // that mode was filtered out, nothing is selected here.
                if (element == Renderer.Options.DisplayMode) resolutionChanger.SetSelection(buttonStr);

                // Each choice is registered with the UI manager and the renderer, so this must run
                // after those subsystems have been cleared.
                UIManager.AddUIElement(choice);
                Renderer.AddRenderable(choice);
            }
        }

        /// <summary>
        /// Reset all subsystems.
        /// </summary>
        public void ResetSubsystems()
        {
            // The renderer and the UI manager are cleared before ResetUI runs. ResetUI then
            // registers new resolution choices with both, and doing it in the other order would
            // wipe those choices out.
            m_renderer.ClearAll();
            m_collision.ClearAll(); ;
            m_executor.Reset();
            m_UIManager.ClearAll();
            m_resourceManager.FreeResources();
            // Only the live entity list is cleared here. NewEntities is left as it is.
            GameState.Entities.Clear();
            ResetUI();
        }

        // Singleton instance of the game
        private static TentacleUprisingMain s_instance = new TentacleUprisingMain();
    }
}

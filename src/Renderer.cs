/*
 * Draws one frame of the game scene with MonoGame effects, from render entries supplied each frame
 * by registered IRenderable objects and lights. Render asks each renderable for a RenderEntry and
 * files it into per-effect lists by the effect names it carries. It packs the enabled lights into
 * arrays on the standard effect, then runs the passes in a fixed order: toon normal/depth into a
 * scratch target; skybox, terrain, standard, toon and line geometry into the scene target or back
 * buffer; then the edge, particle, glow and UI passes. Values set on the standard effect reach
 * another effect through ShareParameters before most of that effect's draws. PreCacheResources
 * must run after the graphics device exists and before the first Render, and SetDisplayMode
 * disposes and rebuilds those resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace TentacleUprising
{
    /// <summary>
    /// One instance owns all the effects, render targets and per-frame lists. The list fields are
    /// scratch storage that Render empties and refills each frame, while renderList and m_allLights
    /// persist until removed or cleared by ClearAll.
    /// </summary>
    public class Renderer
    {
        #region Fields
        /// <summary>
        /// Filled once in the constructor with the adapter modes that are SurfaceFormat.Color.
        /// SetDisplayMode accepts only sizes found in this list.
        /// </summary>
        protected List<DisplayMode> m_displayModes = new List<DisplayMode>();
        #endregion

        #region Properties

        /// <summary>
        /// Colour that Render clears the scene target or back buffer to before the skybox is drawn;
        /// it is read and written through ClearColor.
        /// </summary>
        protected Color m_clearColor = Color.Black;

        /// <summary>
        /// Content names passed to the resource manager in PreCacheResources. Each must resolve to
        /// an effect, or PreCacheResources throws InvalidOperationException naming the effect it
        /// could not get.
        /// </summary>
        protected const string STANDARD_EFFECT_FILE = "Shaders/standard";
        protected const string TOON_EFFECT_FILE = "Shaders/toon";
        protected const string WORLD_EFFECT_FILE = "Shaders/world";
        protected const string SHADOW_EFFECT_FILE = "Shaders/shadow";
        protected const string PARTICLE_EFFECT_FILE = "Shaders/particle";
        protected const string POSTPROCESS_EFFECT_FILE = "Shaders/postprocess";
        protected const string UI_EFFECT_FILE = "Shaders/ui";
        protected const string LINE_EFFECT_FILE = "Shaders/line";
        protected const string SKYBOX_EFFECT_FILE = "Shaders/skybox";

        /// <summary>
        /// Texture name bound once to the toon effect's g_ToonTexture in PreCacheResources.
        /// </summary>
        protected const string TOON_SHADING_TEXTURE = "Textures/toonshading";
        protected const int MAX_DIR_LIGHTS = 2;
        protected const int MAX_POINT_LIGHTS = 2;
        /// <summary>
        /// Divisor for the glow target size and its texel offsets. Both back-buffer dimensions are
        /// integer-divided by it, so a 1366-pixel width gives a 341-pixel glow target.
        /// </summary>
        protected const int DOWNSAMPLE_FACTOR = 4;
        /// <summary>
        /// Any object that should be rendered using the standard or shadow effects
        /// should be added to this list for rendering.
        /// </summary>
        protected List<IRenderable> renderList = new List<IRenderable>();
        /// <summary>
        /// Per-frame buckets filled by Render from each RenderEntry's effect names. An entry naming
        /// several effects sits in several lists, and one naming the same effect twice sits in that
        /// list twice.
        /// </summary>
        protected List<RenderEntry> shadowCasters = new List<RenderEntry>();
        protected List<RenderEntry> shadowReceivers = new List<RenderEntry>();
        protected List<RenderEntry> toonEntities = new List<RenderEntry>();
        protected List<RenderEntry> skyboxEntities = new List<RenderEntry>();
        protected List<RenderEntry> standardEntities = new List<RenderEntry>();
        protected List<RenderEntry> particles = new List<RenderEntry>();
        protected List<RenderEntry> uiRenderElements = new List<RenderEntry>();
        protected List<RenderEntry> lineEntities = new List<RenderEntry>();
        /// <summary>
        /// Text entries grouped by their Font handle, so RenderUI can open one SpriteBatch run per
        /// font. A key exists only when at least one entry used that font this frame.
        /// </summary>
        protected Dictionary<Handle, List<RenderEntry>> textElements = new Dictionary<Handle, List<RenderEntry>>();

        /// <summary>
        /// Reference to the main camera.
        /// </summary>
        public Camera MainCamera
        {
            get { return m_mainCamera; }
        }       
        /// <summary>
        /// Created with the renderer and used as the initial CurrentCamera; SetDisplayMode keeps
        /// its aspect ratio in step with the applied display mode.
        /// </summary>
        protected Camera m_mainCamera = new Camera();
        /// <summary>
        /// Current camera being used for rendering.
        /// </summary>
        public Camera CurrentCamera
        {
            get { return m_currentCamera; }
            // Every pass reads view, projection and position from this camera, and Render calls
            // its Update first each frame, so it must not be null when Render runs.
            set { m_currentCamera = value; }
        }
        protected Camera m_currentCamera = null;
        /// <summary>
        /// Level whose terrain RenderTerrain draws; while it or its Terrain is null, no terrain is
        /// drawn at all.
        /// </summary>
        public Level CurrentLevel
        {
            get { return m_level; }
            set { m_level = value; }
        }
        protected Level m_level = null;

        /// <summary>
        /// Effect used to render standard/ambient (no dynamic lighting).
        /// </summary>
        protected Effect m_standardEffect;
        /// <summary>
        /// Loaded by PreCacheResources. Each pass selects a technique on its effect before drawing
        /// with it.
        /// </summary>
        protected Effect m_toonEffect;
        protected Effect m_worldEffect;
        protected Effect m_uiEffect;
        protected Effect m_particleEffect;
        protected Effect m_postprocessEffect;
        protected Effect m_lineEffect;
        protected Effect m_skyboxEffect;
        /// <summary>
        /// Each pass assigns one of these to its effect's CurrentTechnique before drawing. The
        /// standard, toon and particle passes choose between two of them from Options.
        /// </summary>
        protected EffectTechnique m_standardPerVertexTech;
        protected EffectTechnique m_standardPerPixelTech;
        protected EffectTechnique m_toonTechRender;
        protected EffectTechnique m_toonTechRenderWithEdge;
        protected EffectTechnique m_toonTechNormalDepth;
        protected EffectTechnique m_worldTech;
        protected EffectTechnique m_uiTech;
        protected EffectTechnique m_particleTech;
        protected EffectTechnique m_particleNormalDepthTech;
        protected EffectTechnique m_downsampleTech;
        protected EffectTechnique m_glowTech;
        protected EffectTechnique m_edgeTech;
        protected EffectTechnique m_lineTech;
        protected EffectTechnique m_skyboxTech;

        /// <summary>
        /// Parameters in m_standardEffect
        /// </summary>
        protected EffectParameter m_World;
        /// <summary>
        /// Handles on the standard effect. Their current values are what ShareParameters copies, by
        /// name, into the other effects.
        /// </summary>
        protected EffectParameter m_WorldInvTrans;
        protected EffectParameter m_WorldViewProj;
        protected EffectParameter m_ViewProj;
        protected EffectParameter m_BaseTexture;
        protected EffectParameter m_NormalDepthTexture;
        protected EffectParameter m_DirLightDir;
        protected EffectParameter m_DirLightDiffColor;
        protected EffectParameter m_DirLightSpecColor;
        protected EffectParameter m_DirLightSpecPower;
        protected EffectParameter m_DirLightAmbColor;
        protected EffectParameter m_PointLightPos;
        protected EffectParameter m_PointLightDiffColor;
        protected EffectParameter m_PointLightSpecColor;
        protected EffectParameter m_PointLightSpecPower;
        protected EffectParameter m_PointLightAmbColor;
        protected EffectParameter m_PointLightFalloffCoeff;
        protected EffectParameter m_EyePos;
        protected EffectParameter m_NumDirLights;
        protected EffectParameter m_NumPointLights;
        protected EffectParameter m_QuadOffsets;
        protected EffectParameter m_Alpha;
        protected EffectParameter m_RimLightFactor;
        protected EffectParameter m_Brightness;
        /// <summary>
        /// These belong to the toon effect itself rather than the standard one, so they are set
        /// directly and are never copied by ShareParameters.
        /// </summary>
        protected EffectParameter m_ToonTexture;
        protected EffectParameter m_ToonTexelOffset;
        /// <summary>
        /// Set on the world effect each time RenderTerrain draws.
        /// </summary>
        protected EffectParameter m_WorldTexScale;
        protected EffectParameter m_WorldTexSize;
        protected EffectParameter m_WorldFrontWallTexture;
        protected EffectParameter m_WorldSideWallTexture;
        protected EffectParameter m_WorldFloorTexture;
        protected EffectParameter m_WorldCeilingTexture;
        /// <summary>
        /// Post-process handles used by the edge and glow passes.
        /// </summary>
        protected EffectParameter m_DownsampleTexture;
        protected EffectParameter m_SceneTexture;
        protected EffectParameter m_TexelOffset;
        protected EffectParameter m_UITexture;

        /// <summary>
        /// The scratch target holds the toon normal/depth image at back-buffer size. The
        /// downsampled target is a quarter in each dimension, for glow. The scene target holds the
        /// scene whenever the edge or glow pass needs to sample it. The Texture2D fields are set to
        /// these same objects when sampled, since a RenderTarget2D is a Texture2D.
        /// </summary>
        protected RenderTarget2D m_ScratchRenderTarget;
        protected Texture2D m_ScratchTexture;
        protected RenderTarget2D m_DownsampledRT;
        protected Texture2D m_DownsampledTex;
        protected RenderTarget2D m_SceneRT;
        protected Texture2D m_SceneTex;

        /// <summary>
        /// Per-frame staging for the directional-light arrays. Index i of each list describes the
        /// same light, and each list is turned into an array for the effect once it is filled.
        /// </summary>
        protected List<Vector4> m_DirLightDirValues = new List<Vector4>();
        protected List<Vector4> m_DirLightDiffColorValues = new List<Vector4>();
        protected List<Vector4> m_DirLightSpecColorValues = new List<Vector4>();
        protected List<float> m_DirLightSpecPowerValues = new List<float>();
        protected List<Vector4> m_DirLightAmbColorValues = new List<Vector4>();

        /// <summary>
        /// Point-light staging in the same parallel layout. The falloff entry packs (constant,
        /// linear, quadratic, 1) per light.
        /// </summary>
        protected List<Vector4> m_PointLightPosValues = new List<Vector4>();
        protected List<Vector4> m_PointLightDiffColorValues = new List<Vector4>();
        protected List<Vector4> m_PointLightSpecColorValues = new List<Vector4>();
        protected List<float> m_PointLightSpecPowerValues = new List<float>();
        protected List<Vector4> m_PointLightAmbColorValues = new List<Vector4>();
        protected List<Vector4> m_PointLightFalloffCoeffValues = new List<Vector4>();

        /// <summary>
        /// All lights are just added to this list. They are later sorted in the render method.
        /// </summary>
        protected List<Light> m_allLights = new List<Light>();
        /// <summary>
        /// Enabled lights of each kind, rebuilt from m_allLights on every Render.
        /// </summary>
        protected List<DirectionalLight> m_directionalLights = new List<DirectionalLight>();
        protected List<PointLight> m_pointLights = new List<PointLight>();

        /// <summary>
        /// Back-buffer size used for render-target sizes, texel offsets and UI placement. It is set
        /// from the adapter in the constructor and from Options.DisplayMode in SetDisplayMode and
        /// PreCacheResources.
        /// </summary>
        protected int m_BackBufferWidth;
        protected int m_BackBufferHeight;

        /// <summary>
        /// m_quadVB is rewritten for every line, for the particle pass and for every UI element.
        /// m_fullscreenQuadVB is filled once per PreCacheResources and used by the edge and glow
        /// passes. Both are filled from the shared m_quadVerts array, so each user writes the
        /// vertices it draws before calling SetData.
        /// </summary>
        protected VertexBuffer m_quadVB;
        protected VertexBuffer m_fullscreenQuadVB;
        protected VertexPosTex[] m_quadVerts = new VertexPosTex[4];
        protected VertexDeclaration m_quadVertDecl;

        protected GraphicsDeviceManager m_deviceManager;

        /// <summary>
        /// Created in PreCacheResources. RenderUI draws text with it, and RenderGlow uses it to
        /// copy the scene target to the back buffer.
        /// </summary>
        protected SpriteBatch m_spriteBatch;
        protected SpriteFont m_font;

        /// <summary>
        /// Detail and display choices that the passes read each frame. Changing Glow or ToonDetail
        /// changes which target the scene goes to on the next Render.
        /// </summary>
        public RendererOptions Options;
        public int BackbufferWidth
        {
            get { return m_BackBufferWidth; }
        }

        public int BackbufferHeight
        {
            get { return m_BackBufferHeight; }
        }

        public Color ClearColor
        {
            get
            {
                return m_clearColor;
            }
            set
            {
                m_clearColor = value;
            }
        }

        public GraphicsDeviceManager GraphicsDeviceManager
        {
            get { return m_deviceManager; }
            set { m_deviceManager = value; }
        }

        public List<DisplayMode> DisplayModes
        {
            get { return m_displayModes; }
        }

        #endregion


        #region Methods

        /// <summary>
        /// The constructor takes a Microsoft.Xna.Framework.GraphicsDeviceManager as a parameter,
        /// which will manage the main GraphicsDevice used by the program.
        /// </summary>
        /// <param name="graphics"></param>
        public Renderer(GraphicsDeviceManager graphics)
        {
            // Sets default options (high shadow, lighting and toon detail, no glow, fullscreen at
            // the desktop mode), pushes those preferences into the device manager and records the
            // colour-format display modes. No device resources are made here, so PreCacheResources
            // must still be called once the device exists. A null manager raises ArgumentException
            // rather than ArgumentNullException.
            if (graphics == null)
            {
                throw new System.ArgumentException("GraphicsDeviceManager cannot be null.");
            }

            Options.ShadowDetail = DetailLevel.High;
            Options.Glow = false;
            Options.LightingDetail = DetailLevel.High;
            Options.ToonDetail = DetailLevel.High;
            Options.Fullscreen = true;
            Options.DisplayMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;

            // The initial back-buffer size is the desktop size. PreCacheResources later resets it
            // from Options.DisplayMode, which starts as that same mode.
            m_BackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            m_BackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

            m_deviceManager = graphics;
            // The terrain's thirty-two-bit indices need the HiDef profile.
            m_deviceManager.GraphicsProfile = GraphicsProfile.HiDef;
            m_deviceManager.IsFullScreen = Options.Fullscreen;
            m_deviceManager.PreferredBackBufferWidth = Options.DisplayMode.Width;
            m_deviceManager.PreferredBackBufferHeight = Options.DisplayMode.Height;
            // The aspect ratio comes from the desktop mode, matching the preferred back-buffer
            // size set just above.
            MainCamera.Aspect = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.AspectRatio;
            CurrentCamera = MainCamera;

            // MonoGame reports the adapter's desktop modes as SurfaceFormat.Color, with no refresh
            // rate.
            DisplayModeCollection modes = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;
            // Only colour-format modes are kept, so SetDisplayMode can match on width and height
            // alone. A size reported in several formats is listed only in its colour form.
            foreach (DisplayMode mode in modes)
            {
                if (mode.Format == SurfaceFormat.Color)
                {
                    m_displayModes.Add(mode);
                }
            }
            // XNA fell back to no multisampling where the display had none; MonoGame's DesktopGL
            // fails to create the device there instead (software GL under Xvfb), so none is asked.
            m_deviceManager.PreferMultiSampling = false;
            // MonoGame clears the back buffer each time it is set again after a render target
            // unless its contents are preserved; RenderGlow adds to what the edge pass drew there.
            m_deviceManager.PreparingDeviceSettings += (sender, e) =>
                e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
        }
        /// <summary>
        /// Looks up the first listed mode with this width and height, and returns only whether one
        /// was found. With no match the current mode is kept: with reset false nothing changes at
        /// all, and with reset true the current size is applied again with the new fullscreen flag.
        /// For example, asking for 1280x720 while already at 1280x720 returns true but changes
        /// nothing, not even fullscreen, unless reset is true.
        /// </summary>
        public bool SetDisplayMode(int width, int height, bool fullscreen, bool reset)
        {
            bool result = false;
            DisplayMode newMode = Options.DisplayMode;
            foreach (DisplayMode mode in DisplayModes)
            {
                if (mode.Width == width &&
                    mode.Height == height)
                {
                    newMode = mode;
                    result = true;
                    break;
                }
            }
            // A real change or a forced reset reapplies the device settings. ApplyChanges runs
            // before the resources are rebuilt, so they are created against the new back buffer.
            if (newMode != Options.DisplayMode || reset)
            {
                Options.DisplayMode = newMode;
                Options.Fullscreen = fullscreen;
                m_deviceManager.IsFullScreen = Options.Fullscreen;
                m_deviceManager.PreferredBackBufferWidth = Options.DisplayMode.Width;
                m_deviceManager.PreferredBackBufferHeight = Options.DisplayMode.Height;
                m_deviceManager.ApplyChanges();
                m_BackBufferWidth = Options.DisplayMode.Width;
                m_BackBufferHeight = Options.DisplayMode.Height;
                // Both cameras get the new aspect ratio. When CurrentCamera is MainCamera, this
                // just sets the same camera twice.
                MainCamera.Aspect = newMode.AspectRatio;
                CurrentCamera.Aspect = newMode.AspectRatio;
                // The render targets and vertex buffers were sized for the old back buffer, so
                // they are all disposed and recreated at the new size after ApplyChanges.
                m_spriteBatch?.Dispose();
                m_ScratchRenderTarget?.Dispose();
                m_DownsampledRT?.Dispose();
                m_SceneRT?.Dispose();
                m_quadVertDecl?.Dispose();
                m_quadVB?.Dispose();
                m_fullscreenQuadVB?.Dispose();
                // Reloads the effects and handles, recreates the targets, buffers and SpriteBatch,
                // and resets the back-buffer size from Options.DisplayMode.
                PreCacheResources();
            }
            return result;
        }

        /// <summary>
        /// Needs a created GraphicsDevice and the game's resource manager. Loads every effect,
        /// failing with InvalidOperationException on the first one missing, and caches technique
        /// and parameter handles by name. Then builds the render targets, quad buffers and
        /// fullscreen quad for the current Options.DisplayMode. It does not dispose earlier objects
        /// itself; SetDisplayMode does that before calling it.
        /// </summary>
        public void PreCacheResources()
        {
            m_spriteBatch = new SpriteBatch(m_deviceManager.GraphicsDevice);
            m_font = TentacleUprisingMain.Instance.ResourceManager.GetFont("Fonts/GlueSmall");
            m_standardEffect = TentacleUprisingMain.Instance.ResourceManager.GetEffect(STANDARD_EFFECT_FILE);
            if (m_standardEffect == null)
            {
                throw new InvalidOperationException("Could not retrieve standard effect");
            }
            // Handles are looked up once here so per-frame code only calls SetValue, and every
            // later pass relies on these names existing in the loaded effects.
            m_standardPerVertexTech = m_standardEffect.Techniques["StandardPerVertex"];
            m_standardPerPixelTech = m_standardEffect.Techniques["StandardPerPixel"];
            m_World = m_standardEffect.Parameters["g_World"];
            m_WorldInvTrans = m_standardEffect.Parameters["g_WorldInvTrans"];
            m_WorldViewProj = m_standardEffect.Parameters["g_WorldViewProj"];
            m_ViewProj = m_standardEffect.Parameters["g_ViewProj"];
            m_BaseTexture = m_standardEffect.Parameters["g_BaseTexture"];
            m_NormalDepthTexture = m_standardEffect.Parameters["g_NormalDepthTexture"];
            m_DirLightDir = m_standardEffect.Parameters["g_DirLightDir"];
            m_DirLightDiffColor = m_standardEffect.Parameters["g_DirLightDiffColor"];
            m_DirLightSpecColor = m_standardEffect.Parameters["g_DirLightSpecColor"];
            m_DirLightSpecPower = m_standardEffect.Parameters["g_DirLightSpecPower"];
            m_DirLightAmbColor = m_standardEffect.Parameters["g_DirLightAmbColor"];
            m_PointLightPos = m_standardEffect.Parameters["g_PointLightPos"];
            m_PointLightDiffColor = m_standardEffect.Parameters["g_PointLightDiffColor"];
            m_PointLightSpecColor = m_standardEffect.Parameters["g_PointLightSpecColor"];
            m_PointLightSpecPower = m_standardEffect.Parameters["g_PointLightSpecPower"];
            m_PointLightAmbColor = m_standardEffect.Parameters["g_PointLightAmbColor"];
            m_PointLightFalloffCoeff = m_standardEffect.Parameters["g_PointLightFalloffCoeff"];
            m_EyePos = m_standardEffect.Parameters["g_EyePos"];
            m_NumDirLights = m_standardEffect.Parameters["g_NumDirLights"];
            m_NumPointLights = m_standardEffect.Parameters["g_NumPointLights"];
            m_QuadOffsets = m_standardEffect.Parameters["g_QuadOffsets"];
            m_Alpha = m_standardEffect.Parameters["g_Alpha"];
            m_RimLightFactor = m_standardEffect.Parameters["g_RimLightFactor"];
            m_Brightness = m_standardEffect.Parameters["g_Brightness"];

            m_toonEffect = TentacleUprisingMain.Instance.ResourceManager.GetEffect(TOON_EFFECT_FILE);
            if (m_toonEffect == null)
            {
                throw new InvalidOperationException("Could not retrieve toon effect");
            }
            m_toonTechRender = m_toonEffect.Techniques["ToonRender"];
            m_toonTechRenderWithEdge = m_toonEffect.Techniques["ToonRenderWithEdge"];
            m_toonTechNormalDepth = m_toonEffect.Techniques["ToonNormalDepth"];
            m_ToonTexture = m_toonEffect.Parameters["g_ToonTexture"];
            m_ToonTexelOffset = m_toonEffect.Parameters["g_TexelOffset"];
            // The toon ramp texture is bound only here, so it stays on this toon effect object for
            // as long as the object is used.
            m_ToonTexture.SetValue(TentacleUprisingMain.Instance.ResourceManager.GetTexture(TOON_SHADING_TEXTURE));

            m_worldEffect = TentacleUprisingMain.Instance.ResourceManager.GetEffect(WORLD_EFFECT_FILE);
            if (m_worldEffect == null)
            {
                throw new InvalidOperationException("Could not retrieve world effect");
            }
            m_worldTech = m_worldEffect.Techniques["Map"];
            m_WorldTexScale = m_worldEffect.Parameters["g_TexScale"];
            m_WorldTexSize = m_worldEffect.Parameters["g_TexSize"];
            m_WorldFrontWallTexture = m_worldEffect.Parameters["g_FrontWallTexture"];
            m_WorldSideWallTexture = m_worldEffect.Parameters["g_SideWallTexture"];
            m_WorldFloorTexture = m_worldEffect.Parameters["g_FloorTexture"];
            m_WorldCeilingTexture = m_worldEffect.Parameters["g_CeilingTexture"];

            m_uiEffect = TentacleUprisingMain.Instance.ResourceManager.GetEffect(UI_EFFECT_FILE);
            if(m_uiEffect == null)
            {
                throw new InvalidOperationException("Could not retrieve UI effect");
            }
            m_uiTech = m_uiEffect.Techniques["UIRender"];
            m_UITexture = m_uiEffect.Parameters["g_UITexture"];

            m_particleEffect = TentacleUprisingMain.Instance.ResourceManager.GetEffect(PARTICLE_EFFECT_FILE);
            if (m_particleEffect == null)
            {
                throw new InvalidOperationException("Could not retrieve particle effect");
            }
            m_particleTech = m_particleEffect.Techniques["ParticleRender"];
            m_particleNormalDepthTech = m_particleEffect.Techniques["ParticleNormalDepthRender"];

            m_postprocessEffect = TentacleUprisingMain.Instance.ResourceManager.GetEffect(POSTPROCESS_EFFECT_FILE);
            if (m_postprocessEffect == null)
            {
                throw new InvalidOperationException("Could not retrieve postprocess effect");
            }
            m_downsampleTech = m_postprocessEffect.Techniques["Downsample"];
            m_glowTech = m_postprocessEffect.Techniques["Glow"];
            m_edgeTech = m_postprocessEffect.Techniques["Edge"];
            m_DownsampleTexture = m_postprocessEffect.Parameters["g_DownsampleTexture"];
            m_SceneTexture = m_postprocessEffect.Parameters["g_SceneTexture"];
            m_TexelOffset = m_postprocessEffect.Parameters["g_TexelOffset"];

            m_lineEffect = TentacleUprisingMain.Instance.ResourceManager.GetEffect(LINE_EFFECT_FILE);
            if (m_lineEffect == null)
            {
                throw new InvalidOperationException("Could not retrieve line effect");
            }
            m_lineTech = m_lineEffect.Techniques["LineRender"];

            m_skyboxEffect = TentacleUprisingMain.Instance.ResourceManager.GetEffect(SKYBOX_EFFECT_FILE);
            if (m_skyboxEffect == null)
            {
                throw new InvalidOperationException("Could not retrieve skybox effect");
            }
            m_skyboxTech = m_skyboxEffect.Techniques["SkyboxRender"];

            // The size comes from Options.DisplayMode rather than the adapter, so after
            // SetDisplayMode the targets match the newly applied mode.
            m_BackBufferWidth = Options.DisplayMode.Width;
            m_BackBufferHeight = Options.DisplayMode.Height;
            // The scratch and scene targets match the back buffer, since the toon and edge passes
            // step through them in back-buffer texels. Both use the device's multisample count and
            // a 24-bit depth buffer, so geometry drawn into them is depth-tested.
            m_ScratchRenderTarget = new RenderTarget2D(m_deviceManager.GraphicsDevice,
                m_BackBufferWidth, m_BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24,
                m_deviceManager.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            // Quarter size in each dimension, by integer division: 1280x720 gives 320x180.
            m_DownsampledRT = new RenderTarget2D(m_deviceManager.GraphicsDevice,
                m_BackBufferWidth / DOWNSAMPLE_FACTOR, m_BackBufferHeight / DOWNSAMPLE_FACTOR, false, SurfaceFormat.Color, DepthFormat.Depth24,
                m_deviceManager.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            m_SceneRT = new RenderTarget2D(m_deviceManager.GraphicsDevice,
                m_BackBufferWidth, m_BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24,
                m_deviceManager.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // Each buffer holds the four quad vertices at 20 bytes each.
            m_quadVertDecl = new VertexDeclaration(VertexPosTex.SizeInBytes, VertexPosTex.VertexElements);
            m_quadVB = new VertexBuffer(m_deviceManager.GraphicsDevice, m_quadVertDecl, 4, BufferUsage.None);
            m_fullscreenQuadVB = new VertexBuffer(m_deviceManager.GraphicsDevice, m_quadVertDecl, 4, BufferUsage.None);

            // An offset of 0.5 divided by the downsampled size, by which the fullscreen quad is
            // moved left and up. At 1280x720 the downsampled size is 320x180, so the offsets are
            // 0.5/320 = 0.0015625 and 0.5/180, about 0.00278. The same shifted quad serves both
            // the edge and glow passes.
            Vector2 pixelDim = new Vector2(0.5f / (m_BackBufferWidth / DOWNSAMPLE_FACTOR),
                0.5f / (m_BackBufferHeight / DOWNSAMPLE_FACTOR));
            // Vertices go top-left, top-right, bottom-left, bottom-right, so a two-triangle strip
            // covers the screen. Texture coordinates run from (0,0) at top-left to (1,1) at
            // bottom-right, which runs Y the opposite way to clip space.
            m_quadVerts[0].Position.X = -1 - pixelDim.X;
            m_quadVerts[0].Position.Y = 1 + pixelDim.Y;
            m_quadVerts[0].Position.Z = 0.0f;
            m_quadVerts[0].TexCoords.X = 0.0f;
            m_quadVerts[0].TexCoords.Y = 0.0f;
            m_quadVerts[1].Position.X = 1 - pixelDim.X;
            m_quadVerts[1].Position.Y = 1 + pixelDim.Y;
            m_quadVerts[1].Position.Z = 0.0f;
            m_quadVerts[1].TexCoords.X = 1.0f;
            m_quadVerts[1].TexCoords.Y = 0.0f;
            m_quadVerts[2].Position.X = -1 - pixelDim.X;
            m_quadVerts[2].Position.Y = -1 + pixelDim.Y;
            m_quadVerts[2].Position.Z = 0.0f;
            m_quadVerts[2].TexCoords.X = 0.0f;
            m_quadVerts[2].TexCoords.Y = 1.0f;
            m_quadVerts[3].Position.X = 1 - pixelDim.X;
            m_quadVerts[3].Position.Y = -1 + pixelDim.Y;
            m_quadVerts[3].Position.Z = 0.0f;
            m_quadVerts[3].TexCoords.X = 1.0f;
            m_quadVerts[3].TexCoords.Y = 1.0f;
            // Only the fullscreen buffer is filled here; m_quadVB is filled later by each pass
            // that uses it.
            m_fullscreenQuadVB.SetData<VertexPosTex>(m_quadVerts);

            // This is the cull state that RenderSkybox and RenderParticles save before switching
            // to no culling, and restore afterwards.
            m_deviceManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            // MonoGame's SetRenderTarget replaces the viewport with one covering the newly bound
            // target, so the passes in Render draw over the whole target despite this 1x1 setting.
            Viewport viewport = new Viewport();
            viewport.Height = 1;
            viewport.Width = 1;
            viewport.X = 0;
            viewport.Y = 0;
            viewport.MinDepth = 0.0001f;
            viewport.MaxDepth = 100;
            m_deviceManager.GraphicsDevice.Viewport = viewport;
        }

        /// <summary>
        /// XNA 3.1 shared the parameters set on the standard effect with the other effects through
        /// an effect pool. MonoGame has none, so each value is copied to the same-named parameter
        /// of the effect about to draw.
        /// </summary>
        protected void ShareParameters(Effect effect)
        {
            // Walks every parameter of the standard effect and copies its current value to the
            // parameter of the same name in the given effect. Names the target lacks are skipped.
            // Call it after the standard-effect values for a draw are set, and before that
            // effect's Apply or mesh.Draw.
            foreach (EffectParameter from in m_standardEffect.Parameters)
            {
                EffectParameter to = effect.Parameters[from.Name];
                if (to == null)
                {
                    continue;
                }
                // Branch order matters. Arrays are tested before the scalar and vector cases,
                // because a Vector4 array also has a column count of 4. For example, the
                // light-direction array set from a Vector4[] takes the Vector4-array branch,
                // g_NumDirLights set from an int takes the Int32 branch, and g_EyePos set from a
                // Vector4 takes the four-column branch. Texture parameters are read back as
                // Texture2D.
                if (from.ParameterClass == EffectParameterClass.Object)
                {
                    to.SetValue(from.GetValueTexture2D());
                }
                else if (from.ParameterClass == EffectParameterClass.Matrix)
                {
                    to.SetValue(from.GetValueMatrix());
                }
                else if (from.Elements.Count > 0 && from.ColumnCount == 4)
                {
                    to.SetValue(from.GetValueVector4Array());
                }
                else if (from.Elements.Count > 0)
                {
                    to.SetValue(from.GetValueSingleArray());
                }
                else if (from.ParameterType == EffectParameterType.Int32)
                {
                    to.SetValue(from.GetValueInt32());
                }
                else if (from.ColumnCount == 4)
                {
                    to.SetValue(from.GetValueVector4());
                }
                else if (from.ColumnCount == 3)
                {
                    to.SetValue(from.GetValueVector3());
                }
                else
                {
                    to.SetValue(from.GetValueSingle());
                }
            }
        }

        /// <summary>
        /// Render the current scene.
        /// </summary>
        /// <param name="elapsedTime">The time that has passed since the last call to draw.</param>
        public void Render(float elapsedTime)
        {
            #region Clear Lists
            // Clear each of the lists so that they are ready for this frame.
            shadowCasters.Clear();
            // Each frame starts from empty buckets and light lists; only renderList and
            // m_allLights carry over. An object therefore appears only if its renderable returns
            // an entry this frame.
            shadowReceivers.Clear();
            toonEntities.Clear();
            standardEntities.Clear();
			particles.Clear();
            uiRenderElements.Clear();
            lineEntities.Clear();
            textElements.Clear();
            skyboxEntities.Clear();

            m_DirLightDirValues.Clear();
            m_DirLightDiffColorValues.Clear();
            m_DirLightSpecColorValues.Clear();
            m_DirLightSpecPowerValues.Clear();
            m_DirLightAmbColorValues.Clear();
            m_PointLightPosValues.Clear();
            m_PointLightDiffColorValues.Clear();
            m_PointLightSpecColorValues.Clear();
            m_PointLightSpecPowerValues.Clear();
            m_PointLightAmbColorValues.Clear();
            m_PointLightFalloffCoeffValues.Clear();
            m_directionalLights.Clear();
            m_pointLights.Clear();
            #endregion

            // Update the current camera object so that view and projection matrices can be updated
            CurrentCamera.Update();

            // Loop through each renderable object and get the RenderEntry for each one
            // Then sort the RenderEntry objects into thier corresponding list for rendering later
            foreach (IRenderable r in renderList)
            {
                // Each IRenderable is asked for its entry every frame, and a null result skips it
                // for this frame. The entry is filed under every effect name it lists, matched
                // against the names in Defaults; a name matching none is ignored. A renderable
                // added twice is asked twice and drawn twice.
                RenderEntry renderEntry = r.Render();
                if (renderEntry != null)
                {
                    foreach (string entryString in renderEntry.Effects)
                    {
                        if (entryString == Defaults.Instance.ToonEffect)
                        {
                            toonEntities.Add(renderEntry);
                        }
                        else if (entryString == Defaults.Instance.StandardEffect)
                        {
                            standardEntities.Add(renderEntry);
                        }
                        else if (entryString == Defaults.Instance.ShadowCasterEffect)
                        {
                            shadowCasters.Add(renderEntry);
                        }
                        else if (entryString == Defaults.Instance.ShadowReceieverEffect)
                        {
                            shadowReceivers.Add(renderEntry);
                        }
                        else if (entryString == Defaults.Instance.ParticleEffect)
                        {
                            particles.Add(renderEntry);
                        }
                        else if (entryString == Defaults.Instance.UIElementEffect)
                        {
                            uiRenderElements.Add(renderEntry);
                        }
                        else if (entryString == Defaults.Instance.LineEffect)
                        {
                            lineEntities.Add(renderEntry);
                        }
                        else if (entryString == Defaults.Instance.SkyboxEffect)
                        {
                            skyboxEntities.Add(renderEntry);
                        }
                        else if (entryString == Defaults.Instance.TextEffect)
                        {
                            // Text entries are grouped by font handle, and the group is created on
                            // first use.
                            if (!textElements.ContainsKey(renderEntry.Font))
                            {
                                textElements[renderEntry.Font] = new List<RenderEntry>();
                            }
                            textElements[renderEntry.Font].Add(renderEntry);
                        }
                    }
                }
            }

            // Let each effect know the Eye Position...
            m_EyePos.SetValue(new Vector4(CurrentCamera.Position, 1.0f));

            // Sort all of the lights into their corresponding list for later places.
            foreach (Light light in m_allLights)
            {
                // Only enabled directional and point lights are used. Disabled lights, other Light
                // types and null entries are skipped, since an is test fails for null. The lists
                // are then copied in order into parallel arrays, with the counts passed separately
                // as g_NumDirLights and g_NumPointLights.
                if (light is DirectionalLight && light.Enabled)
                {
                    m_directionalLights.Add((DirectionalLight)light);
                }
                else if (light is PointLight && light.Enabled)
                {
                    m_pointLights.Add((PointLight)light);
                }
            }

            for (int i = 0; i < m_directionalLights.Count; i++)
            {
                DirectionalLight light = (DirectionalLight)m_directionalLights[i];
                m_DirLightDirValues.Add(light.LightDirection);
                m_DirLightDiffColorValues.Add(light.DiffuseColor);
                m_DirLightSpecColorValues.Add(light.SpecularColor);
                m_DirLightSpecPowerValues.Add(light.SpecularPower);
                m_DirLightAmbColorValues.Add(light.AmbientColor);
            }
            // These arrays and counts are set on the standard effect only; the other effects
            // receive them through ShareParameters.
            m_DirLightDir.SetValue(m_DirLightDirValues.ToArray());
            m_DirLightDiffColor.SetValue(m_DirLightDiffColorValues.ToArray());
            m_DirLightSpecColor.SetValue(m_DirLightSpecColorValues.ToArray());
            m_DirLightSpecPower.SetValue(m_DirLightSpecPowerValues.ToArray());
            m_DirLightAmbColor.SetValue(m_DirLightAmbColorValues.ToArray());
            m_NumDirLights.SetValue(m_directionalLights.Count);
            
            for (int i = 0; i < m_pointLights.Count; i++)
            {
                PointLight light = m_pointLights[i];
                m_PointLightPosValues.Add(new Vector4(light.Position, 1.0f));
                m_PointLightDiffColorValues.Add(light.DiffuseColor);
                m_PointLightSpecColorValues.Add(light.SpecularColor);
                m_PointLightSpecPowerValues.Add(light.SpecularPower);
                m_PointLightAmbColorValues.Add(light.AmbientColor);
                // Falloff is packed as (constant, linear, quadratic, 1) into one Vector4 per
                // light.
                m_PointLightFalloffCoeffValues.Add(new Vector4(light.ConstFalloff, light.LinearFalloff, light.QuadraticFalloff, 1));
            }
            m_PointLightPos.SetValue(m_PointLightPosValues.ToArray());
            m_PointLightDiffColor.SetValue(m_PointLightDiffColorValues.ToArray());
            m_PointLightSpecColor.SetValue(m_PointLightSpecColorValues.ToArray());
            m_PointLightSpecPower.SetValue(m_PointLightSpecPowerValues.ToArray());
            m_PointLightAmbColor.SetValue(m_PointLightAmbColorValues.ToArray());
            m_PointLightFalloffCoeff.SetValue(m_PointLightFalloffCoeffValues.ToArray());
            m_NumPointLights.SetValue(m_pointLights.Count);
            
            // View-projection without any world transform, passed on through ShareParameters to
            // the effects drawn later, such as the line effect.
            m_ViewProj.SetValue(CurrentCamera.ViewMatrix * CurrentCamera.ProjectionMatrix);

            // Opaque blending for the shadow and normal/depth passes, so what they draw replaces
            // the target contents rather than blending into them.
            m_deviceManager.GraphicsDevice.BlendState = BlendState.Opaque;

            // Render the items that cast shadows to a temporary buffer
            RenderShadowCasters();

            // Render the texture to be used for the toon rendering to a second temporary buffer
            RenderToonNormalTexture();

            // The scene passes that follow blend with non-premultiplied alpha.
            m_deviceManager.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            // The scene goes into m_SceneRT when a later pass samples it: the edge pass at High
            // toon detail, or the glow pass. Otherwise it is drawn straight to the back buffer.
            // For example, Glow off with Medium toon detail draws to the back buffer and runs no
            // post-process.
            if (Options.Glow || Options.ToonDetail == DetailLevel.High)
            {
                m_deviceManager.GraphicsDevice.SetRenderTarget(m_SceneRT);
            }
            else
            {
                m_deviceManager.GraphicsDevice.SetRenderTarget(null);
            }
            // The render target is itself the texture that later passes sample.
            m_ScratchTexture = m_ScratchRenderTarget;
            // The clear follows the target switch because Clear acts on the bound target. The
            // normal/depth image in m_ScratchRenderTarget is left intact for RenderToon and
            // RenderEdge.
            m_deviceManager.GraphicsDevice.Clear(ClearColor);
            // Pass order matters. The skybox writes no depth, so everything after it covers it,
            // and the edge pass needs the full scene target before putting it on screen. At High
            // toon detail, particles land on the back buffer after the edge pass, so they are not
            // part of the scene image that glow downsamples.
            RenderSkybox();
            RenderTerrain();

            RenderStandard();
            RenderToon();

            RenderLines();
            RenderEdge();
            RenderParticles();

            RenderGlow();
            RenderUI();
        }
        public void RenderShadowCasters()
        {
        }

        public void RenderSkybox()
        {
            // Culling is turned off so the box's inside faces draw. The previous cull state is
            // restored at the end, but depth state is reset to Default rather than to what it was.
            RasterizerState originalCull = m_deviceManager.GraphicsDevice.RasterizerState;
            m_deviceManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            // Depth is tested but not written, so the sky never hides geometry drawn later in the
            // frame.
            m_deviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            // Zeroing the view translation keeps the sky centred on the camera, so moving the
            // camera only turns it.
            Matrix resetView = CurrentCamera.ViewMatrix;
            resetView.Translation = Vector3.Zero;

            m_skyboxEffect.CurrentTechnique = m_skyboxTech;

            foreach (RenderEntry r in skyboxEntities)
            {
                for (int i = 0; i < r.Models.Length; i++)
                {
                    // Each model needs a transform at the same index. A missing texture at that
                    // index binds null instead of throwing.
                    m_WorldViewProj.SetValue(r.Transforms[i] * resetView * CurrentCamera.ProjectionMatrix);
                    m_BaseTexture.SetValue(i < r.Textures.Length ? r.Textures[i] : null);
                    foreach (ModelMesh mesh in r.Models[i].Meshes)
                    {
                        // Meshes with "transform" in their name are never drawn, in this pass or
                        // in the toon and standard passes.
                        if (!mesh.Name.Contains("transform"))
                        {
                            for (int j = 0; j < mesh.MeshParts.Count; j++)
                            {
                                // The assignment stays on the ModelMeshPart, so a model drawn by
                                // another pass has its effect switched again there.
                                mesh.MeshParts[j].Effect = m_skyboxEffect;
                            }
                            // Device state changed by the effect is not restored.
                            ShareParameters(m_skyboxEffect);
                            mesh.Draw();
                        }
                    }
                }
            }

            m_deviceManager.GraphicsDevice.RasterizerState = originalCull;
            m_deviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        public void RenderToonNormalTexture()
        {
            // Draws every toon entity's normal/depth image into the scratch target, cleared to
            // white so empty pixels share one background value; RenderToon and RenderEdge sample
            // it later. The scratch target is left bound, and Render rebinds before drawing the
            // scene.
            m_toonEffect.CurrentTechnique = m_toonTechNormalDepth;

            m_deviceManager.GraphicsDevice.SetRenderTarget(m_ScratchRenderTarget);
            m_deviceManager.GraphicsDevice.Clear(Color.White);
            for (int i = 0; i < toonEntities.Count; i++)
            {
                RenderEntry r = toonEntities[i];
                for (int j = 0; j < r.Models.Length; j++)
                {
                    // The normal matrix is the inverse transpose of the world transform with its
                    // translation removed, since translation does not move normals. For example, a
                    // uniform scale of 2 gives 0.5 on the diagonal.
                    Matrix invTrans = r.Transforms[j];
                    invTrans.Translation = Vector3.Zero;
                    // Set World, World * View * Projection matrices
                    m_World.SetValue(r.Transforms[j]);
                    m_WorldInvTrans.SetValue(Matrix.Transpose(Matrix.Invert(invTrans)));
                    m_WorldViewProj.SetValue(r.Transforms[j] * CurrentCamera.ViewMatrix * CurrentCamera.ProjectionMatrix);

                    // Draw the entity
                    foreach (ModelMesh mesh in r.Models[j].Meshes)
                    {
                        if (!mesh.Name.Contains("transform"))
                        {
                            for (int k = 0; k < mesh.MeshParts.Count; k++)
                            {
                                // The effect is assigned only when it differs.
                                if (mesh.MeshParts[k].Effect != m_toonEffect)
                                {
                                    mesh.MeshParts[k].Effect = m_toonEffect;
                                }
                            }
                            ShareParameters(m_toonEffect);
                            mesh.Draw();
                        }
                    }
                }
            }
        }
        public void RenderToon()
        {
            // Medium detail selects the ToonRenderWithEdge technique, because the separate edge
            // post-process runs only at High. High and Low both select ToonRender.
            if (Options.ToonDetail == DetailLevel.Medium)
            {
                m_toonEffect.CurrentTechnique = m_toonTechRenderWithEdge;
            }
            else
            {
                m_toonEffect.CurrentTechnique = m_toonTechRender;
            }
            Texture currentTexture = null;

            // Normal/Depth texture of the scene is required no matter what
            m_NormalDepthTexture.SetValue(m_ScratchTexture);

            // Loop through all of the objects that must be rendered
            for (int i = 0; i < toonEntities.Count; i++)
            {
                // Unlike the standard pass, each toon model must have a texture at the same index,
                // since Textures[j] is read without a bounds check. currentTexture skips rebinding
                // when consecutive models share a texture object.
                RenderEntry r = toonEntities[i];
                for (int j = 0; j < r.Models.Length; j++)
                {
                    Matrix invTrans = r.Transforms[j];
                    invTrans.Translation = Vector3.Zero;
                    m_World.SetValue(r.Transforms[j]);
                    m_WorldInvTrans.SetValue(Matrix.Transpose(Matrix.Invert(invTrans)));
                    m_WorldViewProj.SetValue(r.Transforms[j] * CurrentCamera.ViewMatrix * CurrentCamera.ProjectionMatrix);

                    if (currentTexture != r.Textures[j])
                    {
                        m_BaseTexture.SetValue(r.Textures[j]);
                        currentTexture = r.Textures[j];
                    }
                    m_Alpha.SetValue(r.Alpha);
                    m_RimLightFactor.SetValue(r.RimLightFactor);

                    // Set the toon texel offset
                    m_ToonTexelOffset.SetValue(new Vector2(r.ToonOutlineWeight / m_BackBufferWidth,
                        r.ToonOutlineWeight / m_BackBufferHeight));

                    // Draw the entity
                    foreach (ModelMesh mesh in r.Models[j].Meshes)
                    {
                        if (!mesh.Name.Contains("transform"))
                        {
                            for (int k = 0; k < mesh.MeshParts.Count; k++)
                            {
                                if (mesh.MeshParts[k].Effect != m_toonEffect)
                                {
                                    mesh.MeshParts[k].Effect = m_toonEffect;
                                }
                            }
                            // Runs per mesh after all per-model values are set. It copies the
                            // world matrices, base texture, alpha, rim factor and normal/depth
                            // texture from the standard effect into the toon effect.
                            ShareParameters(m_toonEffect);
                            mesh.Draw();
                        }
                    }
                }
            }
        }
        public void RenderTerrain()
        {
            // Draws the level's terrain grid with the world effect in one indexed draw. The world
            // matrix is the identity, so terrain vertex positions are treated as world positions
            // and the world-view-projection is just view times projection.
            if (m_level != null && m_level.Terrain != null)
            {
                m_World.SetValue(Matrix.Identity);
                m_WorldInvTrans.SetValue(Matrix.Transpose(Matrix.Identity));
                m_WorldViewProj.SetValue(CurrentCamera.ViewMatrix * CurrentCamera.ProjectionMatrix);
                m_worldEffect.CurrentTechnique = m_worldTech;
                m_WorldTexScale.SetValue(new Vector3(15, 15, 15));
                m_WorldTexSize.SetValue(new Vector2(m_level.Terrain.Width,m_level.Terrain.Height));

                // The four wall, floor and ceiling textures are fetched through the resource
                // manager on every draw, by the names the level holds.
                m_WorldFrontWallTexture.SetValue(TentacleUprisingMain.Instance.ResourceManager.GetTexture(m_level.FrontWallTexture));
                m_WorldSideWallTexture.SetValue(TentacleUprisingMain.Instance.ResourceManager.GetTexture(m_level.SideWallTexture));
                m_WorldFloorTexture.SetValue(TentacleUprisingMain.Instance.ResourceManager.GetTexture(m_level.FloorTexture));
                m_WorldCeilingTexture.SetValue(TentacleUprisingMain.Instance.ResourceManager.GetTexture(m_level.CeilingTexture));

                // ShareParameters must come before Apply, since Apply uploads the effect's values;
                // values set afterwards would not reach this draw.
                ShareParameters(m_worldEffect);
                m_worldEffect.CurrentTechnique.Passes[0].Apply();

                // The number of triangles required (2 triangles per cell)
                int numTriangles = 2 * (m_level.Terrain.Width - 1) * (m_level.Terrain.Height - 1);

                // Draw the triangle list for terrain
                m_deviceManager.GraphicsDevice.SetVertexBuffer(m_level.Terrain.VertexBuffer);
                
                m_deviceManager.GraphicsDevice.Indices = m_level.Terrain.IndexBuffer;
                
                // Two triangles per grid cell: a 65x65 vertex grid has 64x64 cells and so 8192
                // triangles, read from 24576 indices starting at the front of the index buffer.
                m_deviceManager.GraphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList, 0, 0, numTriangles * 3, 0, numTriangles);
            }
        }

        /// <summary>
        /// Render objects in the renderList list using m_standardEffect.
        /// </summary>
        public void RenderStandard()
        {
            // Per-vertex lighting is chosen only at Low lighting detail, and per-pixel otherwise.
            // No ShareParameters call is needed because the values are set on m_standardEffect
            // itself, which mesh.Draw applies for each part. A model without a texture at its
            // index draws with a null base texture.
            if (Options.LightingDetail == DetailLevel.Low)
            {
                m_standardEffect.CurrentTechnique = m_standardPerVertexTech;
            }
            else 
            {
                m_standardEffect.CurrentTechnique = m_standardPerPixelTech;
            }
            for (int i = 0; i < standardEntities.Count; i++)
            {
                RenderEntry r = standardEntities[i];
                for (int j = 0; j < r.Models.Length; j++)
                {
                    Matrix invTrans = r.Transforms[j];
                    invTrans.Translation = Vector3.Zero;
                    m_World.SetValue(r.Transforms[j]);
                    m_WorldInvTrans.SetValue(Matrix.Transpose(Matrix.Invert(invTrans)));
                    m_WorldViewProj.SetValue(r.Transforms[j] * CurrentCamera.ViewMatrix * CurrentCamera.ProjectionMatrix);
                    m_BaseTexture.SetValue(j < r.Textures.Length ? r.Textures[j] : null);
                    m_Alpha.SetValue(r.Alpha);
                    m_RimLightFactor.SetValue(r.RimLightFactor);

                    // Draw this model
                    foreach (ModelMesh mesh in r.Models[j].Meshes)
                    {
                        // Set the effect of this mesh (we want parent transforms applied)...
                        if (!mesh.Name.Contains("transform"))
                        {
                            for (int k = 0; k < mesh.MeshParts.Count; k++)
                            {
                                if (mesh.MeshParts[k].Effect != m_standardEffect)
                                {
                                    mesh.MeshParts[k].Effect = m_standardEffect;
                                }
                            }
                            // Draw this mesh
                            mesh.Draw();
                        }
                    }
                }
            }
        }

        public void RenderLines()
        {
            // Draws each line entry as one segment from LineStart to LineEnd, using only the first
            // two slots of m_quadVerts; the other two keep whatever was last written and are not
            // drawn. ShareParameters runs once before the loop because no standard-effect value
            // changes per line.
            m_lineEffect.CurrentTechnique = m_lineTech;
            ShareParameters(m_lineEffect);

            foreach (RenderEntry r in lineEntities)
            {
                m_quadVerts[0].Position = r.LineStart;
                m_quadVerts[0].TexCoords.X = 0.0f;
                m_quadVerts[0].TexCoords.Y = 0.0f;
                m_quadVerts[1].Position = r.LineEnd;
                m_quadVerts[1].TexCoords.X = 1.0f;
                m_quadVerts[1].TexCoords.Y = 0.0f;
                m_quadVB.SetData<VertexPosTex>(m_quadVerts);

                m_deviceManager.GraphicsDevice.SetVertexBuffer(m_quadVB);

                m_lineTech.Passes[0].Apply();
                // A LineList with a primitive count of 1 draws exactly the two vertices just
                // written.
                m_deviceManager.GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, 1);
                // The buffer is unbound after each draw, and the next line rewrites it.
                m_deviceManager.GraphicsDevice.SetVertexBuffer(null);
            }
        }

        public void RenderParticles()
        {
            // At High toon detail the normal/depth variant of the particle technique is used, and
            // the plain one otherwise.
            bool useNormalDepth = Options.ToonDetail == DetailLevel.High;
            List<RenderEntry> temp = new List<RenderEntry>();
            List<RenderEntry> sortedParticles = particles;
            if(useNormalDepth)
            {
                m_particleEffect.CurrentTechnique = m_particleNormalDepthTech;
            }
            else
            {
                m_particleEffect.CurrentTechnique = m_particleTech;
            }
            // Insertion sort by squared distance from the camera, farthest first, so blended
            // particles draw back to front; squared distance keeps the same order without a square
            // root. For distances 4, 9 and 1 the list grows as [4], then [9,4], then [9,4,1]. On a
            // tie the newer particle goes before the older. The distance is stored in all three
            // components of TransformedPosition, overwriting that field on the entry.
            foreach (RenderEntry particle in particles)
            {
                particle.TransformedPosition = new Vector3(
                    Vector3.DistanceSquared(particle.Transforms[0].Translation, CurrentCamera.Position));
                int i;
                for (i = 0; i < temp.Count; i++)
                {
                    if (particle.TransformedPosition.Z >= temp[i].TransformedPosition.Z)
                    {
                        break;
                    }
                }
                temp.Insert(i, particle);
            }
            sortedParticles = temp;

            // Set quad vertex buffer as normal...
            m_quadVerts[0].Position.X = -1;
            m_quadVerts[0].Position.Y = 1;
            m_quadVerts[0].Position.Z = 0.0f;
            m_quadVerts[0].TexCoords.X = 0.0f;
            m_quadVerts[0].TexCoords.Y = 0.0f;
            m_quadVerts[1].Position.X = 1;
            m_quadVerts[1].Position.Y = 1;
            m_quadVerts[1].Position.Z = 0.0f;
            m_quadVerts[1].TexCoords.X = 1.0f;
            m_quadVerts[1].TexCoords.Y = 0.0f;
            m_quadVerts[2].Position.X = -1;
            m_quadVerts[2].Position.Y = -1;
            m_quadVerts[2].Position.Z = 0.0f;
            m_quadVerts[2].TexCoords.X = 0.0f;
            m_quadVerts[2].TexCoords.Y = 1.0f;
            m_quadVerts[3].Position.X = 1;
            m_quadVerts[3].Position.Y = -1;
            m_quadVerts[3].Position.Z = 0.0f;
            m_quadVerts[3].TexCoords.X = 1.0f;
            m_quadVerts[3].TexCoords.Y = 1.0f;
            // The unit quad from -1 to 1 is uploaded again each frame because other passes
            // overwrite the shared array and buffer; QuadOffsets then gives the effect each
            // particle's size.
            m_quadVB.SetData<VertexPosTex>(m_quadVerts);

            m_deviceManager.GraphicsDevice.SetVertexBuffer(m_quadVB);

            Matrix billboardMatrix;

            RasterizerState originalCull = m_deviceManager.GraphicsDevice.RasterizerState;
            // Culling is off so a billboard draws whichever way its winding ends up after
            // rotation, and the original cull state is restored at the end.
            m_deviceManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            m_deviceManager.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            // Loop over all of the particle entities
            Texture currentTex = null;
            foreach (RenderEntry r in sortedParticles)
            {
                // The billboard matrix turns the quad to face the camera at the particle's
                // position, after the entry's own Scale and Rotation matrices. Each particle needs
                // Transforms[0] and Textures[0].
                billboardMatrix = Matrix.CreateBillboard(
                    r.Transforms[0].Translation,
                    CurrentCamera.Position,
                    CurrentCamera.Up,
                    CurrentCamera.Direction
                );
                m_WorldViewProj.SetValue(
                    r.Scale * r.Rotation * billboardMatrix * CurrentCamera.ViewMatrix * CurrentCamera.ProjectionMatrix);
                if (r.Textures[0] != currentTex)
                {
                    m_BaseTexture.SetValue(r.Textures[0]);
                    currentTex = r.Textures[0];
                }
                // Half and full width and height: a 4 by 2 quad gives (2, 1, 4, 2).
                m_QuadOffsets.SetValue(new Vector4(r.QuadWidth / 2, r.QuadHeight / 2, r.QuadWidth, r.QuadHeight));
                m_Brightness.SetValue(r.Brightness);
                m_Alpha.SetValue(r.Alpha);
                // Applying the pass pushes the per-particle values.
                ShareParameters(m_particleEffect);
                m_particleEffect.CurrentTechnique.Passes[0].Apply();

                m_deviceManager.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                
            }
            m_deviceManager.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            m_deviceManager.GraphicsDevice.SetVertexBuffer(null);
            m_deviceManager.GraphicsDevice.RasterizerState = originalCull;
        }

        public void RenderEdge()
        {
            // Do an edge pass to outline important features.
            if (Options.ToonDetail == DetailLevel.High)
            {
                // One back-buffer pixel in texture units, followed by the size itself: at 1280x720
                // that is (0.00078125, about 0.00139, 1280, 720).
                m_TexelOffset.SetValue(new Vector4(
                    1.0f / m_BackBufferWidth, 1.0f / m_BackBufferHeight,
                    m_BackBufferWidth, m_BackBufferHeight));

                // Set render state
                m_deviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

                // Set the render target to be null
                m_deviceManager.GraphicsDevice.SetRenderTarget(null);
                // The back buffer can be cleared because at this detail level the scene drawn so
                // far lives in m_SceneRT. The fullscreen quad then puts it back on screen through
                // the edge technique, which also gets the normal/depth image.
                m_deviceManager.GraphicsDevice.Clear(Color.Black);
                m_deviceManager.GraphicsDevice.SetVertexBuffer(m_fullscreenQuadVB);
                // Send in the original on screen scene, the normal depth texture
                m_SceneTex = m_SceneRT;
                m_SceneTexture.SetValue(m_SceneTex);
                m_NormalDepthTexture.SetValue(m_ScratchTexture);

                // Set the current post process effect to edge
                m_postprocessEffect.CurrentTechnique = m_edgeTech;
                // The normal/depth texture was set on the standard effect just above, and reaches
                // the post-process effect only through this copy, before Apply.
                ShareParameters(m_postprocessEffect);
                m_edgeTech.Passes[0].Apply();
                m_deviceManager.GraphicsDevice.DrawPrimitives(
                    PrimitiveType.TriangleStrip, 0, 2);

                m_deviceManager.GraphicsDevice.SetVertexBuffer(null);

                // Return render state to default settings
                m_deviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }

        public void RenderGlow()
        {
            // Runs only with glow on. Downsamples m_SceneRT into the quarter-size target, puts the
            // scene on the back buffer if the edge pass has not already, then adds the downsampled
            // image on top.
            if (Options.Glow)
            {
                // Begin by downsampling the temp texture to be drawn to the screen
                m_deviceManager.GraphicsDevice.SetRenderTarget(m_DownsampledRT);
                m_deviceManager.GraphicsDevice.Clear(Color.Black);

                // Send in the backbuffer (meaning this should act on the entire scene)
                m_SceneTex = m_SceneRT;
                m_SceneTexture.SetValue(m_SceneTex);
                // Texel offset for the downsampled size: 1280x720 gives 320x180, and (0.003125,
                // about 0.00556, 320, 180).
                m_TexelOffset.SetValue(new Vector4(
                    1.0f / (m_BackBufferWidth / DOWNSAMPLE_FACTOR),
                    1.0f / (m_BackBufferHeight / DOWNSAMPLE_FACTOR),
                    m_BackBufferWidth / DOWNSAMPLE_FACTOR,
                    m_BackBufferHeight / DOWNSAMPLE_FACTOR));
                m_deviceManager.GraphicsDevice.SetVertexBuffer(m_fullscreenQuadVB);

                // Set the current post process effect to downsample
                m_postprocessEffect.CurrentTechnique = m_downsampleTech;
                m_downsampleTech.Passes[0].Apply();
                m_deviceManager.GraphicsDevice.DrawPrimitives(
                    PrimitiveType.TriangleStrip, 0, 2);

                // Now send the blurred texture into the main scene (additive blending on the
                // destination gives the glow effect)
                m_deviceManager.GraphicsDevice.SetRenderTarget(null);
                // At High the edge pass has drawn the scene on the back buffer; otherwise it is
                // only in m_SceneRT, and is copied there first.
                if (Options.ToonDetail != DetailLevel.High)
                {
                    // The opaque copy replaces the back-buffer contents with the scene before glow
                    // is added on top.
                    m_spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                    m_spriteBatch.Draw(m_SceneRT, Vector2.Zero, Color.White);
                    m_spriteBatch.End();
                }
                // Additive blending adds the downsampled image onto the scene, so bright areas
                // brighten further and a black glow pixel leaves the scene unchanged.
                m_deviceManager.GraphicsDevice.BlendState = BlendState.Additive;

                m_DownsampledTex = m_DownsampledRT;
                m_DownsampleTexture.SetValue(m_DownsampledTex);

                // Set the current post process effect to glow
                m_postprocessEffect.CurrentTechnique = m_glowTech;
                m_glowTech.Passes[0].Apply();
                m_deviceManager.GraphicsDevice.SetVertexBuffer(m_fullscreenQuadVB);
                m_deviceManager.GraphicsDevice.DrawPrimitives(
                    PrimitiveType.TriangleStrip, 0, 2);

                // Return graphics device to the state it should be after a scene has been rendered
                // RenderUI draws with the SourceAlpha/InverseSourceAlpha blend restored here.
                m_deviceManager.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            }
        }

        public void RenderUI()
        {
            // Draws textured UI quads, then text, with depth testing off so both sit over the
            // scene whatever its depth. Quad entries with null Textures or a null first texture
            // are skipped.
            m_uiEffect.CurrentTechnique = m_uiTech;
            m_deviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            foreach (RenderEntry r in uiRenderElements)
            {
                if (r.Textures != null && r.Textures[0] != null)
                {
                    m_UITexture.SetValue(r.Textures[0]);
                    m_Alpha.SetValue(r.Alpha);
                    m_Brightness.SetValue(r.Brightness);

                    // QuadPosX and QuadPosY are screen fractions from the top-left, while
                    // QuadWidth and QuadHeight are divided by the back-buffer size, so they are in
                    // pixels. Center alignment moves the quad left or up by half its fractional
                    // size, and Right or Bottom by all of it, so the given position becomes the
                    // quad's centre or far edge.
                    float posAdjustX = r.QuadPosX;
                    if (r.AlignX == Align.Center)
                    {
                        posAdjustX -= r.QuadWidth / m_BackBufferWidth / 2;
                    }
                    else if (r.AlignX == Align.Right)
                    {
                        posAdjustX -= r.QuadWidth / m_BackBufferWidth;
                    }
                    float posAdjustY = r.QuadPosY;
                    if (r.AlignY == Align.Center)
                    {
                        posAdjustY -= r.QuadHeight / m_BackBufferHeight / 2;
                    }
                    else if (r.AlignY == Align.Bottom)
                    {
                        posAdjustY -= r.QuadHeight / m_BackBufferHeight;
                    }

                    // Fractions map to clip space as 2x-1 and -2y+1, flipping Y because clip space
                    // points up. posAdjustX 0.4 gives -0.2, and posAdjustY 0.25 gives 0.5.
                    m_quadVerts[0].Position.X = 2 * posAdjustX - 1;
                    m_quadVerts[0].Position.Y = -2 * posAdjustY + 1;
                    m_quadVerts[0].Position.Z = 0.0f;
                    m_quadVerts[0].TexCoords.X = 0.0f;
                    m_quadVerts[0].TexCoords.Y = 0.0f;
                    m_quadVerts[1].Position.X = 2 * (posAdjustX + r.QuadWidth / m_BackBufferWidth) - 1;
                    m_quadVerts[1].Position.Y = -2 * posAdjustY + 1;
                    m_quadVerts[1].Position.Z = 0.0f;
                    m_quadVerts[1].TexCoords.X = 1.0f;
                    m_quadVerts[1].TexCoords.Y = 0.0f;
                    m_quadVerts[2].Position.X = 2 * posAdjustX - 1;
                    m_quadVerts[2].Position.Y = -2 * (posAdjustY + r.QuadHeight / m_BackBufferHeight) + 1;
                    m_quadVerts[2].Position.Z = 0.0f;
                    m_quadVerts[2].TexCoords.X = 0.0f;
                    m_quadVerts[2].TexCoords.Y = 1.0f;
                    m_quadVerts[3].Position.X = 2 * (posAdjustX + r.QuadWidth / m_BackBufferWidth) - 1;
                    m_quadVerts[3].Position.Y = -2 * (posAdjustY + r.QuadHeight / m_BackBufferHeight) + 1;
                    m_quadVerts[3].Position.Z = 0.0f;
                    m_quadVerts[3].TexCoords.X = 1.0f;
                    m_quadVerts[3].TexCoords.Y = 1.0f;
                    m_quadVB.SetData<VertexPosTex>(m_quadVerts);

                    m_deviceManager.GraphicsDevice.SetVertexBuffer(m_quadVB);

                    // Alpha and brightness were set on the standard effect above, and reach the UI
                    // effect only through this copy before Apply.
                    ShareParameters(m_uiEffect);
                    m_uiTech.Passes[0].Apply();
                    m_deviceManager.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                    // Unbound before the next element's SetData on m_quadVB.
                    m_deviceManager.GraphicsDevice.SetVertexBuffer(null);
                }
            }

            // Each font gets one SpriteBatch run, sorted BackToFront with alpha blending. A font
            // the resource manager cannot supply is skipped along with all its text.
            foreach (Handle font in textElements.Keys)
            {
                SpriteFont spriteFont = TentacleUprisingMain.Instance.ResourceManager.GetFont(font);
                if (spriteFont != null)
                {
                    m_spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                    foreach (RenderEntry r in textElements[font])
                    {
                        // TextPosition is a screen fraction, scaled by the presentation
                        // back-buffer size and then shifted by the measured string for alignment,
                        // the same way as the quads. At 1280x720, a position of (0.5, 0.5) centred
                        // on a 200 by 40 string lands at (540, 340).
                        Vector2 strSize = spriteFont.MeasureString(r.UIElementCaption);
                        Vector2 screenSize = new Vector2(
                            m_deviceManager.GraphicsDevice.PresentationParameters.BackBufferWidth,
                            m_deviceManager.GraphicsDevice.PresentationParameters.BackBufferHeight);
                        Vector2 correctPos = r.TextPosition * screenSize;
                        if (r.AlignX == Align.Center)
                        {
                            correctPos.X -= strSize.X / 2;
                        }
                        else if (r.AlignX == Align.Right)
                        {
                            correctPos.X -= strSize.X;
                        }
                        if (r.AlignY == Align.Center)
                        {
                            correctPos.Y -= strSize.Y / 2;
                        }
                        else if (r.AlignY == Align.Bottom)
                        {
                            correctPos.Y -= strSize.Y;
                        }
                        // Brightness is added to the red, green and blue of TextColor, with zero
                        // added to alpha. A colour of (0.5, 0.5, 0.5, 1) with brightness (0.2,
                        // 0.2, 0.2) gives (0.7, 0.7, 0.7, 1).
                        m_spriteBatch.DrawString(spriteFont, r.UIElementCaption, correctPos, 
                            new Color(r.TextColor + new Vector4(r.Brightness, 0)));
                    }
                    m_spriteBatch.End();
                }
            }
            // Depth testing goes back to Default for the next frame's passes.
            m_deviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Adds the renderable object to the list of objects to be drawn.
        /// </summary>
        /// <param name="renderable">The IRenderable object to be drawn.</param>
        public void AddRenderable(IRenderable renderable)
        {
            // Null is rejected with ArgumentException. Duplicates are not checked, so adding the
            // same object twice makes Render ask it for an entry twice and draw it twice. The
            // change takes effect on the next Render.
            if (renderable == null)
            {
                throw new System.ArgumentException("Cannot pass null renderable to Add.");
            }
            renderList.Add(renderable);
        }

        /// <summary>
        /// Removes the renderable object from the list of objects to be drawn.
        /// </summary>
        /// <param name="renderable">The IRenderable object to remove.</param>
        public void RemoveRenderable(IRenderable renderable)
        {
            // Removes only the first occurrence; removing an object that was never added does
            // nothing.
            renderList.Remove(renderable);
        }

        /// <summary>
        /// Adds a light to the renderer.
        /// </summary>
        /// <param name="light">The light ot add.</param>
        public void AddLight(Light light)
        {
            // No null or duplicate check. A null light stays in the list, but Render's type tests
            // skip it.
            m_allLights.Add(light);
        }

        /// <summary>
        /// Removes a light from the renderer.
        /// </summary>
        /// <param name="light">The light to remove.</param>
        public void RemoveLight(Light light)
        {
            if (light != null)
            {
                m_allLights.Remove(light);
            }
        }

        /// <summary>
        /// Removes a light based on its name.
        /// </summary>
        /// <param name="name">The name of the light to remove.</param>
        public void RemoveLight(string name)
        {
            // Removes the first light whose Name equals the given string, skipping null entries;
            // any later lights with the same name stay.
            Light tmp = null;
            foreach (Light light in m_allLights)
            {
                if (light != null && light.Name == name)
                {
                    tmp = light;
                    break;
                }
            }
            if (tmp != null)
            {
                m_allLights.Remove(tmp);
            }
        }
        /// <summary>
        /// Clear and all the the renderer. Should be used when switching to new level.
        /// </summary>
        public void ClearAll()
        {
            // Empties the renderables and lights that persist between frames. Cameras, level,
            // options and loaded resources are kept.
            renderList.Clear();
            m_allLights.Clear();
        }
        #endregion
    }
}

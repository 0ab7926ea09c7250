using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace TentacleUprising.Tests
{
    /// <summary>
    /// Renderer.Render draws real renderables through each effect's passes; the back buffer is
    /// read back and the colours the GLSL techniques must give are checked. The placeholder
    /// textures are single colours and the light is ambient white only, so a lit surface shows
    /// its texture's colour. Runs on the shared game instance (GameThread), under Xvfb.
    /// </summary>
    public class RendererTests
    {
        private static readonly Color Floor = new Color(34, 139, 34);
        private static readonly Color Ceiling = new Color(135, 206, 235);
        private static readonly Color Building = new Color(224, 224, 224);
        private static readonly Color Fighter = new Color(255, 140, 0);
        private static readonly Color EnemyBullet = new Color(255, 48, 48);
        private static readonly Color Red = new Color(255, 0, 0);

        /// <summary>
        /// A scene in front of a camera over level_main's terrain: a skybox, a standard block
        /// (Building), a toon block, an enemy bullet (particle), a white line and a UI label.
        /// </summary>
        private class Scene
        {
            public TentacleUprisingMain Game;
            public Camera Camera = new Camera();
            public DirectionalLight Light = new DirectionalLight();
            public RenderableEntity Toon;
            public Entity Bullet;
            public RenderEntry Line;
            public Label Label;

            public Scene(TentacleUprisingMain game)
            {
                Game = game;
                game.ResetSubsystems();
                Renderer renderer = game.Renderer;
                ResourceManager resources = game.ResourceManager;
                Model block = resources.GetModel("Models/block");

                renderer.CurrentLevel = resources.GetLevel("Content/Levels/level_main.xml");
                Camera.Aspect = renderer.MainCamera.Aspect;
                Camera.FarPlane = 1000.0f;
                Camera.Position = new Vector3(64, 40, 150);
                Camera.LookAt(new Vector3(64, 30, 110));
                renderer.CurrentCamera = Camera;

                Light.LightDirection = new Vector4(0, 1, 0, 1);
                Light.AmbientColor = Vector4.One;
                Light.DiffuseColor = Vector4.Zero;
                Light.SpecularColor = Vector4.Zero;
                renderer.AddLight(Light);

                RenderableEntity sky = new RenderableEntity(new[] { block },
                    new Texture[] { resources.GetTexture("Textures/ceiling") }, new[] { "skybox" });
                sky.Scale = Matrix.CreateScale(50);
                renderer.AddRenderable(sky);

                game.Executor.CreateEntity("Building").Position = new Vector3(58, 37, 130);
                Toon = new RenderableEntity(new[] { block },
                    new Texture[] { resources.GetTexture("Textures/fighter") }, new[] { "toon" });
                Toon.Position = new Vector3(70, 37, 130);
                renderer.AddRenderable(Toon);

                Bullet = game.Executor.CreateEntity("EnemyBullet");
                Bullet.Position = new Vector3(64, 37, 130);

                RenderableEntity line = new RenderableEntity(new Model[0], null, new[] { "line" });
                Line = line.Render();
                Line.LineStart = new Vector3(50, 40, 130);
                Line.LineEnd = new Vector3(78, 40, 130);
                renderer.AddRenderable(line);

                Label = new Label();
                Label.TextureName = "Textures/red";
                Label.Position = new Vector2(0.05f, 0.05f);
                Label.Size = new Vector2(64, 64);
                Label.AlignX = Align.Left;
                Label.AlignY = Align.Top;
                renderer.AddRenderable(Label);
            }

            /// <summary>
            /// Draws a frame through Renderer.Render and reads back the back buffer. A first frame
            /// is drawn before: MonoGame binds a new index buffer (the terrain's) without telling
            /// the device, so the next model drawn with the device's last index buffer draws with
            /// the terrain's indices for that one frame.
            /// </summary>
            public Color[] Render()
            {
                Game.Renderer.Render(0.0f);
                Game.Renderer.Render(0.0f);
                PresentationParameters pp = Game.GraphicsDevice.PresentationParameters;
                Color[] pixels = new Color[pp.BackBufferWidth * pp.BackBufferHeight];
                Game.GraphicsDevice.GetBackBufferData(pixels);
                return pixels;
            }

            /// <summary>
            /// The back buffer pixel a world point projects to.
            /// </summary>
            public Point Pixel(Vector3 world)
            {
                PresentationParameters pp = Game.GraphicsDevice.PresentationParameters;
                Vector3 p = new Viewport(0, 0, pp.BackBufferWidth, pp.BackBufferHeight).Project(world, Camera.ProjectionMatrix, Camera.ViewMatrix, Matrix.Identity);
                return new Point((int)p.X, (int)p.Y);
            }

            public Color At(Color[] pixels, Point p)
            {
                return pixels[p.Y * Game.GraphicsDevice.PresentationParameters.BackBufferWidth + p.X];
            }

            /// <summary>
            /// The pixel the terrain shows below the line of sight, at world (64, y, 60).
            /// </summary>
            public Point TerrainPixel()
            {
                return Pixel(new Vector3(64, Game.Renderer.CurrentLevel.Terrain.Heights[64, 60], 60));
            }
        }

        private static void AssertColor(Color expected, Color actual, int tolerance = 3)
        {
            Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance
                && Math.Abs(expected.B - actual.B) <= tolerance, "expected " + expected + ", got " + actual);
        }

        private static void Restore(TentacleUprisingMain game, RendererOptions options)
        {
            game.Renderer.Options = options;
            game.ResetSubsystems();
            game.GameState.NewEntities.Clear();
            game.Renderer.CurrentCamera = game.Renderer.MainCamera;
            game.Renderer.CurrentLevel = null;
        }

        [Fact]
        public void EveryEffectDrawsItsTechniqueColour()
        {
            GameThread.Run(game =>
            {
                RendererOptions options = game.Renderer.Options;
                try
                {
                    Scene scene = new Scene(game);
                    game.Renderer.Options.ToonDetail = DetailLevel.Low;
                    game.Renderer.Options.Glow = false;
                    Color[] pixels = scene.Render();

                    // Skybox above the horizon, the world effect's floor texture on the terrain.
                    AssertColor(Ceiling, scene.At(pixels, new Point(640, 20)));
                    AssertColor(Floor, scene.At(pixels, scene.TerrainPixel()));
                    // Standard, toon and particle at their centres; the UI label in its corner.
                    AssertColor(Building, scene.At(pixels, scene.Pixel(new Vector3(58, 37, 131))));
                    AssertColor(Fighter, scene.At(pixels, scene.Pixel(new Vector3(70, 37, 131))));
                    AssertColor(EnemyBullet, scene.At(pixels, scene.Pixel(scene.Bullet.Position)));
                    AssertColor(Red, scene.At(pixels, new Point(64 + 16, 51 + 16)));
                    // The line is one pixel wide: white on the row it projects to, or one beside.
                    Point mid = scene.Pixel(new Vector3(64, 40, 130));
                    Assert.Contains(Color.White, Enumerable.Range(-1, 3).Select(d => scene.At(pixels, new Point(mid.X, mid.Y + d))));
                }
                finally
                {
                    Restore(game, options);
                }
            });
        }

        [Fact]
        public void PostProcessOutlinesAtHighAndGlowBrightens()
        {
            GameThread.Run(game =>
            {
                RendererOptions options = game.Renderer.Options;
                try
                {
                    Scene scene = new Scene(game);
                    game.Renderer.Options.Glow = false;
                    game.Renderer.Options.ToonDetail = DetailLevel.High;
                    Color[] pixels = scene.Render();

                    // Edge: the scene comes through m_SceneRT, black where the toon block's
                    // normal/depth image changes (its left side), unchanged inside it.
                    AssertColor(Fighter, scene.At(pixels, scene.Pixel(new Vector3(70, 37, 131))));
                    Point left = scene.Pixel(new Vector3(69, 37, 131));
                    Assert.Contains(Color.Black, Enumerable.Range(-3, 7).Select(d => scene.At(pixels, new Point(left.X + d, left.Y))));
                    AssertColor(Building, scene.At(pixels, scene.Pixel(new Vector3(58, 37, 131))));

                    // Downsample and Glow add the blurred scene squared: the grey building saturates.
                    game.Renderer.Options.Glow = true;
                    game.Renderer.Options.ToonDetail = DetailLevel.Low;
                    pixels = scene.Render();
                    AssertColor(Color.White, scene.At(pixels, scene.Pixel(new Vector3(58, 37, 131))));
                    AssertColor(Red, scene.At(pixels, new Point(64 + 16, 51 + 16)));

                    // At High the glow adds to the edge pass's output: the outline stays darker
                    // than the block, and the particle drawn after it stays red.
                    game.Renderer.Options.ToonDetail = DetailLevel.High;
                    pixels = scene.Render();
                    Assert.Contains(Enumerable.Range(-3, 7).Select(d => scene.At(pixels, new Point(left.X + d, left.Y))), c => c.G < 128);
                    Assert.Equal(255, scene.At(pixels, scene.Pixel(scene.Bullet.Position)).R);
                }
                finally
                {
                    Restore(game, options);
                }
            });
        }

        [Fact]
        public void ValuesSetOnTheStandardEffectReachTheOtherEffects()
        {
            GameThread.Run(game =>
            {
                RendererOptions options = game.Renderer.Options;
                try
                {
                    Scene scene = new Scene(game);
                    game.Renderer.Options.ToonDetail = DetailLevel.Low;
                    game.Renderer.Options.Glow = false;

                    // The lights, the alpha and the brightness are set on the standard effect only.
                    scene.Light.AmbientColor = new Vector4(0.5f, 0.5f, 0.5f, 1);
                    RenderEntry bullet = ((IRenderable)scene.Bullet).Render();
                    bullet.Brightness = new Vector3(0, 0.5f, 0);
                    scene.Label.Alpha = 0.5f;
                    Color[] pixels = scene.Render();

                    AssertColor(new Color(Fighter.ToVector3() * 0.5f), scene.At(pixels, scene.Pixel(new Vector3(70, 37, 131))));
                    AssertColor(new Color(Floor.ToVector3() * 0.5f), scene.At(pixels, scene.TerrainPixel()));
                    // The bullet, its green raised by the brightness.
                    AssertColor(new Color(255, 48 + 128, 48), scene.At(pixels, scene.Pixel(scene.Bullet.Position)));
                    // The label half over the sky.
                    AssertColor(new Color((Red.ToVector3() + Ceiling.ToVector3()) * 0.5f), scene.At(pixels, new Point(64 + 16, 51 + 16)));

                    // The camera's view and projection reach the line through g_ViewProj.
                    scene.Camera.Position += new Vector3(0, 2, 0);
                    pixels = scene.Render();
                    Point mid = scene.Pixel(new Vector3(64, 40, 130));
                    Assert.Contains(Color.White, Enumerable.Range(-1, 3).Select(d => scene.At(pixels, new Point(mid.X, mid.Y + d))));
                }
                finally
                {
                    Restore(game, options);
                }
            });
        }
    }
}

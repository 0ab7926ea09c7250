/*
 * Loads game content on demand and caches it per Handle, with one dictionary per resource kind.
 * Each string overload checks the name and turns it into a Handle with Handle.GetHandle before
 * calling the Handle overload, which returns the cached item or loads it and stores it. Textures,
 * models, effects and fonts come through the ContentManager; levels and UI collections are read
 * from XML files, with levels building terrain from a height map and UI collections building
 * UIElement trees that are registered with the UIManager and the Renderer. FreeResources empties
 * every cache so later requests load again.
 */
namespace TentacleUprising
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    public class ResourceManager
    {
        /// <summary>
        /// Its RootDirectory is set once in the constructor, and every Load call below resolves
        /// names under it.
        /// </summary>
        protected ContentManager m_contentManager;
        /// <summary>
        /// Each cache maps a Handle to the loaded object; entries stay until FreeResources clears
        /// them.
        /// </summary>
        protected Dictionary<Handle, Texture> m_textures = new Dictionary<Handle, Texture>();
        protected Dictionary<Handle, Model> m_models = new Dictionary<Handle, Model>();
        protected Dictionary<Handle, Effect> m_effects = new Dictionary<Handle, Effect>();
        protected Dictionary<Handle, SpriteFont> m_fonts = new Dictionary<Handle, SpriteFont>();
        protected Dictionary<Handle, Level> m_levels = new Dictionary<Handle, Level>();
        protected Dictionary<Handle, UICollection> m_uiCollections = new Dictionary<Handle, UICollection>();

        public ResourceManager(ContentManager content)
        {
            if (content == null)
            {
                throw new ArgumentException("ContentManager cannot be null.");
            }

            this.m_contentManager = content;
            // Relative asset names passed to Load are looked up under this folder.
            this.m_contentManager.RootDirectory = "Content";
        }

        public Texture GetTexture(string textureName)
        {
            if (textureName == null)
            {
                throw new ArgumentException("Texture name cannot be null.");
            }

            return this.GetTexture(Handle.GetHandle(textureName));
        }

        /// <summary>
        /// A missing key raises KeyNotFoundException, which serves as the cache-miss signal: the
        /// texture is loaded by handle.Name and stored, so the next call with the same handle
        /// returns the cached object.
        /// </summary>
        public Texture GetTexture(Handle handle)
        {
            Texture t = null;

            try
            {
                t = this.m_textures[handle];
            }
            catch (KeyNotFoundException)
            {
                t = this.m_contentManager.Load<Texture>(handle.Name);
                this.m_textures[handle] = t;
            }

            return t;
        }

        public Model GetModel(string modelName)
        {
            if (modelName == null)
            {
                throw new ArgumentException("Model name cannot be null.");
            }

            return this.GetModel(Handle.GetHandle(modelName));
        }

        /// <summary>
        /// Same lookup-or-load pattern as GetTexture, for models.
        /// </summary>
        public Model GetModel(Handle handle)
        {
            Model m = null;

            try
            {
                m = this.m_models[handle];
            }
            catch (KeyNotFoundException)
            {
                m = this.m_contentManager.Load<Model>(handle.Name);
                this.m_models[handle] = m;
            }

            return m;
        }

        public Effect GetEffect(string effectName)
        {
            if (effectName == null)
            {
                throw new ArgumentException("Effect name cannot be null.");
            }

            return this.GetEffect(Handle.GetHandle(effectName));
        }

        /// <summary>
        /// Same lookup-or-load pattern as GetTexture, for effects.
        /// </summary>
        public Effect GetEffect(Handle handle)
        {
            Effect e = null;

            try
            {
                e = this.m_effects[handle];
            }
            catch (KeyNotFoundException)
            {
                e = this.m_contentManager.Load<Effect>(handle.Name);
                this.m_effects[handle] = e;
            }

            return e;
        }

        public SpriteFont GetFont(string fontName)
        {
            if (fontName == null)
            {
                throw new ArgumentException("Font name cannot be null.");
            }

            return this.GetFont(Handle.GetHandle(fontName));
        }

        /// <summary>
        /// Same lookup-or-load pattern as GetTexture, for fonts.
        /// </summary>
        public SpriteFont GetFont(Handle handle)
        {
            SpriteFont sf = null;

            try
            {
                sf = this.m_fonts[handle];
            }
            catch (KeyNotFoundException)
            {
                sf = this.m_contentManager.Load<SpriteFont>(handle.Name);
                this.m_fonts[handle] = sf;
            }

            return sf;
        }

        /// <summary>
        /// Unlike the content types, the name is a file path checked with File.Exists, so a null or
        /// missing path throws before any handle is made.
        /// </summary>
        public Level GetLevel(string levelName)
        {
            if (levelName == null || !File.Exists(levelName))
            {
                throw new ArgumentException("Level file does not exist.");
            }

            return this.GetLevel(Handle.GetHandle(levelName));
        }

        public Level GetLevel(Handle handle)
        {
            Level level = null;

            try
            {
                level = this.m_levels[handle];
            }
            catch (KeyNotFoundException)
            {
                // On a cache miss the level is deserialized from the XML file at handle.Name.
                XmlSerializer deserializer = new XmlSerializer(typeof(Level));
                using (TextReader reader = new StreamReader(handle.Name))
                    level = (Level)deserializer.Deserialize(reader);

                // An empty TerrainFile means the level has no terrain; otherwise the height map is
                // loaded and turned into geometry.
                if (level.TerrainFile != "")
                    this.LoadTerrain(level);

                if (level.TileFile != "")
                    this.LoadTiles(level);

                // The level is cached only after terrain and tiles are loaded, so an exception
                // while loading leaves no entry behind.
                this.m_levels[handle] = level;
            }

            // This runs on every call, cached or not, so each call hands the level's entities to
            // the Executor again.
            foreach (LevelEntity entity in level.LevelEntities)
            {
                TentacleUprisingMain.Instance.Executor.AddLevelEntity(entity);
            }
            
            return level;
        }

        protected void LoadTerrain(Level level)
        {
            // The height map comes through the content pipeline, and only the red channel of each
            // pixel is used.
            Texture2D map = this.m_contentManager.Load<Texture2D>(level.TerrainFile);
            int width = map.Width;
            int height = map.Height;
            int size = width * height;

            Color[] colorData = new Color[size];
            map.GetData<Color>(colorData);
            float[,] scaleData = new float[width, height];
            for (int i = 0; i < colorData.Length; i++)
            {
                // Pixels arrive in row-major order, so index i maps to column i % width and row i
                // / width; for width 4, i = 6 gives x = 2, y = 1.
                int x = i % width;
                int y = i / width;
                // Red 0 to 255 is scaled to 0 to DepthScale; R = 128 with DepthScale 10 gives
                // about 5.02.
                scaleData[x, y] = (colorData[i].R / 255.0f) * level.DepthScale;
            }

            // The terrain is built from the height grid and its geometry created at once, before
            // the level is cached.
            level.Terrain = new Terrain(width, height, scaleData);
            level.Terrain.CreateGeometry();
        }

        protected void LoadTiles(Level level)
        {
            // no-op
        }

        public UICollection GetUICollection(string uiName)
        {
            // As with levels, the UI name is a file path that must exist.
            if (uiName == null || !File.Exists(uiName))
            {
                throw new ArgumentException("UI file does not exist.");
            }

            return this.GetUICollection(Handle.GetHandle(uiName));
        }

        public UICollection GetUICollection(Handle handle)
        {
            UICollection collection = null;

            try
            {
                collection = this.m_uiCollections[handle];
            }
            catch (KeyNotFoundException)
            {
                // On a cache miss the collection is deserialized from the XML file at handle.Name.
                XmlSerializer deserializer = new XmlSerializer(typeof(UICollection));
                using (TextReader reader = new StreamReader(handle.Name))
                    collection = (UICollection)deserializer.Deserialize(reader);

                // Each set's element descriptions become UIElements; descriptions that yield null,
                // from a null entry or an unknown type, are skipped.
                foreach (UISet set in collection.UISets)
                {
                    foreach (UIElementDesc elementDesc in set.UIElementDescs)
                    {
                        UIElement element = this.LoadUIElement(elementDesc);
                        if (element != null)
                        {
                            set.UIElements.Add(element);
                        }
                    }

                    // Every set starts hidden.
                    set.Visible = false;
                    // Sets are indexed by the handle of their name; a later set with the same name
                    // replaces the earlier one in UISetMap, though both stay in UISets.
                    Handle h = Handle.GetHandle(set.Name);
                    
                    // Add in the map
                    collection.UISetMap[h] = set;
                }

                this.m_uiCollections[handle] = collection;
            }

            return collection;
        }

        /// <summary>
        /// Builds one UIElement and its subtree from a description; returns null for a null
        /// description or an unrecognized Type string, and in that case its children are not built
        /// either.
        /// </summary>
        public UIElement LoadUIElement(UIElementDesc desc)
        {
            if (desc == null)
            {
                return null;
            }

            UIElement element = null;

            // create element
            if (desc.Type == "Label")
            {
                element = new Label();
            }
            else if (desc.Type == "Button")
            {
                element = new Button();
            }
            else if (desc.Type == "Menu")
            {
                element = new Menu();
            }
            else if (desc.Type == "ChangerButton")
            {
                element = new ChangerButton();
            }
            else
            {
                // unknown type
                return null;
            }

            element.Name = desc.Name;
            element.Position = new Vector2(desc.PositionX, desc.PositionY);
            // The starting position is kept separately from Position.
            element.OriginalPosition = element.Position;
            element.Size = new Vector2(desc.SizeX, desc.SizeY);
            element.TextureName = desc.Texture;
            element.Caption = desc.Caption;
            element.Effect = desc.Effect;
            element.ScrollSound = desc.ScrollSound;
            element.ConfirmSound = desc.ConfirmSound;
            // Any non-zero RelativePosition value means true.
            element.RelativePosition = (desc.RelativePosition == 0) ? false : true;
            element.TextPosition = new Vector2(desc.TextPositionX, desc.TextPositionY);
            element.TextColor = new Vector4(desc.TextColorR, desc.TextColorG, desc.TextColorB, desc.TextColorA);
            // A missing font name leaves Font null rather than making a handle.
            element.Font = (desc.Font == null) ? null : Handle.GetHandle(desc.Font);

            // alignment
            Align[] align = new Align[2] { Align.Center, Align.Center };
            // Index 0 holds AlignX and index 1 AlignY; each starts as Center and keeps it for null
            // or unrecognized strings, so AlignX "Left" with AlignY null gives Left and Center.
            // Any of the five names is accepted on either axis.
            string[] strAlign = new string[2] { desc.AlignX, desc.AlignY };

            for (int i = 0; i < 2; i++)
            {
                if (strAlign[i] == "Top")
                {
                    align[i] = Align.Top;
                }
                else if (strAlign[i] == "Bottom")
                {
                    align[i] = Align.Bottom;
                }
                else if (strAlign[i] == "Center")
                {
                    align[i] = Align.Center;
                }
                else if (strAlign[i] == "Left")
                {
                    align[i] = Align.Left;
                }
                else if (strAlign[i] == "Right")
                {
                    align[i] = Align.Right;
                }
            }

            element.AlignX = align[0];
            element.AlignY = align[1];

            // events
            if (desc.OnClick != null && TentacleUprisingMain.Instance.UIManager.Functions.ContainsKey(Handle.GetHandle(desc.OnClick)))
            {
                // Handlers are attached only when the named function is registered in
                // UIManager.Functions; an unknown name is silently ignored, and the same rule
                // holds for right-click and hover.
                element.Click += new UIElement.ClickEventHandler(TentacleUprisingMain.Instance.UIManager.Functions[Handle.GetHandle(desc.OnClick)].Invoke);
            }

            if (desc.OnRightClick != null && TentacleUprisingMain.Instance.UIManager.Functions.ContainsKey(Handle.GetHandle(desc.OnRightClick)))
            {
                element.RightClick += new UIElement.RightClickEventHandler(TentacleUprisingMain.Instance.UIManager.Functions[Handle.GetHandle(desc.OnRightClick)].Invoke);
            }

            if (desc.OnHover != null && TentacleUprisingMain.Instance.UIManager.Functions.ContainsKey(Handle.GetHandle(desc.OnHover)))
            {
                element.Hover += new UIElement.HoverEventHandler(TentacleUprisingMain.Instance.UIManager.Functions[Handle.GetHandle(desc.OnHover)].Invoke);
            }

            // load children
            foreach (UIElementDesc childDesc in desc.Children)
            {
                // Recursion builds the subtree depth-first; a child that comes back null is
                // dropped while its siblings still load.
                UIElement childElement = LoadUIElement(childDesc);
                if (childElement != null)
                {
                    element.AddChild(childElement);
                }
            }

            // Every built element, children included, is registered with both the UIManager and
            // the Renderer, and because children are built first each child is registered before
            // its parent.
            TentacleUprisingMain.Instance.UIManager.AddUIElement(element);
            TentacleUprisingMain.Instance.Renderer.AddRenderable(element);

            return element;
        }

        /// <summary>
        /// Only the caches are emptied; the ContentManager is not asked to unload, and the next Get
        /// call goes back to the ContentManager or the XML file.
        /// </summary>
        public void FreeResources()
        {
            this.m_textures.Clear();
            this.m_models.Clear();
            this.m_effects.Clear();
            this.m_fonts.Clear();
            this.m_levels.Clear();
            this.m_uiCollections.Clear();
        }
    }
}

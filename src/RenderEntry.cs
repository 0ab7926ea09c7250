/*
 * Holds what a renderer needs to draw one object: the model, texture and effect arrays fixed at
 * construction, plus per-draw settings for toon outline, rim light, brightness, alpha, a captioned
 * UI quad with text placement, and a line segment. RenderableEntity owns one instance and
 * refreshes its Transforms, Scale, Rotation and Orientation on each Render call. The other
 * settings keep their defaults until a caller sets them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    /// <summary>
    /// Represents a single object that can be rendered.
    /// </summary>
    public class RenderEntry
    {
        /// <summary>
        /// Sets a new RenderEntry with all the properties already set.
        /// </summary>
        /// <param name="Models">Array of models, one for each part of a compound model.</param>
        /// <param name="textures">The texture for the model.</param>
        /// <param name="effects">The effect to be used to render the model.</param>
        public RenderEntry(Model[] Models, Texture[] textures, string[] effects)
        {
            // The three arrays are stored by reference, not copied, so later changes the caller
            // makes to their elements show up here; this constructor does not check them for null
            // or for matching lengths.
            m_Models = Models;
            m_textures = textures;
            m_effects = effects;
        }

        private const float TOON_OUTLINE_WEIGHT = 2.0f;
        private const float UI_ELEMENT_WIDTH = 60.0f;
        private const float UI_ELEMENT_HEIGHT = 15.0f;

        /// <summary>
        /// Starts at 2.0, the same value as TOON_OUTLINE_WEIGHT, and can be changed for each entry
        /// through ToonOutlineWeight.
        /// </summary>
        private float m_toonOutlineWeight = 2.0f;
        private Model[] m_Models;
        private Texture[] m_textures;
        private string[] m_effects;
        /// <summary>
        /// Null until RenderableEntity.Render assigns it; that method builds one world matrix per
        /// model, or a single matrix when there are no models.
        /// </summary>
        private Matrix[] m_transforms;
        /// <summary>
        /// The quad starts at width 60 and height 15, matching UI_ELEMENT_WIDTH and
        /// UI_ELEMENT_HEIGHT, with its position at zero on all three axes.
        /// </summary>
        private float m_QuadWidth = 60;
        private float m_QuadHeight = 15;
        private float m_QuadPosX;
        private float m_QuadPosY;
        private float m_QuadPosZ;
        private string m_UIElementCaption = "";
        /// <summary>
        /// Alpha 1 and a TextColor with all four components at 1 are the starting values.
        /// </summary>
        private float m_alpha = 1;
        /// <summary>
        /// Both ends start at the origin, so the segment has zero length until a caller sets them.
        /// </summary>
        private Vector3 m_LineStart = Vector3.Zero;
        private Vector3 m_LineEnd = Vector3.Zero;
        private float m_RimLightFactor = 0.6f;
        private Vector3 m_Brightness = Vector3.Zero;
        private Vector3 m_TransformedPosition = Vector3.Zero;
        private Vector4 m_TextColor = Vector4.One;
        private Vector2 m_TextPosition = Vector2.Zero;
        private Align m_AlignX = Align.Center;
        private Align m_AlignY = Align.Center;
        private Handle m_Font;
        /// <summary>
        /// Scale, Orientation and Rotation start as identity; RenderableEntity.Render overwrites
        /// them from the owning entity on every call, so a value set directly here lasts only until
        /// the next render.
        /// </summary>
        private Matrix m_Scale = Matrix.Identity;
        private Matrix m_Orientation = Matrix.Identity;
        private Matrix m_Rotation = Matrix.Identity;



        /// <summary>
        /// Models, Textures and Effects have no setters, so the arrays can only be chosen in the
        /// constructor, though their elements remain writable.
        /// </summary>
        public Model[] Models
        {
            get { return m_Models; }
        }
        public Texture[] Textures
        {
            get { return m_textures; }
        }

        public string[] Effects
        {
            get { return m_effects; }
        }

        public Matrix[] Transforms
        {
            get { return m_transforms; }
            set { m_transforms = value; }
        }
        public float ToonOutlineWeight
        {
            get { return m_toonOutlineWeight; }
            set { m_toonOutlineWeight = value; }
        }
        public float QuadWidth
        {
            get { return m_QuadWidth; }
            set { m_QuadWidth = value; }
        }
        public float QuadHeight
        {
            get { return m_QuadHeight; }
            set { m_QuadHeight = value; }
        }
        public float QuadPosX
        {
            get { return m_QuadPosX; }
            set { m_QuadPosX = value; }
        }
        public float QuadPosY
        {
            get { return m_QuadPosY; }
            set { m_QuadPosY = value; }
        }
        public float QuadPosZ
        {
            get { return m_QuadPosZ; }
            set { m_QuadPosZ = value; }
        }
        public string UIElementCaption
        {
            get { return m_UIElementCaption; }
            set { m_UIElementCaption = value; }
        }
        public float Alpha
        {
            get { return m_alpha; }
            set { m_alpha = value; }
        }
        public Vector3 LineStart
        {
            get { return m_LineStart; }
            set { m_LineStart = value; }
        }
        public Vector3 LineEnd
        {
            get { return m_LineEnd; }
            set { m_LineEnd = value; }
        }
        public float RimLightFactor
        {
            get{ return m_RimLightFactor;}
            set{ m_RimLightFactor = value;}
        }
        public Vector3 Brightness
        {
            get { return m_Brightness; }
            set { m_Brightness = value; }
        }
        public Vector3 TransformedPosition
        {
            get { return m_TransformedPosition; }
            set { m_TransformedPosition = value; }
        }

        public Vector4 TextColor
        {
            get { return m_TextColor; }
            set { m_TextColor = value; }
        }
        public Vector2 TextPosition
        {
            get { return m_TextPosition; }
            set { m_TextPosition = value; }
        }
        public Align AlignX
        {
            get { return m_AlignX; }
            set { m_AlignX = value; }
        }
        public Align AlignY
        {
            get { return m_AlignY; }
            set { m_AlignY = value; }
        }
        public Handle Font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }
        public Matrix Scale
        {
            get { return m_Scale; }
            set { m_Scale = value; }
        }
        public Matrix Orientation
        {
            get { return m_Orientation; }
            set { m_Orientation = value; }
        }
        public Matrix Rotation
        {
            get { return m_Rotation; }
            set { m_Rotation = value; }
        }
    }
}

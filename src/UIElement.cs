/*
 * Base for on-screen widgets. It holds layout, text, texture, sounds, an effect name and a list of
 * children, and raises Click, RightClick and Hover events. Visible and Enabled cascade down the
 * child tree, and Update makes the "blink" effect pulse brightness. Subclasses build their entry
 * in Render and call FillRenderEntry, which copies the shared fields into it. FillRenderEntry also
 * repositions children marked RelativePosition inside this element's quad.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace TentacleUprising
{
    public abstract class UIElement: IRenderable
    {


        public delegate void ClickEventHandler( object o, EventArgs e );
        public delegate void RightClickEventHandler( object o, EventArgs e );
        public delegate void HoverEventHandler( object o, EventArgs e );
        /// <summary>
        /// Brightness change per unit of elapsedTime while blinking; the sign of m_brightnessStep
        /// holds the current direction.
        /// </summary>
        protected const float BRIGHT_STEP = 0.2f;
        protected Vector2 m_position;
        /// <summary>
        /// For children with RelativePosition set, the offset in fractions of the parent's size,
        /// from which FillRenderEntry recomputes Position.
        /// </summary>
        protected Vector2 m_origPosition;
        protected Vector2 m_size;
        protected Vector2 m_textPosition;
        protected Vector4 m_textColor;
        protected Handle m_font;
        protected string m_name;
        protected string m_caption;
        protected string m_texture;
        protected string m_scrollSound;
        protected string m_confirmSound;
        protected string m_effect;
        protected bool m_visible = true;
        protected bool m_enabled = true;
        protected Align m_AlignX = Align.Center;
        protected Align m_AlignY = Align.Center;
        protected float m_alpha = 1f;
        protected bool m_relativePos = false;
        protected float m_brightness = 0.0f;
        /// <summary>
        /// The effect list always starts with the default UI effect; the Effect setter appends the
        /// named effect as a second entry.
        /// </summary>
        protected string[] m_effects = { Defaults.Instance.UIElementEffect };
        protected List<UIElement> m_children = new List<UIElement>();
        protected float m_brightnessStep = BRIGHT_STEP;

        /// <summary>
        /// Returning null means nothing is drawn; hidden elements, Menu and ChangerButton do this.
        /// </summary>
        public abstract RenderEntry Render();
        public Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public Vector2 OriginalPosition
        {
            get { return m_origPosition; }
            set { m_origPosition = value; }
        }

        public Vector2 Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public Vector2 TextPosition
        {
            get { return m_textPosition; }
            set { m_textPosition = value; }
        }

        public Vector4 TextColor
        {
            get { return m_textColor; }
            set { m_textColor = value; }
        }

        public Handle Font
        {
            get { return m_font; }
            set { m_font = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Caption
        {
            get { return m_caption; }
            set { m_caption = value; }
        }

        public string TextureName
        {
            get { return m_texture; }
            set { m_texture = value; }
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

        public string ScrollSound
        {
            get { return m_scrollSound; }
            set { m_scrollSound = value; }
        }

        public string ConfirmSound
        {
            get { return m_confirmSound; }
            set { m_confirmSound = value; }
        }

        public float Alpha
        {
            get { return m_alpha; }
            set { m_alpha = value; }
        }

        public bool RelativePosition
        {
            get { return m_relativePos; }
            set { m_relativePos = value; }
        }

        public List<UIElement> Children
        {
            get { return m_children; }
        }

        public bool Visible
        {
            get { return m_visible; }
            set
            {
                // The assignment recurses through every descendant. Hiding a parent hides the
                // whole subtree, and showing it shows all of them again, even a child hidden on
                // its own.
                m_visible = value;
                foreach (UIElement child in m_children)
                {
                    child.Visible = value;
                }
            }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                // Cascades the same way as Visible, so disabling a parent disables every
                // descendant.
                m_enabled = value;
                foreach (UIElement child in m_children)
                {
                    child.Enabled = value;
                }
            }
        }

        public string Effect
        {
            get { return m_effect; }
            set {
                // The list is rebuilt only on change. null leaves just the default effect, while
                // "blink" gives [default, "blink"].
                if ( m_effect != value )
                {
                    m_effect = value;
                    if ( value == null ) // no effect
                    {
                        m_effects = new string[] { Defaults.Instance.UIElementEffect };
                    } else {
                        m_effects = new string[] { Defaults.Instance.UIElementEffect, value };
                    }
                }
           }
        }

        public UIElement()
        {
        }

        /// <summary>
        /// The copy gets its own effects array. Children and event subscribers are not copied, so
        /// it starts with an empty child list.
        /// </summary>
        public UIElement( UIElement copy )
        {
            m_position = copy.m_position;
            m_origPosition = copy.m_origPosition;
            m_size = copy.m_size;
            m_textPosition = copy.m_textPosition;
            m_textColor = copy.m_textColor;
            m_font = copy.m_font;
            m_name = copy.m_name;
            m_caption = copy.m_caption;
            m_texture = copy.m_texture;
            m_visible = copy.m_visible;
            m_enabled = copy.m_enabled;
            m_AlignX = copy.m_AlignX;
            m_AlignY = copy.m_AlignY;
            m_scrollSound = copy.m_scrollSound;
            m_confirmSound = copy.m_confirmSound;
            m_effect = copy.m_effect;
            m_alpha = copy.m_alpha;
            m_relativePos = copy.m_relativePos;
            m_effects = new string[copy.m_effects.Length];
            copy.m_effects.CopyTo( m_effects, 0 );
            m_brightness = copy.m_brightness;
            m_brightnessStep = copy.m_brightnessStep;
        }

        public virtual void AddChild( UIElement child )
        {
            m_children.Add( child );
        }

        public virtual void ClearChildren()
        {
            m_children.Clear();
        }

        // Not the fastest way to do, but there is only going to be
        // a small number of children at any one level
        public virtual UIElement GetChild( string name )
        {
            // Returns the first direct child whose Name equals name, or null if there is none;
            // grandchildren are not searched.
            UIElement elem = null;

            foreach (UIElement child in Children)
            {
                if (child.Name == name)
                {
                    elem = child;
                    break;
                }
            }

            return elem;
        }

        /// <summary>
        /// ChangerButton subscribes to its own Click and RightClick to step its selection.
        /// </summary>
        public event ClickEventHandler Click;
        public event RightClickEventHandler RightClick;
        public event HoverEventHandler Hover;

        public virtual void ProcessInput( InputManager input ) { }

        public virtual void Update( float elapsedTime )
        {
            // Starting at brightness 0 with a step of 0.2, the value climbs until it passes 1.0.
            // The step then flips to -0.2, and the value falls until it drops below 0. The checks
            // run before the add, so the value can go past 0 or 1 by up to one step.
            if ( Effect == "blink" )
            {
                if ( m_brightness < 0.0f )
                {
                    m_brightnessStep = BRIGHT_STEP;
                }
                else if ( m_brightness > 1.0f )
                {
                    m_brightnessStep = -BRIGHT_STEP;
                }

                m_brightness += m_brightnessStep * elapsedTime;
            }
            else
            {
                // Any other effect holds brightness at 0. The step keeps its direction for the
                // next time blinking starts.
                m_brightness = 0.0f;
            }
        }

        protected void FillRenderEntry( RenderEntry entry )
        {
            // size is this element's pixel size as a fraction of the backbuffer; 200x100 on an
            // 800x600 backbuffer gives (0.25, about 0.167).
            Vector2 size = new Vector2( Size.X / TentacleUprisingMain.Instance.Renderer.BackbufferWidth,
                Size.Y / TentacleUprisingMain.Instance.Renderer.BackbufferHeight );

            entry.QuadPosX = Position.X;
            entry.QuadPosY = Position.Y;
            entry.QuadWidth = Size.X;   // width and height in pixels
            entry.QuadHeight = Size.Y;
            entry.UIElementCaption = Caption;
            entry.Brightness = new Vector3( m_brightness );
            entry.TextColor = TextColor;
            entry.TextPosition = TextPosition;
            entry.AlignX = AlignX;
            entry.AlignY = AlignY;
            entry.Alpha = Alpha;
            entry.Font = Font;

            // Iterate through children, updating their position so that
            // they are relative to this element
            Vector2 diff;

            foreach (UIElement child in Children)
            {
                if (child.RelativePosition) // specified postion is how much to shift base position
                {
                    // Center alignment moves the base back by half the scaled size and Right by
                    // the whole of it. Any other alignment adds nothing.
                    diff = Vector2.Zero;

                    if (AlignX == Align.Center)
                    {
                        diff.X = -size.X / 2.0f;
                    }
                    else if (AlignX == Align.Right)
                    {
                        diff.X = -size.X;
                    }

                    if (AlignY == Align.Center)
                    {
                        diff.Y = -size.Y / 2.0f;
                    }
                    else if (AlignY == Align.Right)
                    {
                        diff.Y = -size.Y;
                    }

                    // With Position (0.5, 0.5), size (0.25, 0.167), centered on both axes, and
                    // OriginalPosition (0.5, 0.5): X is 0.5 + 0.125 - 0.125 = 0.5, and Y is 0.5
                    // likewise. Each call overwrites the child's Position, so relative children
                    // are placed through OriginalPosition.
                    child.Position = Position + (child.OriginalPosition * size) + diff;
                }
            }
        }

        public virtual void OnClicked( EventArgs e )
        {
            // Handlers run only when at least one is subscribed; Menu.Confirm calls this with null
            // EventArgs.
            if ( Click != null )
            {
                Click( this, e );
            }
        }

        public virtual void OnRightClicked( EventArgs e )
        {
            if (RightClick != null)
            {
                RightClick(this, e);
            }
        }

        public virtual void OnHover( EventArgs e )
        {
            if ( Hover != null )
            {
                Hover( this, e );
            }
        }
    }
}

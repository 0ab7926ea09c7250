/*
 * Renders a label exactly as Button does. A hidden label yields null. Otherwise it yields one
 * entry with the optional named texture and the UI effect, plus the text effect when a font and
 * caption both exist.
 */
using Microsoft.Xna.Framework;

namespace TentacleUprising
{
    /// <summary>
    /// Displays a panel, an image or both.
    /// </summary>
    public class Label: UIElement
    {
        public Label()
        {
        }

        /// <summary>
        /// Takes settings through the UIElement copy constructor; children and event handlers are
        /// not carried over.
        /// </summary>
        public Label(Label label) : base( label )
        {
        }

        public override RenderEntry Render()
        {
            if ( Visible == false )
            {
                return null;
            }

            bool hasText = ( Font != null && Caption != null );

            // Create a render entry
            RenderEntry entry = new RenderEntry(null,
                TextureName == null ? null : new Microsoft.Xna.Framework.Graphics.Texture[] { TentacleUprisingMain.Instance.ResourceManager.GetTexture(TextureName) },
                hasText ? new string[] { Defaults.Instance.UIElementEffect, Defaults.Instance.TextEffect } : new string[] { Defaults.Instance.UIElementEffect }
            );

            FillRenderEntry( entry );
            return entry;
        }
    }
}

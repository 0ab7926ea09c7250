/*
 * Builds the render entry for a button. A hidden button yields null. Otherwise the entry gets the
 * named texture if one is set and the UI element effect. It also gets the text effect, but only
 * when both Font and Caption are set. FillRenderEntry then adds the shared layout and text fields.
 */
using Microsoft.Xna.Framework;

namespace TentacleUprising
{
    public class Button: UIElement
    {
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

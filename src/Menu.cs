/*
 * Holds child items with one selected index. Down and Up taps move it forward and back, wrapping
 * at the ends and skipping Label children, so labels act as non-selectable text. A Confirm tap, or
 * a direct call to Confirm, plays ConfirmSound and raises the selected item's Click event. Update
 * enables only the selected item and gives it the menu's Effect. The other items stay visible but
 * disabled. The menu itself produces no render entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TentacleUprising
{
    public class Menu: UIElement
    {
        public int SelectedIndex
        {
            get { return m_selectedIndex; }
        }
        public List<UIElement> MenuItems
        {
            get { return m_children; }
        }
        public UIElement SelectedItem
        {
            get
            {
                if (m_selectedIndex >= 0 && m_selectedIndex < m_children.Count)
                {
                    return m_children[m_selectedIndex];
                }
                else
                {
                    return null;
                }
            }
        }

        protected int m_selectedIndex = -1;
        protected Handle m_confirmHandle = Handle.GetHandle("Confirm");
        protected Handle m_leftHandle = Handle.GetHandle("Left");
        protected Handle m_rightHandle = Handle.GetHandle("Right");
        protected Handle m_upHandle = Handle.GetHandle("Up");
        protected Handle m_downHandle = Handle.GetHandle("Down");

        public override void AddChild( UIElement child )
        {
            base.AddChild( child );
            // The first non-Label child becomes the selection; a Label title followed by a button
            // puts the index at 1.
            if ( m_selectedIndex == -1 && m_children.Count > 0 && !( child is Label ) )
            {
                m_selectedIndex = m_children.Count - 1;
            }
        }

        public void AddItem( UIElement item )
        {
            AddChild( item );
        }

        public override void ClearChildren()
        {
            base.ClearChildren();
            m_selectedIndex = -1;
        }

        public void ClearItems()
        {
            ClearChildren();
        }

        public void NextItem()
        {
            if ( m_selectedIndex != -1 )
            {
                // The walk steps until it reaches a non-Label item, and iters caps it at Count + 1
                // steps so a menu of only Labels cannot spin forever. Example: items [Label, A, B]
                // at index 2 go to 0, which is a Label, then on to 1.
                int iters = 0;      // infinite loop prevention
                do
                {
                    m_selectedIndex = ( m_selectedIndex + 1 ) % m_children.Count;
                    ++iters;
                }
                while ( SelectedItem is Label && iters <= m_children.Count );

                // ScrollSound plays even if the walk ended where it started.
                if ( ScrollSound != null && ScrollSound != "" )
                {
                    TentacleUprisingMain.Instance.SoundManager.PlaySound( ScrollSound );
                }
            }
        }

        public void PreviousItem()
        {
            if ( m_selectedIndex != -1 )
            {
                int iters = 0;      // infinite loop prevention
                do
                {
                    // Same walk backward: with [Label, A, B] at index 1, the index goes to 0 (a
                    // Label), then wraps to 2.
                    --m_selectedIndex;
                    if ( m_selectedIndex < 0 )
                    {
                        m_selectedIndex = m_children.Count - 1;
                    }
                    ++iters;
                }
                while ( SelectedItem is Label && iters <= m_children.Count );

                if ( ScrollSound != null && ScrollSound != "" )
                {
                    TentacleUprisingMain.Instance.SoundManager.PlaySound( ScrollSound );
                }
            }
        }

        public void Confirm()
        {
            if (ConfirmSound != null && ConfirmSound != "")
            {
                TentacleUprisingMain.Instance.SoundManager.PlaySound(ConfirmSound);
            }
           
            // OnClicked(null) raises the item's Click handlers with null EventArgs. ConfirmSound
            // above plays even when nothing is selected.
            if ( SelectedItem != null )
            {
                SelectedItem.OnClicked( null );
            }
        }

        public void SetSelection(string name)
        {
            UIElement item = GetChild(name);

            SetSelection(item);
        }

        public void SetSelection( UIElement elem )
        {
            for ( int i = 0; i < Children.Count; ++i )
            {
                if ( Children[i] == elem )
                {
                    // This can select a Label, which NextItem and PreviousItem otherwise skip. If
                    // the element appears twice, the last match wins.
                    m_selectedIndex = i;
                }
            }
        }

        public override void ProcessInput( InputManager input )
        {
            if ( Enabled && Visible )
            {
                if ( input.GetActionState( m_downHandle ) == InputManager.ActionState.Tap )
                {
                    NextItem();
                }
                else if ( input.GetActionState( m_upHandle ) == InputManager.ActionState.Tap )
                {
                    PreviousItem();
                }
                // Confirm is checked separately from the moves, so a Down and a Confirm tap in one
                // frame confirm the newly selected item.
                if ( input.GetActionState( m_confirmHandle ) == InputManager.ActionState.Tap )
                {
                    Confirm();
                }
            }
        }
        
        public override void Update(float elapsedTime)
        {
            foreach ( UIElement item in MenuItems )
            {
                // Unlike ChangerButton, visibility is left alone, so unselected items still draw
                // but are disabled. Enabled also cascades to each item's children.
                if ( item == SelectedItem )
                {
                    item.Effect = Effect;
                    item.Enabled = true;
                }
                else
                {
                    item.Effect = null;
                    item.Enabled = false;
                }
            }

            base.Update( elapsedTime );
        }

        // To suppress drawing
        public override RenderEntry Render()
        {
            return null;
        }
    }
}

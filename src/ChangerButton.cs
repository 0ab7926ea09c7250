/*
 * Cycles through its child elements as choices, one at a time. Update shows and enables only the
 * selected child, giving it the changer's Effect, and hides and disables the rest. The selection
 * moves forward on a click, a Right tap or a click on the attached NextButton. It moves backward
 * on a right click, a Left tap or a click on PreviousButton. Both directions wrap around and play
 * ScrollSound when it is set. An index of -1 means there are no choices: adding the first child
 * selects it and clearing resets it. The changer itself produces no render entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TentacleUprising
{
    public class ChangerButton: Button
    {
        protected int m_selectedIndex = -1;
        protected Button m_nextBtn;
        protected Button m_prevBtn;
        protected Handle m_confirmHandle = Handle.GetHandle("Confirm");
        protected Handle m_leftHandle = Handle.GetHandle("Left");
        protected Handle m_rightHandle = Handle.GetHandle("Right");
        protected Handle m_upHandle = Handle.GetHandle("Up");
        protected Handle m_downHandle = Handle.GetHandle("Down");

        public List<UIElement> Choices
        {
            get { return m_children; }
        }

        public int SelectedIndex
        {
            get { return m_selectedIndex; }
        }

        public UIElement SelectedChoice
        {
            // Null when the index is -1 or out of range, in which case Update hides and disables
            // every choice.
            get {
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

        public Button NextButton
        {
            get { return m_nextBtn; }
            set
            {
                // The old button is unsubscribed first, so it no longer advances and setting the
                // same button again leaves one handler.
                if (m_nextBtn != null)
                {
                    m_nextBtn.Click -= new UIElement.ClickEventHandler(this.NextButtonClicked);
                }
                m_nextBtn = value;

                if (m_nextBtn != null)
                {
                    m_nextBtn.Click += new UIElement.ClickEventHandler(this.NextButtonClicked);
                }
            }
        }

        public Button PreviousButton
        {
            get { return m_prevBtn; }
            // Same pattern as NextButton: the old button is detached before the new one is
            // attached.
            set
            {
                if (m_prevBtn != null)
                {
                    m_prevBtn.Click -= new UIElement.ClickEventHandler(this.PrevButtonClicked);
                }
                m_prevBtn = value;

                if (m_prevBtn != null)
                {
                    m_prevBtn.Click += new UIElement.ClickEventHandler(this.PrevButtonClicked);
                }
            }
        }

        private void PrevButtonClicked(object o, EventArgs e)
        {
            PreviousChoice();
        }

        private void NextButtonClicked(object o, EventArgs e)
        {
            NextChoice();
        }

        /// <summary>
        /// The changer's own click steps forward and a right click steps back, through the same
        /// handlers the attached buttons use.
        /// </summary>
        public ChangerButton()
        {
            Click += new ClickEventHandler(NextButtonClicked);
            RightClick += new RightClickEventHandler(PrevButtonClicked);
        }

        public override void AddChild( UIElement child )
        {
            base.AddChild( child );

            // Only the first child added gets selected; later additions keep the current index.
            if (m_selectedIndex == -1 && m_children.Count > 0)
            {
                m_selectedIndex = 0;
            }
        }

        /// <summary>
        /// Accepts only a Label but forwards to AddChild, which takes any element.
        /// </summary>
        public void AddChoice(Label choice)
        {
            AddChild(choice);
        }

        public override void ClearChildren()
        {
            base.ClearChildren();
            // Resetting to -1 makes NextChoice and PreviousChoice do nothing, so the modulo there
            // never runs against an empty list.
            m_selectedIndex = -1;
        }

        public void ClearChoices()
        {
            ClearChildren();
        }

        public void NextChoice()
        {
            if (m_selectedIndex != -1)
            {
                // Wraps forward: with 3 choices, index 2 becomes (2 + 1) % 3 = 0.
                m_selectedIndex = (m_selectedIndex + 1) % m_children.Count;

                // The sound plays even with a single choice, where the index does not change.
                if (ScrollSound != null && ScrollSound != "")
                {
                    TentacleUprisingMain.Instance.SoundManager.PlaySound(ScrollSound);
                }
            }
        }

        public void PreviousChoice()
        {
            if (m_selectedIndex != -1)
            {
                --m_selectedIndex;

                // Wraps backward: index 0 drops to -1 and becomes Count - 1, for example 2 with 3
                // choices.
                if (m_selectedIndex < 0)
                {
                    m_selectedIndex = m_children.Count - 1;
                }

                if (ScrollSound != null && ScrollSound != "")
                {
                    TentacleUprisingMain.Instance.SoundManager.PlaySound(ScrollSound);
                }
            }
        }

        public void SetSelection(string name)
        {
            // GetChild returns null when no child has this name; SetSelection then leaves the
            // index as it is unless a null child was added.
            UIElement item = GetChild(name);

            SetSelection(item);
        }

        public void SetSelection(UIElement elem)
        {
            // There is no break, so if the same element was added twice the last position wins; no
            // match leaves the index unchanged.
            for (int i = 0; i < Children.Count; ++i)
            {
                if (Children[i] == elem)
                {
                    m_selectedIndex = i;
                }
            }
        }

        public override void ProcessInput( InputManager input )
        {
            if (Enabled && Visible)
            {
                // Right takes priority: if Right and Left both tap in the same frame, only
                // NextChoice runs.
                if (input.GetActionState(m_rightHandle) == InputManager.ActionState.Tap)
                {
                    NextChoice();
                }
                else if (input.GetActionState(m_leftHandle) == InputManager.ActionState.Tap)
                {
                    PreviousChoice();
                }
            }
        }

        public override void Update(float elapsedTime)
        {
            foreach (UIElement choice in Choices)
            {
                // Setting Visible and Enabled on a choice also cascades to that choice's own
                // children.
                if (choice == SelectedChoice)
                {
                    // On
                    choice.Effect = Effect;
                    choice.Visible = true;
                    choice.Enabled = true;
                }
                else
                {
                    // Off
                    choice.Effect = null;
                    choice.Visible = false;
                    choice.Enabled = false;
                }
            }

            base.Update(elapsedTime);
        }

        // To suppress drawing
        public override RenderEntry Render()
        {
            return null;
        }
    }
}

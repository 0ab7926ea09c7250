/*
 * Timed on-screen notices run as entities with collision and physics turned off. Warning toggles a
 * UISet's visibility each time a flash timer reaches FlashRate and plays Sound when the set turns
 * on. It deactivates itself once a message timer reaches its length, hiding the set.
 * IncomingWarning fills in a set and a sound from the UI collection. Victory shows its screen and
 * pauses the game as soon as it is constructed.
 */
using System;
using System.Linq;
using System.Timers;

using Microsoft.Xna.Framework;

namespace TentacleUprising
{
    public class Warning : Entity
    {
        protected float m_flashRate = 2.0f;
        protected float m_messageLength = 40.0f;
        protected float m_flashTimer;
        protected float m_messageTimer;
        protected string m_sound;
        protected UISet m_message;

        public float FlashRate
        {
            get { return m_flashRate; }
            set { m_flashRate = value; }
        }

        public string Sound
        {
            get { return m_sound; }
            set { m_sound = value; }
        }

        public UISet Message
        {
            get { return m_message; }
            set { m_message = value; }
        }

        public Warning()
        {
            EnableCollision = false;
            EnablePhysics = false;
        }

        public override void Update(float elapsedTime)
        {
            // Both timers are clamped at their limits. Example: with FlashRate 2 and 0.5 per
            // update, the set toggles every fourth update, and the warning ends after 80 updates
            // (40 / 0.5). The message timer is never reset, so later updates keep Active false.
            m_flashTimer = Math.Min(m_flashTimer + elapsedTime, m_flashRate);
            m_messageTimer = Math.Min(m_messageTimer + elapsedTime, m_messageLength);

            if (m_message != null && m_flashTimer >= m_flashRate)
            {
                m_flashTimer = 0.0f;
                m_message.Visible = !m_message.Visible;

                if (m_sound != null && m_message.Visible)
                    TentacleUprisingMain.Instance.SoundManager.PlaySound(m_sound);
            }

            if (m_messageTimer >= m_messageLength)
            {
                Active = false;

                if (m_message != null)
                    m_message.Visible = false;
            }

            base.Update(elapsedTime);
        }
    }

    public class IncomingWarning : Warning
    {
        public IncomingWarning()
        {
            // The Dictionary indexer throws KeyNotFoundException if no set is stored under this
            // handle.
            m_message = TentacleUprisingMain.Instance.ResourceManager.GetUICollection(Handle.GetHandle("Content/Config/ui.xml")).UISetMap[Handle.GetHandle("IncomingWarning")];
            m_sound = "confirm";
        }
    }

    public class Victory : Entity
    {
        public Victory()
        {
            EnableCollision = false;
            EnablePhysics = false;

            UISet ui = TentacleUprisingMain.Instance.ResourceManager.GetUICollection(Handle.GetHandle("Content/Config/ui.xml")).UISetMap[Handle.GetHandle("VictoryScreen")];
            ui.Visible = true;

            TentacleUprisingMain.Instance.Executor.Paused = true;
            TentacleUprisingMain.Instance.GameState.Phase = GamePhase.Paused;
        }
    }
}

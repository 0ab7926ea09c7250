/*
 * Groups the UIElementDesc entries read from XML under one Name, together with the live UIElement
 * objects built for them. Callers can show or hide the whole group or find one element by name.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace TentacleUprising
{
    public class UISet
    {
        [XmlAttribute]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        [XmlElement("UIElementDesc")]
        public List<UIElementDesc> UIElementDescs
        {
            get { return m_uiElementDescs; }
            set { m_uiElementDescs = value; }
        }

        [XmlIgnore]
        public List<UIElement> UIElements
        {
            get { return m_uiElements; }
            set { m_uiElements = value; }
        }

        [XmlIgnore]
        public bool Visible
        {
            get { return m_visible; }
            // Stores the flag, then copies the same value onto every element in UIElements. An
            // element shown or hidden on its own is overwritten on the next set.
            set
            {
                m_visible = value;
                foreach (var e in UIElements)
                    e.Visible = value;
            }
        }

        /// <summary>
        /// Linear scan using ordinal string equality; returns the first element whose Name matches,
        /// or null when none does.
        /// </summary>
        public virtual UIElement GetElement(string name)
        {
            UIElement e = null;
            foreach (var o in UIElements)
                if (o.Name == name)
                {
                    e = o;
                    break;
                }
            return e;
        }

        protected string m_name;
        protected List<UIElementDesc> m_uiElementDescs;
        protected List<UIElement> m_uiElements = new List<UIElement>();
        protected bool m_visible;
    }
}

/*
 * Holds the user-interface sets read from XML, each UISet element becoming one entry in UISets,
 * next to a map from Handle to UISet for lookup.
 */
using System.Collections.Generic;
using System.Timers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Xml;
using System.Xml.Serialization;

namespace TentacleUprising
{
    [XmlRoot]
    public class UICollection
    {
        [XmlElement("UISet")]
        public List<UISet> UISets
        {
            get { return m_sets; }
            set { m_sets = value; }
        }

        /// <summary>
        /// Not serialized and starts empty; Warning.cs indexes it with Handle.GetHandle keys such
        /// as "IncomingWarning".
        /// </summary>
        [XmlIgnore]
        public Dictionary<Handle, UISet> UISetMap
        {
            get { return m_setMap; }
        }

        protected List<UISet> m_sets = new List<UISet>();
        protected Dictionary<Handle, UISet> m_setMap = new Dictionary<Handle,UISet>();
    }
}

/*
 * Describes one user-interface element as read from XML. Its scalar settings come from attributes
 * on a UIElementDesc element, and nested UIElementDesc elements become Children, so a whole tree
 * of elements can be declared in one place. The class only carries data: positions, sizes, colors,
 * alignment, sound names and handler names are stored exactly as given, and nothing here turns
 * them into live elements. XmlSerializer can build it directly because every member is a public
 * read/write property and the class has an implicit parameterless constructor.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;

namespace TentacleUprising
{
    public class UIElementDesc
    {
        /// <summary>
        /// Type is free text; nothing in this class checks it against a set of element kinds.
        /// </summary>
        [XmlAttribute]
        public string Type
        {
            get {return m_type;}
            set {m_type = value;}
        }

        [XmlAttribute]
        public string Name
        {
            get {return m_name;}
            set {m_name = value;}
        }

        [XmlAttribute]
        public string Caption
        {
            get { return m_caption; }
            set { m_caption = value; }
        }

        [XmlAttribute]
        public string Texture
        {
            get {return m_texture;}
            set {m_texture = value;}
        }

        /// <summary>
        /// An attribute left out of the XML keeps the field default. A missing PositionX or
        /// PositionY means 0, and a missing string attribute means null.
        /// </summary>
        [XmlAttribute]
        public float PositionX
        {
            get {return m_posX;}
            set {m_posX = value;}
        }

        [XmlAttribute]
        public float PositionY
        {
            get {return m_posY;}
            set {m_posY = value;}
        }

        [XmlAttribute]
        public string Font
        {
            get { return m_font; }
            set { m_font = value; }
        }

        [XmlAttribute]
        public float TextPositionX
        {
            get { return m_textPosX; }
            set { m_textPosX = value; }
        }

        [XmlAttribute]
        public float TextPositionY
        {
            get { return m_textPosY; }
            set { m_textPosY = value; }
        }

        /// <summary>
        /// The four TextColor components are separate floats with no clamping, so their scale is up
        /// to whoever reads them; a missing TextColorA leaves alpha at 0.
        /// </summary>
        [XmlAttribute]
        public float TextColorR
        {
            get { return m_textColorR; }
            set { m_textColorR = value; }
        }

        [XmlAttribute]
        public float TextColorG
        {
            get { return m_textColorG; }
            set { m_textColorG = value; }
        }

        [XmlAttribute]
        public float TextColorB
        {
            get {return m_textColorB;}
            set {m_textColorB =value;}
        }

        [XmlAttribute]
        public float TextColorA
        {
            get { return m_textColorA; }
            set { m_textColorA =value;}
        }

        /// <summary>
        /// AlignX and AlignY are kept as raw strings, not parsed into an enumeration.
        /// </summary>
        [XmlAttribute]
        public string AlignX
        {
            get {return m_alignX;}
            set {m_alignX = value;}
        }

        [XmlAttribute]
        public string AlignY
        {
            get {return m_alignY;}
            set {m_alignY = value;}
        }

        [XmlAttribute]
        public int SizeX
        {
            get {return m_sizeX;}
            set {m_sizeX = value;}
        }

        [XmlAttribute]
        public int SizeY
        {
            get {return m_sizeY;}
            set {m_sizeY = value;}
        }

        [XmlAttribute]
        public string Effect
        {
            get { return m_effect; }
            set { m_effect = value; }
        }

        [XmlAttribute]
        public string ScrollSound
        {
            get { return m_scrollSound; }
            set { m_scrollSound = value; }
        }

        [XmlAttribute]
        public string ConfirmSound
        {
            get { return m_confirmSound; }
            set { m_confirmSound = value; }
        }

        /// <summary>
        /// OnClick, OnRightClick and OnHover hold names as strings; no delegate is bound here.
        /// </summary>
        [XmlAttribute]
        public string OnClick
        {
            get { return m_onClick; }
            set { m_onClick = value; }
        }

        [XmlAttribute]
        public string OnRightClick
        {
            get { return m_onRightClick; }
            set { m_onRightClick = value; }
        }

        [XmlAttribute]
        public string OnHover
        {
            get { return m_onHover; }
            set { m_onHover = value; }
        }

        /// <summary>
        /// Stored as a plain int with no range check.
        /// </summary>
        [XmlAttribute]
        public int RelativePosition
        {
            get { return m_relativePos; }
            set { m_relativePos = value; }
        }

        /// <summary>
        /// Uses the same element name as the class itself, so the serializer recurses and each
        /// nested UIElementDesc becomes a child, to any depth.
        /// </summary>
        [XmlElement("UIElementDesc")]
        public List<UIElementDesc> Children
        {
            get { return m_children; }
            set { m_children = value; }
        }

        protected string m_type;
        protected string m_name;
        protected string m_caption;
        protected string m_texture;
        protected float m_posX;
        protected float m_posY;
        protected int m_sizeX;
        protected int m_sizeY;
        protected float m_textPosX;
        protected float m_textPosY;
        protected float m_textColorR;
        protected float m_textColorG;
        protected float m_textColorB;
        protected float m_textColorA;
        protected string m_alignX;
        protected string m_alignY;
        protected string m_font;
        protected string m_effect;
        protected string m_scrollSound;
        protected string m_confirmSound;
        protected string m_onClick;
        protected string m_onRightClick;
        protected string m_onHover;
        protected int m_relativePos;
        /// <summary>
        /// Initialized so a leaf element with no nested entries has an empty Children list rather
        /// than null.
        /// </summary>
        protected List<UIElementDesc> m_children = new List<UIElementDesc>();
    }
}

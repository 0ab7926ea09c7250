/*
 * Describes a level file for XmlSerializer. A Level root holds name, description, file, timing,
 * scale and texture settings as attributes, plus one repeated LevelEntity element per entity. Each
 * LevelEntity carries its own attributes and optional Translation, Rotation and Scale child
 * elements, each holding X, Y and Z attributes. Terrain is excluded from the XML and is only set
 * in code. Attributes missing from the file keep their defaults: null for strings and zero for
 * numbers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace TentacleUprising
{
    /// <summary>
    /// With no name given, the root element takes the class name, Level.
    /// </summary>
    [XmlRoot]
    public class Level
    {
        protected Terrain m_terrain;
        protected string m_tileFile;
        protected string m_terrainFile;
        protected string m_name;
        protected string m_description;
        protected int m_delay;
        protected float m_depthScale;
        protected string m_frontWallTexture;
        protected string m_sideWallTexture;
        protected string m_floorTexture;
        protected string m_ceilingTexture;
        protected List<LevelEntity> m_levelEntities;

        [XmlIgnore]
        public Terrain Terrain
        {
            get { return m_terrain; }
            set { m_terrain = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        [XmlAttribute]
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        [XmlAttribute]
        public string TileFile
        {
            get { return m_tileFile; }
            set { m_tileFile = value; }
        }

        [XmlAttribute]
        public string TerrainFile
        {
            get { return m_terrainFile; }
            set { m_terrainFile = value; }
        }

        /// <summary>
        /// A value that does not parse as an int, or as a float for DepthScale, makes
        /// deserialization fail rather than defaulting to zero.
        /// </summary>
        [XmlAttribute]
        public int Delay
        {
            get { return m_delay; }
            set { m_delay = value; }
        }

        [XmlAttribute]
        public float DepthScale
        {
            get { return m_depthScale; }
            set { m_depthScale = value; }
        }
        [XmlAttribute]
        public string FrontWallTexture
        {
            get { return m_frontWallTexture; }
            set { m_frontWallTexture = value; }
        }
        [XmlAttribute]
        public string SideWallTexture
        {
            get { return m_sideWallTexture; }
            set { m_sideWallTexture = value; }
        }
        [XmlAttribute]
        public string FloorTexture
        {
            get { return m_floorTexture; }
            set { m_floorTexture = value; }
        }
        [XmlAttribute]
        public string CeilingTexture
        {
            get { return m_ceilingTexture; }
            set { m_ceilingTexture = value; }
        }

        /// <summary>
        /// Entries sit directly under the root as repeated LevelEntity elements, with no wrapping
        /// list element, and keep their file order.
        /// </summary>
        [XmlElement( "LevelEntity" )]
        public List<LevelEntity> LevelEntities
        {
            get { return m_levelEntities; }
            set { m_levelEntities = value; }
        }
    }

    /// <summary>
    /// One entity entry in a level. Nothing in these classes validates or interprets its names,
    /// times or trigger strings.
    /// </summary>
    public class LevelEntity
    {
        protected string m_name;
        protected int m_spawnTime;
        protected int m_frequency;
        protected string m_onSpawn;
        protected string m_onDeath;
        protected string m_trigger;
        protected Translation m_translation;
        protected Rotation m_rotation;
        protected Scale m_scale;

        [XmlAttribute]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        [XmlAttribute]
        public int SpawnTime
        {
            get { return m_spawnTime; }
            set { m_spawnTime = value; }
        }

        [XmlAttribute]
        public int Frequency
        {
            get { return m_frequency; }
            set { m_frequency = value; }
        }

        [XmlAttribute]
        public string OnSpawn
        {
            get { return m_onSpawn; }
            set { m_onSpawn = value; }
        }

        [XmlAttribute]
        public string OnDeath
        {
            get { return m_onDeath; }
            set { m_onDeath = value; }
        }

        [XmlAttribute]
        public string Trigger
        {
            get { return m_trigger; }
            set { m_trigger = value; }
        }

        /// <summary>
        /// A missing Translation, Rotation or Scale element leaves the property null, so readers
        /// must check it before using X, Y or Z.
        /// </summary>
        [XmlElement]
        public Translation Translation
        {
            get { return m_translation; }
            set { m_translation = value; }
        }

        [XmlElement]
        public Rotation Rotation
        {
            get { return m_rotation; }
            set { m_rotation = value; }
        }

        [XmlElement]
        public Scale Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }
    }

    /// <summary>
    /// Holds the shared X, Y and Z attributes. The three empty subclasses below only give each
    /// element its own type.
    /// </summary>
    public class Transformation
    {
        protected float m_x;
        protected float m_y;
        protected float m_z;

        [XmlAttribute]
        public float X
        {
            get { return m_x; }
            set { m_x = value; }
        }

        [XmlAttribute]
        public float Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        [XmlAttribute]
        public float Z
        {
            get { return m_z; }
            set { m_z = value; }
        }
    }

    public class Translation : Transformation
    {
    }

    public class Rotation : Transformation
    {
    }

    public class Scale : Transformation
    {
    }
}

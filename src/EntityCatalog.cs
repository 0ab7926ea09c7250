using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace TentacleUprising
{
    /// <summary>
    /// EntityCatalog is a class that represents a parsed version of an XML file
    /// that contains asset names for each named entity within the game.
    /// 
    /// Each named entity consists of a few basic features:
    /// Name - Name of the entity. This is what will be parsed from the world outline.
    /// Models - Models that need to get loaded for this entity.
    /// Textures - Textures that need to get loaded for this entity.
    /// Effects - Effects that need to get loaded for this entity.
    /// </summary>
    [XmlRoot]
    public class EntityCatalog
    {
        /// <summary>
        /// EntityCatalog should never change, so there should only be a single
        /// instance of it at a time.
        /// </summary>
        private static EntityCatalog m_instance;

        /// <summary>
        /// By default, we can load the assets from this path/file.
        /// </summary>
        protected const string ENTITY_CATALOG_FILE = "Content/Config/entitycatalog.xml";

        /// <summary>
        /// All the entities that make up the catalog.
        /// </summary>
        protected List<EntityCatalogEntry> m_entityEntries;

        /// <summary>
        /// For faster lookup (and caching), we save all the entries in a map as well.
        /// </summary>
        protected Dictionary<string, EntityCatalogEntry> m_entityMap = new Dictionary<string, EntityCatalogEntry>();

        /// <summary>
        /// Setting and getting the list of entities from a loaded entity catalog.
        /// </summary>
        [XmlElement("Entity")]
        public List<EntityCatalogEntry> EntityList { get { return m_entityEntries; } set { m_entityEntries = value; } }
        /// <summary>
        /// The map of entities that are contained in this entity catalog.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, EntityCatalogEntry> Entities { get { return m_entityMap; } }

        /// <summary>
        /// Singleton accessor.  Note that the static constructor is here
        /// because we want to load the catalog mapping (it is static after all).
        /// </summary>
        [XmlIgnore]
        public static EntityCatalog Instance { get { return m_instance; } }
        /// <summary>
        /// Runs on first use of the type. A missing file or bad XML surfaces as a
        /// TypeInitializationException, and the type then stays unusable for the whole run.
        /// </summary>
        static EntityCatalog()
        {
            if(!File.Exists(ENTITY_CATALOG_FILE))
            {
                throw (new ArgumentException("Entity catalog file does not exist."));
            }

            // XmlSerializer needs the public parameterless constructor and the public setters on
            // these classes.
            XmlSerializer deserializer = new XmlSerializer(typeof(EntityCatalog));
            using (TextReader reader = new StreamReader(ENTITY_CATALOG_FILE))
                m_instance = (EntityCatalog)deserializer.Deserialize(reader);

            // If the file has no Entity elements, EntityList may be null and this loop then
            // throws.
            foreach(EntityCatalogEntry entry in m_instance.EntityList)
            {
                // The indexer overwrites, so with a duplicate name the later entry wins. A null
                // Name makes the dictionary throw.
                m_instance.m_entityMap[entry.Name] = entry;
            }
        }
    }


    /// <summary>
    /// EntityCatalogEntry is a single entity that is parsed from the catalog.
    /// 
    /// Name - The name of this entity.
    /// Models - The catalog model entries required for the model.
    /// Textures - The catalog texture entries required for the texture.
    /// Effects - The catalog effect entries required for the effect.
    /// </summary>
    public class EntityCatalogEntry
    {
        protected string m_name;
        protected List<EntityCatalogModel> m_models;
        protected List<EntityCatalogTexture> m_textures;
        protected List<EntityCatalogEffect> m_effects;

        /// <summary>
        /// Setters and getters for the protected variables.
        /// </summary>
        [XmlAttribute]
        public string Name { get { return m_name; } set { m_name = value; } }
        /// <summary>
        /// Repeated Model children map directly into the list, without a wrapping element.
        /// </summary>
        [XmlElement("Model")]
        public List<EntityCatalogModel> Models { get { return m_models; } set { m_models = value; } }
        [XmlElement("Texture")]
        public List<EntityCatalogTexture> Textures { get { return m_textures; } set { m_textures = value; } }
        [XmlElement("Effect")]
        public List<EntityCatalogEffect> Effects { get { return m_effects; } set { m_effects = value; } }
    }

    /// <summary>
    /// Single model that is parsed from the special entity catalog file.
    /// This will contain all the information we need for loading a single
    /// model into the game, given all the parameters.
    /// </summary>
    public class EntityCatalogModel
    {
        protected string m_name;

        [XmlAttribute]
        public string Name { get { return m_name; } set { m_name = value; } }
    }

    /// <summary>
    /// Single texture that is parsed from the special entity catalog file.
    /// This will contain all the information we need for loading a single
    /// texture into the game, given all the parameters.
    /// </summary>
    public class EntityCatalogTexture
    {
        protected string m_name;

        [XmlAttribute]
        public string Name { get { return m_name; } set { m_name = value; } }
    }

    /// <summary>
    /// Single effect that is parsed from the special entity catalog file.
    /// This will contain all the information we need for loading a single
    /// effect into the game, given all the parameters.
    /// </summary>
    public class EntityCatalogEffect
    {
        protected string m_name;

        [XmlAttribute]
        public string Name { get { return m_name; } set { m_name = value; } }
    }
}

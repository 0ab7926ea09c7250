/*
 * Loads game-wide tuning values and asset names once from an XML file and exposes them through one
 * shared instance. The static constructor runs before the first use of Defaults. It checks that
 * Content/Config/defaults.xml exists relative to the working directory, then deserializes it with
 * XmlSerializer into m_instance. Each public property is a plain get/set pair over a protected
 * field, marked as an XML element so the serializer matches it by property name. Other code reads
 * the values through Defaults.Instance, and nothing here reloads or validates them after loading.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using System.Xml.Serialization;

namespace TentacleUprising
{
    /// <summary>
    /// No name is given, so the root element takes the class name, Defaults.
    /// </summary>
    [XmlRoot]
    public class Defaults
    {
        /// <summary>
        /// An element absent from the XML leaves its property at the field default: 0 for numbers,
        /// null for strings.
        /// </summary>
        [XmlElement]
        public float SimStep
        {
            get { return m_SimStep; }
            set { m_SimStep = value; }
        }

        [XmlElement]
        public int DefaultHealth
        {
            get { return m_DefaultHealth; }
            set { m_DefaultHealth = value; }
        }

        [XmlElement]
        public int DefaultDamage
        {
            get { return m_DefaultDamage; }
            set { m_DefaultDamage = value; }
        }

        [XmlElement]
        public int LevelWidth
        {
            get { return m_LevelWidth; }
            set { m_LevelWidth = value; }
        }

        [XmlElement]
        public int LevelHeight
        {
            get { return m_LevelHeight; }
            set { m_LevelHeight = value; }
        }

        [XmlElement]
        public float PlayerBulletSpeed
        {
            get { return m_PlayerBulletSpeed; }
            set { m_PlayerBulletSpeed = value; }
        }

        [XmlElement]
        public float AttackCooldown
        {
            get { return m_AttackCooldown; }
            set { m_AttackCooldown = value; }
        }

        [XmlElement]
        public float Gravity
        {
            get { return m_Gravity; }
            set { m_Gravity = value; }
        }

        /// <summary>
        /// The audio and effect entries from here down are names or paths kept as strings; this
        /// class only stores them and loads no asset.
        /// </summary>
        [XmlElement]
        public string SoundBank
        {
            get { return m_SoundBank; }
            set { m_SoundBank = value; }
        }

        [XmlElement]
        public string WaveBank
        {
            get { return m_WaveBank; }
            set { m_WaveBank = value; }
        }

        [XmlElement]
        public string AudioEngine
        {
            get { return m_AudioEngine; }
            set { m_AudioEngine = value; }
        }

        [XmlElement]
        public string ToonEffect
        {
            get { return m_ToonEffect; }
            set { m_ToonEffect = value; }
        }

        [XmlElement]
        public string StandardEffect
        {
            get { return m_StandardEffect; }
            set { m_StandardEffect = value; }
        }

        [XmlElement]
        public string ShadowCasterEffect
        {
            get { return m_ShadowCasterEffect; }
            set { m_ShadowCasterEffect = value; }
        }

        [XmlElement]
        public string ShadowReceieverEffect
        {
            get { return m_ShadowReceieverEffect; }
            set { m_ShadowReceieverEffect = value; }
        }

        [XmlElement]
        public string ParticleEffect
        {
            get { return m_ParticleEffect; }
            set { m_ParticleEffect = value; }
        }

        [XmlElement]
        public string UIElementEffect
        {
            get { return m_UIElementEffect; }
            set { m_UIElementEffect = value; }
        }

        [XmlElement]
        public string LineEffect
        {
            get { return m_LineEffect; }
            set { m_LineEffect = value; }
        }

        [XmlElement]
        public string TextEffect
        {
            get { return m_TextEffect; }
            set { m_TextEffect = value; }
        }

        [XmlElement]
        public string SkyboxEffect
        {
            get { return m_SkyboxEffect; }
            set { m_SkyboxEffect = value; }
        }

        /// <summary>
        /// QuadTreeSize, QuadTreeDepth and TerrainPatchResolution are stored as given; no range or
        /// consistency between them is checked here.
        /// </summary>
        [XmlElement]
        public int QuadTreeSize
        {
            get { return m_QuadTreeSize; }
            set { m_QuadTreeSize = value; }
        }
        [XmlElement]
        public int QuadTreeDepth
        {
            get { return m_QuadTreeDepth; }
            set { m_QuadTreeDepth = value; }
        }
        [XmlElement]
        public int TerrainPatchResolution
        {
            get { return m_TerrainPatchResolution; }
            set { m_TerrainPatchResolution = value; }
        }



        protected float m_SimStep;
        protected int m_DefaultHealth;
        protected int m_DefaultDamage;
        protected int m_LevelWidth;
        protected int m_LevelHeight;
        protected float m_PlayerBulletSpeed;
        protected float m_AttackCooldown;
        protected float m_Gravity;
        protected string m_SoundBank;
        protected string m_WaveBank;
        protected string m_AudioEngine;
        protected string m_ToonEffect;
        protected string m_StandardEffect;
        protected string m_ShadowCasterEffect;
        protected string m_ShadowReceieverEffect;
        protected string m_ParticleEffect;
        protected string m_UIElementEffect;
        protected string m_LineEffect;
        protected string m_TextEffect;
        protected string m_SkyboxEffect;
        protected int m_QuadTreeSize;
        protected int m_QuadTreeDepth;
        protected int m_TerrainPatchResolution;

        /// <summary>
        /// Relative path, so File.Exists and StreamReader resolve it against the process's current
        /// directory, not the executable's location.
        /// </summary>
        protected const string DEFAULTS_FILE = "Content/Config/defaults.xml";

        /// <summary>
        /// Any exception thrown here surfaces to callers as a TypeInitializationException, and the
        /// type stays unusable for the rest of the process. That includes the missing-file
        /// ArgumentException and an InvalidOperationException from Deserialize on malformed XML.
        /// </summary>
        static Defaults()
        {
            if (!File.Exists(DEFAULTS_FILE))
                throw new ArgumentException("Defaults file does not exist.");

            // Deserialize builds a separate Defaults object through the implicit parameterless
            // constructor, and that object becomes the shared instance.
            XmlSerializer x = new XmlSerializer(typeof(Defaults));
            using (TextReader reader = new StreamReader(DEFAULTS_FILE))
                m_instance = (Defaults)x.Deserialize(reader);
        }

        /// <summary>
        /// Static and marked ignored, so it takes no part in the XML; it returns the object built
        /// by the static constructor.
        /// </summary>
        [XmlIgnore]
        public static Defaults Instance { get { return m_instance; } }

        private static Defaults m_instance;
    }
}

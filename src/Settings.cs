using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace TentacleUprising {
    /// <summary>
    /// Represents the xml serialized settings specific to Tentacle Uprising.
    /// </summary>
    public class Settings {
        /// <summary>
        /// Constructor for the setting object.
        /// </summary>
        public Settings() {

        }
    }
}

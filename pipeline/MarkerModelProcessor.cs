using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace TentacleUprising.Pipeline
{
    /// <summary>
    /// A model processor that also fills Model.Tag with the model's markers: every mesh whose name
    /// contains "transform" gives the key (its name without "transform") and the value (centre x,
    /// y, z and radius w of its vertices, in model space). The renderer never draws those meshes.
    /// Tag stays null when the model has no marker.
    /// </summary>
    [ContentProcessor(DisplayName = "Model with markers")]
    public class MarkerModelProcessor : ModelProcessor
    {
        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            Dictionary<string, Vector4> markers = new Dictionary<string, Vector4>();
            CollectMarkers(input, markers);

            ModelContent model = base.Process(input, context);
            if (markers.Count > 0)
            {
                model.Tag = markers;
            }

            return model;
        }

        /// <summary>
        /// The open-asset importer gives plain materials, which would be written reflectively and
        /// not load at run time: each becomes a basic material (the renderer sets its own effects).
        /// </summary>
        protected override MaterialContent ConvertMaterial(MaterialContent material, ContentProcessorContext context)
        {
            BasicMaterialContent basic = material as BasicMaterialContent;
            if (basic == null)
            {
                basic = new BasicMaterialContent();
                basic.Name = material.Name;
                basic.Identity = material.Identity;
            }

            return base.ConvertMaterial(basic, context);
        }

        private static void CollectMarkers(NodeContent node, Dictionary<string, Vector4> markers)
        {
            MeshContent mesh = node as MeshContent;
            if (mesh != null && mesh.Name != null && mesh.Name.Contains("transform") && mesh.Positions.Count > 0)
            {
                // Centre of the vertices' bounding box, radius to the farthest vertex.
                Matrix world = mesh.AbsoluteTransform;
                Vector3 min = new Vector3(float.MaxValue);
                Vector3 max = new Vector3(float.MinValue);
                foreach (Vector3 p in mesh.Positions)
                {
                    Vector3 q = Vector3.Transform(p, world);
                    min = Vector3.Min(min, q);
                    max = Vector3.Max(max, q);
                }

                Vector3 centre = (min + max) / 2f;
                float radius = 0f;
                foreach (Vector3 p in mesh.Positions)
                {
                    radius = MathHelper.Max(radius, Vector3.Distance(centre, Vector3.Transform(p, world)));
                }

                markers[mesh.Name.Replace("transform", "")] = new Vector4(centre, radius);
            }

            foreach (NodeContent child in node.Children)
            {
                CollectMarkers(child, markers);
            }
        }
    }
}

// Stands in for the lights of the SunBurn lighting and rendering engine
// (SynapseGaming.LightingSystem.Lights): the light scene loaded from content ("Lights/Lights")
// with its light groups, the point and ambient lights, and the light manager that keeps
// what is submitted to it. No light is ever rendered.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Shadows;

namespace SynapseGaming.LightingSystem.Lights
{
    /// <summary>
    /// A light that can be switched on and off.
    /// </summary>
    public interface ILight
    {
        bool Enabled { get; set; }
    }

    /// <summary>
    /// A light of the scene; the stand-in keeps only whether it is on.
    /// </summary>
    public class PointLight : ILight, IEditorObject
    {
        public bool Enabled { get; set; } = true;

        [ContentSerializerIgnore]
        public bool AffectedInCode { get; set; }
    }

    /// <summary>
    /// A named group of lights in a scene.
    /// </summary>
    public class LightGroup
    {
        public string Name { get; set; } = "";
        public List<ILight> Lights { get; set; } = new List<ILight>();
    }

    /// <summary>
    /// The lights of a scene, as loaded from content.
    /// </summary>
    public class Scene
    {
        public List<LightGroup> LightGroups { get; set; } = new List<LightGroup>();
    }

    /// <summary>
    /// Keeps every light submitted to the scene, from loaded scenes and static submissions.
    /// </summary>
    public class LightManager
    {
        private readonly List<ILight> lights = new List<ILight>();

        /// <summary>
        /// The lights submitted so far, in submission order.
        /// </summary>
        public ReadOnlyCollection<ILight> Lights
        {
            get { return lights.AsReadOnly(); }
        }

        public void Submit(Scene scene)
        {
            if (scene == null)
                return;

            foreach (LightGroup group in scene.LightGroups)
            {
                foreach (ILight light in group.Lights)
                {
                    if (light != null)
                        lights.Add(light);
                }
            }
        }

        public void SubmitStaticAmbientLight(Vector3 diffuseColor, float intensity)
        {
            lights.Add(new PointLight());
        }

        public void SubmitStaticPointLight(Vector3 diffuseColor, Vector3 position, float intensity,
            float radius, bool fillLight, float falloffStrength, ShadowType shadowType,
            float shadowQuality, float shadowPrimaryBias, float shadowSecondaryBias, string name)
        {
            lights.Add(new PointLight());
        }
    }
}

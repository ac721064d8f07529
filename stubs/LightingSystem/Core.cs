// Stands in for the core of the SunBurn lighting and rendering engine
// (SynapseGaming.LightingSystem.Core): the engine manager MainMenu creates, the scene
// interface Winner builds its hub through, its preferences and resource ownership.
// Nothing is rendered: the managers only keep what is submitted to them.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Rendering;

namespace SynapseGaming.LightingSystem.Core
{
    /// <summary>
    /// Quality levels of the engine's effects and shadows.
    /// </summary>
    public enum DetailPreference
    {
        High,
        Medium,
        Low,
        Off
    }

    /// <summary>
    /// Texture filtering the engine would use.
    /// </summary>
    public enum SamplingPreference
    {
        Anisotropic,
        Trilinear
    }

    /// <summary>
    /// Whether a scene object moves after submission.
    /// </summary>
    public enum ObjectType
    {
        Dynamic
    }

    /// <summary>
    /// The engine's global manager: holds the services and content it was given.
    /// </summary>
    public class LightingSystemManager
    {
        private GameServiceContainer services;
        private ContentManager content;

        public LightingSystemManager(GameServiceContainer services, ContentManager content)
        {
            this.services = services;
            this.content = content;
        }

        /// <summary>
        /// Releases nothing: the stand-in owns no resources, and the content manager belongs
        /// to the caller.
        /// </summary>
        public void Unload()
        {
            services = null;
            content = null;
        }
    }

    /// <summary>
    /// Rendering and quality settings applied to a scene interface.
    /// </summary>
    public class LightingSystemPreferences
    {
        public DetailPreference EffectDetail { get; set; } = DetailPreference.High;
        public DetailPreference ShadowDetail { get; set; } = DetailPreference.High;
        public float ShadowQuality { get; set; } = 1.0f;
        public SamplingPreference TextureSampling { get; set; } = SamplingPreference.Anisotropic;
    }

    /// <summary>
    /// Takes ownership of resources (frame buffers, avatar renderers) submitted to it.
    /// </summary>
    public class ResourceManager
    {
        private readonly List<object> owned = new List<object>();

        public void AssignOwnership(object resource)
        {
            if (resource != null && !owned.Contains(resource))
                owned.Add(resource);
        }
    }

    /// <summary>
    /// The scene's entry point: creates the managers, takes preferences and frames. Its
    /// Update and frame calls draw nothing.
    /// </summary>
    public class SceneInterface
    {
        private readonly GraphicsDeviceManager graphics;
        private LightingSystemPreferences preferences;

        public SceneInterface(GraphicsDeviceManager graphics)
        {
            this.graphics = graphics;
        }

        public ResourceManager ResourceManager { get; private set; }
        public ObjectManager ObjectManager { get; private set; }
        public LightManager LightManager { get; private set; }
        public AvatarManager AvatarManager { get; private set; }
        public RenderManager RenderManager { get; private set; }

        /// <summary>
        /// Creates the default managers. The flag says whether they update themselves; here
        /// they have nothing to update either way.
        /// </summary>
        public void CreateDefaultManagers(bool useAsGameComponents)
        {
            ResourceManager = new ResourceManager();
            ObjectManager = new ObjectManager();
            LightManager = new LightManager();
            AvatarManager = new AvatarManager();
            RenderManager = new RenderManager();
        }

        public void ApplyPreferences(LightingSystemPreferences preferences)
        {
            this.preferences = preferences;
        }

        public void Update(GameTime gameTime)
        {
        }

        public void BeginFrameRendering(SceneState sceneState)
        {
        }

        public void EndFrameRendering()
        {
        }
    }
}

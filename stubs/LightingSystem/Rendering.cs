// Stands in for the rendering side of the SunBurn lighting and rendering engine
// (SynapseGaming.LightingSystem.Rendering): its splash component, scene state and
// environment, frame buffers, and the object, avatar and render managers. Nothing is drawn.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;

namespace SynapseGaming.LightingSystem.Rendering
{
    /// <summary>
    /// How a scene object is rendered and whether it casts shadows.
    /// </summary>
    public enum ObjectVisibility
    {
        RenderedAndCastShadows
    }

    /// <summary>
    /// The engine's start-up splash. It draws nothing of its own, waits a short while of game
    /// time, then sets DisplayComplete and removes itself from the game's components.
    /// </summary>
    public class SplashScreenGameComponent : GameComponent
    {
        private static readonly TimeSpan DisplayTime = TimeSpan.FromSeconds(1.5);

        private TimeSpan shownFor = TimeSpan.Zero;

        public SplashScreenGameComponent(Game game, GraphicsDeviceManager graphics)
            : base(game)
        {
        }

        /// <summary>
        /// True once the splash has been shown; stays true for the rest of the run.
        /// </summary>
        public static bool DisplayComplete { get; private set; }

        public override void Update(GameTime gameTime)
        {
            shownFor += gameTime.ElapsedGameTime;
            if (DisplayComplete || shownFor >= DisplayTime)
            {
                DisplayComplete = true;
                Enabled = false;
                Game.Components.Remove(this);
            }

            base.Update(gameTime);
        }
    }

    /// <summary>
    /// Per-frame camera and environment state.
    /// </summary>
    public class SceneState
    {
        public void BeginFrameRendering(Matrix view, Matrix projection, GameTime gameTime,
            SceneEnvironment environment, FrameBuffers frameBuffers, bool renderingToScreen)
        {
        }
        public void EndFrameRendering()
        {
        }
    }

    /// <summary>
    /// Scene-wide settings loaded from content ("Environment/Environment").
    /// </summary>
    public class SceneEnvironment
    {
    }

    /// <summary>
    /// The render targets the engine would draw into; the stand-in allocates none.
    /// </summary>
    public class FrameBuffers
    {
        public FrameBuffers(GraphicsDeviceManager graphics, DetailPreference precisionDetail,
            DetailPreference effectDetail)
        {
        }
    }

    /// <summary>
    /// Keeps the static models submitted to the scene.
    /// </summary>
    public class ObjectManager
    {
        private readonly List<Model> models = new List<Model>();

        public void SubmitStaticSceneObjectPerMesh(Model model, Matrix world, ObjectVisibility visibility)
        {
            if (model != null)
                models.Add(model);
        }

        public void Optimize()
        {
        }
    }

    /// <summary>
    /// An avatar placed in the scene.
    /// </summary>
    public class Avatar
    {
        private readonly AvatarRenderer renderer;
        private readonly AvatarDescription description;

        public Avatar(AvatarRenderer renderer, AvatarDescription description)
        {
            this.renderer = renderer;
            this.description = description;
        }

        public ObjectVisibility Visibility { get; set; }
        public IList<Matrix> SkinBones { get; set; }
        public Matrix World { get; set; } = Matrix.Identity;
        public ObjectType ObjectType { get; set; }
    }

    /// <summary>
    /// Keeps the avatars submitted to the scene.
    /// </summary>
    public class AvatarManager
    {
        private readonly List<Avatar> avatars = new List<Avatar>();

        public void Submit(Avatar avatar)
        {
            if (avatar != null && !avatars.Contains(avatar))
                avatars.Add(avatar);
        }
    }

    /// <summary>
    /// Would render the scene; draws nothing.
    /// </summary>
    public class RenderManager
    {
        public void Render()
        {
        }
    }
}

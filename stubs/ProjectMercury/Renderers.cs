// Replaces the renderers of the Mercury particle library (ProjectMercury.Renderers): the
// renderer base the game holds, and a SpriteBatch renderer that draws an effect's live
// particles with its own SpriteBatch, fading each one out over its life.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectMercury.Renderers
{
    /// <summary>
    /// Draws particle effects.
    /// </summary>
    public abstract class Renderer
    {
        public abstract void LoadContent(ContentManager content);

        public abstract void RenderEffect(ParticleEffect effect);
    }

    /// <summary>
    /// Draws particles as sprites. GraphicsDeviceService must be set before LoadContent.
    /// </summary>
    public class SpriteBatchRenderer : Renderer
    {
        private SpriteBatch spriteBatch;

        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        public override void LoadContent(ContentManager content)
        {
            if (spriteBatch == null)
                spriteBatch = new SpriteBatch(GraphicsDeviceService.GraphicsDevice);
        }

        public override void RenderEffect(ParticleEffect effect)
        {
            if (spriteBatch == null || effect == null || effect.Texture == null ||
                effect.ActiveParticles.Count == 0)
            {
                return;
            }

            Texture2D texture = effect.Texture;
            Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            float life = effect.Life > 0f ? effect.Life : 1f;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            foreach (Particle particle in effect.ActiveParticles)
            {
                float fade = MathHelper.Clamp(1f - particle.Age / life, 0f, 1f);
                spriteBatch.Draw(texture, particle.Position, null, effect.Colour * fade, 0f,
                    origin, effect.Scale, SpriteEffects.None, 0f);
            }
            spriteBatch.End();
        }
    }
}

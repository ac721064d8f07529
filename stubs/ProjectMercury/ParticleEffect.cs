// Replaces the ParticleEffect of the Mercury particle library (ProjectMercury): a small
// burst effect whose plain values are loaded from content; Trigger releases a burst, Update
// moves, ages and fades the particles and drops them at the end of their life.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectMercury
{
    /// <summary>
    /// One live particle: where it is and how long it has lived, in seconds.
    /// </summary>
    public struct Particle
    {
        internal Vector2 Velocity;

        public Vector2 Position { get; internal set; }
        public float Age { get; internal set; }
    }

    /// <summary>
    /// A burst of particles. The serialized values come from the effect's content file; the
    /// live particles and the texture exist only at run time.
    /// </summary>
    public class ParticleEffect
    {
        private readonly List<Particle> particles = new List<Particle>();
        private Random random = new Random();
        private Texture2D texture;

        /// <summary>How many particles one Trigger releases.</summary>
        public int ParticlesPerTrigger { get; set; } = 50;

        /// <summary>How long each particle lives, in seconds; it fades out over this time.</summary>
        public float Life { get; set; } = 1.0f;

        /// <summary>The fastest a particle leaves the trigger point, in pixels per second.</summary>
        public float Speed { get; set; } = 150.0f;

        /// <summary>The particles' colour at release.</summary>
        public Color Colour { get; set; } = Color.White;

        /// <summary>The drawn size of a particle relative to its texture.</summary>
        public float Scale { get; set; } = 1.0f;

        /// <summary>The content asset name of the particle texture.</summary>
        public string TextureAssetName { get; set; } = "blank";

        /// <summary>The particle texture, once LoadContent has run.</summary>
        [ContentSerializerIgnore]
        public Texture2D Texture
        {
            get { return texture; }
        }

        /// <summary>The live particles, oldest first.</summary>
        [ContentSerializerIgnore]
        public ReadOnlyCollection<Particle> ActiveParticles
        {
            get { return particles.AsReadOnly(); }
        }

        public void LoadContent(ContentManager content)
        {
            if (!string.IsNullOrEmpty(TextureAssetName))
                texture = content.Load<Texture2D>(TextureAssetName);
        }

        /// <summary>
        /// Makes the effect ready to trigger, with no particles alive.
        /// </summary>
        public void Initialise()
        {
            particles.Clear();
            random = new Random();
        }

        /// <summary>
        /// Releases a burst at the position, each particle heading in a random direction.
        /// </summary>
        public void Trigger(Vector2 position)
        {
            for (int i = 0; i < ParticlesPerTrigger; i++)
            {
                float angle = (float)(random.NextDouble() * MathHelper.TwoPi);
                float speed = Speed * (0.3f + 0.7f * (float)random.NextDouble());

                particles.Add(new Particle
                {
                    Position = position,
                    Velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed,
                    Age = 0f
                });
            }
        }

        /// <summary>
        /// Moves and ages the live particles by the elapsed seconds and drops those whose life
        /// is over.
        /// </summary>
        public void Update(float elapsedSeconds)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle particle = particles[i];
                particle.Age += elapsedSeconds;

                if (particle.Age >= Life)
                {
                    particles.RemoveAt(i);
                    continue;
                }

                particle.Position += particle.Velocity * elapsedSeconds;
                particles[i] = particle;
            }
        }
    }
}

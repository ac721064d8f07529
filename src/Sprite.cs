/*
 * Holds one texture together with a position, scale, rotation and origin, and draws it through a
 * SpriteBatch. LoadContent must be called first, since Update and Draw both read the texture.
 * Update moves Position by a direction and speed, then rebuilds Size as the scaled bounds at the
 * new position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace PaintBoll2
{
    class Sprite
    {
        #region Fields

        public Vector2 Position = new Vector2(0, 0);
        public Rectangle Size;
       
        public float Scale = 1.0f;
        public float Rotation;

        public Vector2 Origin = Vector2.Zero;

        public bool Visible = true;

        public Texture2D mSpriteTexture;

        #endregion
        #region Methods

        /// <summary>
        /// Loads a particular texture and sets its size
        /// </summary>
        public void LoadContent(ContentManager theContentManager, string theAssetName)
        {
            mSpriteTexture = theContentManager.Load<Texture2D>(theAssetName);
            // Size is anchored at 0,0 here, not at Position; only Update places it where the
            // sprite is. A 200x100 texture at Scale 0.5 gives 100x50.
            Size = new Rectangle(0, 0,
                (int)(mSpriteTexture.Width * Scale),
                (int)(mSpriteTexture.Height * Scale));
        }

        /// <summary>
        /// Updates the Sprite and animates it
        /// </summary>
        public void Update(GameTime theGameTime, Vector2 theSpeed, Vector2 theDirection)
        {
            // Movement is per second and multiplies component by component: direction (1,0) times
            // speed (120,0) over a 0.5 s frame adds 60 to X.
            Position += theDirection * theSpeed * (float)theGameTime.ElapsedGameTime.TotalSeconds;
            Size = new Rectangle((int)Position.X, (int)Position.Y,
                (int)(mSpriteTexture.Width * Scale),
                (int)(mSpriteTexture.Height * Scale));
        }

        /// <summary>
        /// Draws the Sprite based on the Current animation
        /// </summary>
        public virtual void Draw(SpriteBatch theSpriteBatch)
        {
            // The source rectangle covers the whole texture, and Scale is applied in this call
            // rather than through Size.
            theSpriteBatch.Draw(
                mSpriteTexture,
                Position,
                new Rectangle(0, 0, mSpriteTexture.Width, mSpriteTexture.Height),
                Color.White,
                Rotation,
                Origin,
                Scale,
                SpriteEffects.None,
                0
                );
        }
        #endregion
    }
}

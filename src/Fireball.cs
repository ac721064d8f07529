using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PaintBoll2
{
    /// <summary>
    /// A paintball, blob or turret ball: a sprite that flies for _fireBall_Life milliseconds of
    /// game time after each Fire, then hides itself. Invisible balls wait in their pool.
    /// </summary>
    class Fireball : Sprite
    {
        /// <summary>
        /// How long a flight lasts, in milliseconds; counted afresh at every Fire.
        /// </summary>
        public int _fireBall_Life;

        double lifeLeft;
        Vector2 speed;
        Vector2 direction;

        public Fireball()
        {
            Visible = false;
        }

        public void Fire(Vector2 position, Vector2 speed, Vector2 direction)
        {
            Position = position;
            this.speed = speed;
            this.direction = direction;
            lifeLeft = _fireBall_Life;
            Visible = true;
        }

        public void Update(GameTime gameTime)
        {
            base.Update(gameTime, speed, direction);

            lifeLeft -= gameTime.ElapsedGameTime.TotalMilliseconds;
            if (lifeLeft <= 0)
                Visible = false;
        }

        public override void Draw(SpriteBatch theSpriteBatch)
        {
            if (Visible)
                base.Draw(theSpriteBatch);
        }
    }
}
